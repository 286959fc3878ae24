/*
 * Adds a plugin entry to the chosen OEM's Plugins key under HKEY_USERS\.DEFAULT, then copies that
 * OEM's whole settings tree to HKEY_LOCAL_MACHINE. Main checks the arguments, builds the registry
 * path, writes the entry, and then calls CopyRegistrySettingsFromDefault. That method opens both
 * keys and passes them to the recursive CopyRegistryKeys. The .DEFAULT tree is deleted only when
 * the copy reports success.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace InstallerWidget
{
    class Program
    {
        static void Main(string[] args)
        {
            // Check commandline.
            if ( args.Count() != 2 )
            {
                Console.WriteLine("Bad command line. Needs OEM ID and installation folder. Don't forget to quote the installation folder.");
                return;
            }

            // Check OEM ID.
            string rangerConstant;
            // The OEM ID is matched case-insensitively, and rangerConstant ends with a backslash
            // so "Plugins" can be appended directly: "IBM" gives Software\IBM\SMAS\Plugins.
            switch ( args[0].ToLower() )
            {
                case "ibm": rangerConstant = "IBM\\SMAS\\"; break;
                case "netapp": rangerConstant = "NetApp\\SMAS\\"; break;
                default:
                    Console.WriteLine("Bad OEM ID.");
                    return;
            }

            // What folder are we installed into?
            string installationFolder = args[1].Trim();

            // What registry folder do we need to deal with?
            string rangerRegistryPath = "Software\\" + rangerConstant;

            // Enter the APS into the Plugin list.
            RegistryKey pluginsKey = Registry.Users.CreateSubKey(@".DEFAULT\" + rangerRegistryPath + @"Plugins");
            try
            {
                // Count keys to know what Plugin index to use.
                int index = pluginsKey.ValueCount;

                // Add the APS to the list.
                string keyName = String.Format("Plugin {0}", index);
                // The entry name uses the current value count, so with three existing values the
                // new one is "Plugin 3". The data holds four parenthesised fields, the first being
                // the executable path inside the installation folder.
                string keyValue = String.Format(@"({0}\AdminServer.Plugins.ApplicationSettings.exe);(Settings Repository);(Settings Repository);(False)", installationFolder);
                pluginsKey.SetValue(keyName, keyValue);
            }
            finally
            {
                if (pluginsKey != null) pluginsKey.Dispose();
            }


            // S31379 - Ranger only reads settings from HKEY_LOCAL_MACHINE so transfer them over.
            if ( CopyRegistrySettingsFromDefault(rangerRegistryPath) )
            {
                RegistryKey softwareKey = Registry.Users.OpenSubKey(@".DEFAULT\Software", true);
                try
                {
                    // This removes the OEM subtree, including the entry just written. It runs only
                    // after a successful copy, so the entry still exists under HKEY_LOCAL_MACHINE.
                    softwareKey.DeleteSubKeyTree(rangerConstant);
                }
                finally
                {
                    if (softwareKey != null) softwareKey.Dispose();
                }
            }
        }

        private static bool CopyRegistrySettingsFromDefault(string registryPath)
        {
            // If the source tree is missing, this returns false and Main deletes nothing.
            using (RegistryKey oldKey = Registry.Users.OpenSubKey(@".default\" + registryPath, true))
            {
                if ( oldKey != null )
                {
                    using ( RegistryKey newKey = Registry.LocalMachine.CreateSubKey(registryPath) )
                    {
                        if ( newKey != null )
                        {
                            return CopyRegistryKeys(oldKey, newKey);
                        }
                    }
                }
            }

            return false;
        }

        private static bool CopyRegistryKeys(RegistryKey sourceKey, RegistryKey targetKey)
        {
            try
            {
                // Move values in this key.
                foreach ( string valueName in sourceKey.GetValueNames() )
                {
                    // Reading without expansion and writing back with the original kind keeps
                    // expandable strings unexpanded in the copy.
                    object keyValue = sourceKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                    RegistryValueKind keyKind = sourceKey.GetValueKind(valueName);
                    targetKey.SetValue(valueName, keyValue, keyKind);
                }

                // Move sub keys.
                foreach ( string subKeyName in sourceKey.GetSubKeyNames() )
                {
                    using ( RegistryKey source = sourceKey.OpenSubKey(subKeyName) )
                    using ( RegistryKey target = targetKey.CreateSubKey(subKeyName) )
                    {
                        // The copy is depth-first, and the first failing subkey stops it. Keys
                        // already copied stay in the target.
                        if ( !CopyRegistryKeys(source, target) )
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, such as denied access to HKEY_LOCAL_MACHINE, becomes false
                // instead of propagating, which stops the deletion in Main.
                return false;
            }

            return true;
        }
    }
}
