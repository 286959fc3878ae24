/*
 * Gathers machine details from the local registry and locates and queries a helper library that
 * validates license keys. The constructor reads the computer name, the Windows product name and
 * each processor's name string into fields, then logs whether BEX looks installed. ToString joins
 * those fields into one tab-separated line. LicenseKeyHashValidation is static and uses no
 * instance state: it finds the BEX install folder under a key built from the DNS host name, loads
 * tools\ko.dll from that folder by reflection, and calls its query method.
 */
using Microsoft.Win32;
using LannoNex.Diagnostics;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;

namespace Valnenix.CLM.OCA.Allezo
{
    class MachineInformation
    {
        private const string REG_MACHINE_NAME_KEY = @"SYSTEM\CurrentControlSet\Control\ComputerName\ComputerName";
        private const string REG_MACHINE_NAME_VALUE = "ComputerName";

        private const string REG_WINDOWS_VERSION_KEY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string REG_WINDOWS_VERSION_VALUE = "ProductName";

        private const string REG_PROCESSOR_INFO_KEY = @"HARDWARE\DESCRIPTION\System\CentralProcessor\";
        private const string REG_PROCESSOR_INFO_VALUE = "ProcessorNameString";

        //Registry Key that indicates BEX has been installed
        private const string REG_BEX_INSTALL_KEY = @"SOFTWARE\Syncsort\BackupExpress\";
        /// <summary>
        /// This value, under the per-machine BEX key, holds the install folder. Both the .swinfo
        /// check and the DLL path are built from it.
        /// </summary>
        private const string REG_BEX_INSTALL_VALUE = "SSPRODIR";

        /// <summary>
        /// These fields are set only by the constructor and are read back by ToString and
        /// VerifyBEXInstallation.
        /// </summary>
        private string myComputerName;
        private string myWindowsVersion;
        private string myProcessorDetails;

        /// <summary>
        /// The three readers have no exception handling, so a missing registry key or value makes
        /// the constructor throw. The BEX check that follows only logs its result and never throws.
        /// </summary>
        internal MachineInformation()
        {
            SetComputerName();
            SetWindowsVersion();
            SetProcessorDetails();

            if (VerifyBEXInstallation() == 0)
            {
                Logger.Write("Bex is installed.", TraceLevel.Info);
            }
            else
            {
                Logger.Write("Bex is not installed.", TraceLevel.Info);
            }
        }

        public override string ToString()
        {
            //Add processor details in as one field by replacing new line in processor details with a tab
            var procDetails = myProcessorDetails.Replace("\r\n", "\t");
            // For example, with computer name "PC1", product "Win" and processors "A" and "B", the
            // result is "PC1\tWin\tA\tB".
            return myComputerName + "\t" + myWindowsVersion + "\t" + procDetails;
        }

        /// <summary>
        /// Checks the BackupExpress installation registry entry to find the installation folder and confirms
        /// that the .swinfo file is present in that folder
        /// </summary>
        /// <returns>
        ///    0       BackupExpress installation recognised
        ///    -1      unrecognised configuration
        /// </returns>
        internal Int32 VerifyBEXInstallation()
        {
            try
            {
                // The key is REG_BEX_INSTALL_KEY plus the registry computer name plus "\0\", for
                // example ...\PC1\0\ for PC1.
                string strKeyToLook = REG_BEX_INSTALL_KEY + myComputerName + "\\0\\";
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(strKeyToLook))
                {
                    string fileToCheckUp = rk.GetValue(REG_BEX_INSTALL_VALUE).ToString() + "\\.swinfo";
                    if (!File.Exists(fileToCheckUp))
                    {
                        return AllezoDefinitions.ERR_REASON_BEX_NOT_INSTALLED;
                    }
                }
                return AllezoDefinitions.ERR_NO_ERROR;
            }
            catch (Exception)
            {
                // Any exception returns -1 instead of propagating, including a missing key (rk is
                // null) or a missing value.
                return AllezoDefinitions.ERR_REASON_BEX_NOT_INSTALLED;
            }
        }

