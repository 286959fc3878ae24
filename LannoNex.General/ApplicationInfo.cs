using System.Reflection;

namespace LannoNex.General
{
    /// <summary>
    /// The name and version of the running application, as shown to servers and in logs.
    /// </summary>
    public class ApplicationInfo
    {
        private readonly string myApplicationName;
        private readonly string myVersion;

        /// <summary>
        /// Takes the name and version of the program's entry assembly (the calling assembly when
        /// the host is not a managed program).
        /// </summary>
        public ApplicationInfo()
        {
            AssemblyName name = (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName();
            myApplicationName = name.Name;
            myVersion = name.Version.ToString();
        }

        public ApplicationInfo(string applicationName, string version)
        {
            myApplicationName = applicationName;
            myVersion = version;
        }

        public string TitleAndVersion
        {
            get { return myApplicationName + " " + myVersion; }
        }
    }
}
