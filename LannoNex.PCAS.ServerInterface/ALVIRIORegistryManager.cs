/*
 * Stores and reads server connection entries in the Windows registry, under a root path expanded
 * from a tokenised string. The per-user server list lives in a "Servers" subkey of HKCU as string
 * values "Server 1", "Server 2" and so on, each holding a bracketed location-source caption and a
 * bracketed ServerInfo encoding joined by ';'. The single local server entry sits in the "Local
 * Connection" value directly under the root in HKLM. The list reader stops at the first missing
 * index, so entries must stay numbered without gaps from 1; the auto-indexing put either returns
 * the index of a matching entry or appends at the first gap.
 */
using System;
using System.Collections.Generic;
using LannoNex.AdminServer.Common.Tokeniser;
using LannoNex.General;
using Microsoft.Win32;

namespace LannoNex.PCAS.ServerInterface
{
    public class ALVIRIORegistryManager
    {
        /// <summary>
        /// Value names in the Servers subkey are this prefix plus a 1-based decimal index, e.g.
        /// "Server 3".
        /// </summary>
        public const string REG_SERVER_PREFIX = "Server ";
        /// <summary>
        /// Name of the value under the HKLM root path that holds the local server's ServerInfo
        /// string.
        /// </summary>
        public const string REG_LOCALSERVER = "Local Connection";

        public ALVIRIORegistryManager()
        {
        }

        /// <summary>
        /// Expanded again on every get, so it follows whatever the tokeniser returns at that
        /// moment; it ends with a backslash.
        /// </summary>
        public static string RegistryPathBase
        {
            get
            {
                string pathSep = @"\";
                return Expander.ExpandTokenisedString(TokenisedStrings.STR_REG_ROOT_PATH + pathSep);
            }
        }

        /// <summary>
        /// Reads values named "Server 1" and upward, and stops at the first gap.
        /// </summary>
        public static List<ServerInfo> Client_GetServerListFromRegistry()
        {
            List<ServerInfo> serverList = new List<ServerInfo>();
            // Opened read-only; if the key is missing, the method returns an empty list rather
            // than failing.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(RegistryPathBase + @"\Servers", false);
            if (rk != null)
            {
                // ValueCount only bounds the scan, and the break on the first missing index can
                // end it sooner: values "Server 1", "Server 2" and "Server 4" yield two entries.
                for (int i = 1; i <= rk.ValueCount; i++)
                {
                    // The cast throws if a value of this name exists but is not a string.
                    string serverString = (string)rk.GetValue(REG_SERVER_PREFIX + i);
                    if (serverString == null)
                        break;
                    string sourceString;
                    string valueString;
                    DecodeRegistryServerString(serverString, out sourceString, out valueString);

                    // An unrecognised source caption becomes Unknown rather than failing, but a
                    // malformed address or port field throws from ServerInfo's parsing.
                    serverList.Add(new ServerInfo(valueString, ServerInfo.LocationSourceFromString(sourceString)));
                }
                rk.Close();
            }

            return serverList;
        }

        /// <summary>
        /// Field 0 is the location-source caption and field 1 the ServerInfo encoding, the same
        /// order Client_PutServerAddressInRegistry writes them in.
        /// </summary>
        static void DecodeRegistryServerString(string serverString, out string source, out string serverInfo)
        {
            source = StringOperations.GetBracketedStringWithIndex(serverString, 0, ';');
            serverInfo = StringOperations.GetBracketedStringWithIndex(serverString, 1, ';');
        }

        public static void Client_PutLocalServerAddressInRegistry(ServerInfo serverInfo)
        {
            // HKLM is shared by all users of the machine, and writing to it usually needs
            // administrative rights.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(RegistryPathBase, true);
            if (rk == null)
                rk = Registry.LocalMachine.CreateSubKey(RegistryPathBase);
            // Overwrites any existing local server entry.
            rk.SetValue(REG_LOCALSERVER, serverInfo.ToString());
            rk.Close();
        }

        public static ServerInfo Client_GetLocalServerAddressFromRegistry()
        {
            // Opened read-only; a missing key, a missing value or a non-string value all yield
            // null.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(RegistryPathBase);
            if (rk != null)
            {
                string serverInfoString = rk.GetValue(REG_LOCALSERVER) as string;
                rk.Close();
                if (serverInfoString != null)
                {
                    // A stored string that ServerInfo cannot parse is swallowed and reported as
                    // null, the same as having no entry.
                    try
                    {
                        return new ServerInfo(serverInfoString, ServerInfo.ServerLocationSource.Registry);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return null;
        }

        public static void Client_ClearServerListFromRegistry()
        {
            try
            {
                // Deletes the whole Servers subkey, and with it the list; any failure, including
                // the key not existing, is ignored.
                Registry.CurrentUser.DeleteSubKeyTree(RegistryPathBase + @"\Servers");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes at the index the caller chooses and overwrites whatever is there, without
        /// checking for gaps, so the list reader may stop before reaching it.
        /// </summary>
        public static void Client_PutServerAddressInRegistry(ServerInfo serverInfo, uint index)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(RegistryPathBase + @"\Servers", true);
            if (rk == null)
                rk = Registry.CurrentUser.CreateSubKey(RegistryPathBase + @"\Servers");
            // Produces the layout DecodeRegistryServerString reads back: the bracketed source
            // caption, ';', then the bracketed ServerInfo.ToString().
            string serverString = StringOperations.BracketString(ServerInfo.StringFromLocationSource(serverInfo.LocationSource)) + ";" + StringOperations.BracketString(serverInfo.ToString());
            rk.SetValue(IndexedRegistryServerName(index), serverString, RegistryValueKind.String);
            rk.Close();
        }

        /// <summary>
        /// Matching compares only ServerInfo.ToString(), which is address and port, so an existing
        /// entry with a different source still counts as a match and keeps its stored source.
        /// </summary>
        public static uint Client_PutServerAddressInRegistry(ServerInfo serverInfo)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(RegistryPathBase + @"\Servers", true);
            if (rk == null)
                rk = Registry.CurrentUser.CreateSubKey(RegistryPathBase + @"\Servers");

            uint index = 1;
            // Scans from 1 up to the first missing value: with entries 1 and 2 present and neither
            // matching, the loop breaks at 3, and the new server is written as "Server 3".
            for (; index < 0xFFFF; index++)
            {
                string registryValue = (string)rk.GetValue(IndexedRegistryServerName(index));
                if (registryValue == null)
                    break;

                string sourceString;
                string serverInfoString;
                DecodeRegistryServerString(registryValue, out sourceString, out serverInfoString);

                if (serverInfoString == serverInfo.ToString())
                {
                    rk.Close();
                    return index;
                }
            }
            rk.Close();

            // If no gap was found below 0xFFFF, nothing is written and 0xFFFF is returned, which
            // callers can read as "list full".
            if (index < 0xFFFF)
                Client_PutServerAddressInRegistry(serverInfo, index);

            return index;
        }

        static private string IndexedRegistryServerName(uint index)
        {
            return REG_SERVER_PREFIX + index.ToString();
        }
    }
}