        /// <summary>
        /// Checks the hash with a third party dll
        /// </summary>
        /// <returns>
        ///    0       Hash checked, result in pcArmResult
        ///    -1      Dll not found
        /// </returns>
        internal static Int32 LicenseKeyHashValidation(string licenseKeyHash, out int pcArmResult)
        {
            // When no path is found, this returns -1 (the not-installed code). Check reports that
            // code directly.
            string filepath = getDllPath();

            // This assigns the out value before the early return, so callers always see 0 unless
            // the library is actually queried.
            pcArmResult = 0;

            if (string.IsNullOrEmpty(filepath))
            {
                return AllezoDefinitions.ERR_REASON_BEX_NOT_INSTALLED;
            }

            Logger.Write(string.Format("Loading DLL '{0}'", filepath));

            // The assembly is loaded from the file, type "pcArm.pcArm" is created through its
            // parameterless constructor, and PcExQuery is invoked with the hash string. A missing
            // file, type or method throws, and Check turns that into -3.
            var assembly = Assembly.LoadFrom(filepath);
            var type = assembly.GetType("pcArm.pcArm");

            var instance = Activator.CreateInstance(type);

            MethodInfo method = type.GetMethod("PcExQuery");
            var arguments = new Object[] { licenseKeyHash };
            // The unboxing cast requires PcExQuery to return an int; any other return type throws.
            pcArmResult = (int)(method.Invoke(instance, arguments));

            return AllezoDefinitions.ERR_NO_ERROR;
        }

        private static String getDllPath()
        {
            // The key uses the DNS host name, not the registry computer name that
            // VerifyBEXInstallation uses.
            string hostName = Dns.GetHostName();
            string key = String.Format("{0}{1}\\0", REG_BEX_INSTALL_KEY, hostName);
            // The key is opened read-only, and null means the key does not exist.
            var rko = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key, false);
            if (rko == null)
            {
                Logger.Write(string.Format("Failed to open registry key ({0})", key), TraceLevel.Error);
                return string.Empty;
            }

            var rvo = rko.GetValue(REG_BEX_INSTALL_VALUE);
            if (rvo == null)
            {
                Logger.Write(string.Format("Failed to open registry value"), TraceLevel.Error);
                return string.Empty;
            }
            else
            {
                // A value made only of spaces counts as missing. For example, "  " shrinks to
                // length 0, so an empty path is returned.
                if (rvo.ToString().Replace(" ", "").Length < 1)
                {
                    Logger.Write(string.Format("Registry value invalid"), TraceLevel.Error);
                    return string.Empty;
                }

            }

            // For example, install folder "C:\BEX" gives "C:\BEX\tools\ko.dll".
            return rvo.ToString() + "\\tools\\ko.dll";
        }

        private void SetComputerName()
        {
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(REG_MACHINE_NAME_KEY))
            {
                myComputerName = rk.GetValue(REG_MACHINE_NAME_VALUE).ToString();
            }
        }

        private void SetWindowsVersion()
        {
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(REG_WINDOWS_VERSION_KEY))
            {
                myWindowsVersion = rk.GetValue(REG_WINDOWS_VERSION_VALUE).ToString();
            }
        }

        private void SetProcessorDetails()
        {
            myProcessorDetails = string.Empty;

            // One subkey is read per logical processor, numbered 0 to count-1. A missing subkey or
            // value throws.
            var procCount = Environment.ProcessorCount;

            for (Int32 i = 0; i < procCount; ++i)
            {
                string strKeyToLook = REG_PROCESSOR_INFO_KEY + i.ToString();

                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(strKeyToLook))
                {
                    var value = rk.GetValue(REG_PROCESSOR_INFO_VALUE).ToString().Trim();
                    //add new lines between processors only
                    if (!string.IsNullOrEmpty(myProcessorDetails))
                    {
                        // For example, processor names "A " and "B" produce "A\r\nB". The
                        // separator is added only before the second and later entries, and each
                        // name is trimmed first.
                        myProcessorDetails += "\r\n";
                    }
                    myProcessorDetails += value;
                }
            }
        }
    }
}
