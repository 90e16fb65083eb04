/*
 * Reads a list of allowed domains from policy keys in the registry. Machine-wide values under
 * HKEY_LOCAL_MACHINE are checked first, and the current user's hive is read only when the machine
 * key yields no entries. Each list is built from the data of the values under the subkey, not from
 * the value names.
 */
using Microsoft.Win32;
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.Wpf.Utills
{
    internal static class RegistrySettings
    {
        private const string RegBasePath = "Software\\Policies\\Zendedex\\ProtocolHandler";

        private const string AllowedDomainKeyPath = "AllowedDomains";

        public static List<string> GetAllowedDomains()
        {
            return GetListFromKeyPreferringHKLM(AllowedDomainKeyPath);
        }

        /// <summary>
        /// The HKLM list wins whenever it has at least one entry. Otherwise the HKCU list is
        /// returned, which is empty rather than null when that key is absent.
        /// </summary>
        private static List<string> GetListFromKeyPreferringHKLM(string keyName)
        {
            using (var localMachine = Registry.LocalMachine)
            {
                List<string> hklmList = GetListFromRegistryKey(keyName, localMachine);
                if (hklmList?.Count > 0)
                    return hklmList;
            }

            using (var currentUser = Registry.CurrentUser)
            {
                return GetListFromRegistryKey(keyName, currentUser);
            }
        }

        /// <summary>
        /// A missing subkey gives an empty list. Values whose data is null, or is whitespace after
        /// ToString, are skipped.
        /// </summary>
        private static List<string> GetListFromRegistryKey(string keyName, RegistryKey baseKey)
        {
            List<string> result = new List<string>();
            RegistryKey key = baseKey.OpenSubKey(RegBasePath + "\\" + keyName);

            if (key != null)
            {
                foreach (var valueName in key.GetValueNames())
                {
                    object valueObject = key.GetValue(valueName);
                    if (valueObject == null)
                        continue;

                    string valueString = valueObject.ToString();
                    if (!string.IsNullOrWhiteSpace(valueString))
                        result.Add(valueString);
                }
            }
            return result;
        }
    }
}
