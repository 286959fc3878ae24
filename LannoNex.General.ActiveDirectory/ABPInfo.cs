using System;

namespace LannoNex.General.ActiveDirectory
{
    /// <summary>
    /// An Exchange address book policy: its name and the address list it links to.
    /// </summary>
    public class ABPInfo
    {
        String myName;
        ADGALObject myGALObject;

        public ABPInfo(String name, ADGALObject galObject)
        {
            myName = name;
            myGALObject = galObject;
        }

        public String Name { get { return myName; } }

        public ADGALObject GALObject { get { return myGALObject; } }
    }
}
