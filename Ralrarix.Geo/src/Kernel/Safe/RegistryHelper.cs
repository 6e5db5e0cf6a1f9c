/*
 * Stores per-application licence values as strings under
 * HKEY_CURRENT_USER\SOFTWARE\Ralrarix\<appName>: user, expiry date, token and sign count. Reads
 * open the keys read-only and fall back to empty strings when a key is missing. Writes open the
 * keys read-write and create the Ralrarix and application keys when they are absent.
 */
using Microsoft.Win32;

namespace Ralrarix.Kernel.Safe
{
    class RegistryHelper
    {
        const string TokenKeyName = "token";
        const string UserName = "user";
        const string ExpireDateName = "expire";
        const string SignCountName = "count";

        const string softwareKeyName = "SOFTWARE";
        const string ralrarixKeyName = "Ralrarix";

        /// <summary>
        /// The outputs start empty, so a missing root or application key leaves "" in all three. A
        /// present key with a missing value gives null for that value.
        /// </summary>
        public static void ReadTokenInfos(string appName, out string user, 
            out string expireDate, out string token)
        {
            user = "";
            expireDate = "";
            token = "";

            RegistryKey ralraRixKey = OpenRalrarixRootRegistry(true);
            if (ralraRixKey == null)
            {
                return;
            }

            RegistryKey subkey;

            subkey = ralraRixKey.OpenSubKey(appName, RegistryKeyPermissionCheck.ReadSubTree);
            if (subkey != null)
            {
                user = (string)subkey.GetValue(UserName);
                expireDate = (string)subkey.GetValue(ExpireDateName);
                token = (string)subkey.GetValue(TokenKeyName);
            }
        }

        // 写操作需要权限
        public static void WriteTokenInfos(string appName, string userName, 
            string expireDate, string token)
        {
            // Each value is stored as a string. The call ends silently if no writable key is
            // obtained.
            RegistryKey subkey = OpenAppRegKeyForWrite(appName);
            if (subkey == null)
            {
                return;
            }

            subkey.SetValue(UserName, userName);
            subkey.SetValue(ExpireDateName, expireDate);
            subkey.SetValue(TokenKeyName, token);
        }

        /// <summary>
        /// Returns "" when a key is missing and null when only the value is missing.
        /// SignCountHelper.ReadSignCount treats both as a count of zero.
        /// </summary>
        public static string ReadSignCount(string appName)
        {
            RegistryKey ralraRixKey = OpenRalrarixRootRegistry(true);
            if (ralraRixKey == null)
            {
                return "";
            }

            RegistryKey subkey = ralraRixKey.OpenSubKey(appName, RegistryKeyPermissionCheck.ReadSubTree);
            if (subkey != null)
            {
                return (string)subkey.GetValue(SignCountName);
            }

            return "";
        }

        // 写操作需要权限
        public static void WriteSignCount(string appName, string signCountString)
        {
            RegistryKey subkey = OpenAppRegKeyForWrite(appName);
            if (subkey == null)
            {
                return;
            }

            subkey.SetValue(SignCountName, signCountString);
        }

        // private:
        private static RegistryKey OpenRalrarixRootRegistry(bool readOnly)
        {
            RegistryKey softwareKey;
            if (readOnly)
            {
                softwareKey = Registry.CurrentUser.OpenSubKey(softwareKeyName, RegistryKeyPermissionCheck.ReadSubTree);
            }
            else
            {
                softwareKey = Registry.CurrentUser.OpenSubKey(softwareKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }

            if (softwareKey == null)
            {
                return null;
            }

            // In read mode a missing Ralrarix key yields null. Only write mode creates it.
            RegistryKey ralrarixKey = softwareKey.OpenSubKey(ralrarixKeyName, !readOnly);
            if (!readOnly && ralrarixKey == null)
            {
                ralrarixKey = softwareKey.CreateSubKey(ralrarixKeyName);
            }

            return ralrarixKey;
        }

        private static RegistryKey OpenAppRegKeyForWrite(string appName)
        {
            RegistryKey ralrarixKey = OpenRalrarixRootRegistry(false);
            // Opens the application key writable, and creates it if it does not exist yet.
            RegistryKey subkey = ralrarixKey.OpenSubKey(appName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (subkey == null)
            {
                subkey = ralrarixKey.CreateSubKey(appName);
            }

            return subkey;
        }
    }
}
