/*
 * Reads and writes the program's settings under one fixed registry key, and sets the start mode of
 * the USB hub driver services. OpenBBKey and OpenBBSubKey try the machine hive first and fall back
 * to the current user's hive, so an elevated process and a plain one may see different values. The
 * setting methods open the key, write or read one value, close it and report failure as false or 0
 * rather than throwing.
 */
using Microsoft.Win32;
using System;

namespace ELLEDEX.COMMON
{
    public static class MMRegistry
    {
        /// <summary>
        /// CreateSubKey opens the key or creates it if missing; because write access is required,
        /// HKLM fails for a process without rights and the HKCU copy is used instead. Returns null
        /// when both fail; the caller owns the key and must close it.
        /// </summary>
        public static RegistryKey OpenBBKey()
        {
            string keyName = @"Software\{CEEDCBB3-8699-4C5F-A9B1-36C173EFC89A}";

            try
            {
                return Registry.LocalMachine.CreateSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch
            {
            }
            try
            {
                return Registry.CurrentUser.CreateSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch
            {
            }
            return null;
        }
        public static RegistryKey OpenBBSubKey(string subKey)
        {
            // subKey is appended as a path below the main key, so "a\b" creates two levels.
            string keyName = @"Software\{CEEDCBB3-8699-4C5F-A9B1-36C173EFC89A}\" + subKey;
            try
            {
                return Registry.LocalMachine.CreateSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch
            {
            }
            try
            {
                return Registry.CurrentUser.CreateSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch
            {
            }
            return null;
        }

        public static bool UdpateMMAPIRegistrVolume(string licence, string userKey)
        {
            try
            {
                var key = OpenBBKey();
                if (key != null)
                {
                    key.SetValue("mmVolume", licence, RegistryValueKind.String);
                    key.SetValue("mmVolumeKey", userKey, RegistryValueKind.String);
                    key.Close();
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public static bool SetLockDisplays(int iOn)
        {
            try
            {
                RegistryKey key = OpenBBKey();
                if (key != null)
                {
                    key.SetValue("mmLockDisplays", iOn, RegistryValueKind.DWord);
                    key.Close();
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public static int GetLockDisplays()
        {
            try
            {
                RegistryKey key = OpenBBKey();
                if (key != null)
                {
                    // A missing value reads as 0; a value stored as a non-integer type fails the
                    // cast and also yields 0.
                    var value = (int)key.GetValue("mmLockDisplays", 0);
                    key.Close();
                    return value;
                }
            }
            catch
            {
            }
            return 0;
        }

        public static string EnableUSBPorts (bool bEnable)
        {
            try
            {
                // Opening for write needs admin rights; without them the call throws, or it
                // returns null if the service key is absent, and either way the error text is
                // returned.
                var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + "usbhub", true);
                if (key != null)
                {
                    // These are Windows service Start values: 3 starts the driver on demand, 4
                    // disables it.
                    var disabled = bEnable ? 3 : 4;
                    key.SetValue("Start", disabled);
                    key.Close();

                    // The USB 3 hub service is optional: if its key is missing, the call still
                    // reports success.
                    key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + "USBHUB3", true);
                    if (key != null)
                    {
                        key.SetValue("Start", disabled);
                        key.Close();
                    }
                    // null means success; any other return is an error message.
                    return null;
                }
                else
                {
                    throw new ArgumentException("administrative privileges");
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
