using System;

namespace LannoNex.PCAS.ServerInterface
{
    ///<summary>
    /// Utility class to return our official unique identifier string
    /// to anyone who wants to share it. All users of this value are 
    /// supposed to infer it is what need to look for in the registry
    /// and any DCOM settings so we can tell them apart from other
    /// random combinations of PCAS that may also share our same default
    /// DCOM port for example.
    ///</summary>
    public class ServerGuid
    {
        /// <summary>
        /// The fixed identifier of this server in registry and DCOM settings. It must not change,
        /// or existing settings will no longer match.
        /// </summary>
        public ServerGuid()
        {
            myGuid = new Guid("{F669465F-E5B9-4577-BFA6-CC54716367FF}");
        }
        public Guid AGuid
        {
            get { return myGuid; }
        }
        static public Guid TheGuid
        {
            get { return new ServerGuid().AGuid; }
        }

        /// <summary>
        /// The field initializer is overwritten by the constructor.
        /// </summary>
        private Guid myGuid = new Guid();
    }
}
