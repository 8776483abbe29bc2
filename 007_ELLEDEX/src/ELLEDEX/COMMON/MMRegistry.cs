/*
 * Reads and writes this application's settings under a fixed key in Software, trying
 * HKEY_LOCAL_MACHINE first and falling back to HKEY_CURRENT_USER when the machine-wide key cannot
 * be opened for writing. It also toggles the USB hub driver services. Each helper opens its own
 * key and closes it after use, and turns failures into a false, 0 or null result instead of
 * throwing. EnableUSBPorts, unlike the others, returns null on success and an error message
 * otherwise.
 */
using Microsoft.Win32;
using System;

namespace ELLEDEX.COMMON
{
    public static class MMRegistry
    {
        /// <summary>
        /// CreateSubKey opens the key, creating it if needed, and throws without write access. A
        /// LocalMachine failure moves on to CurrentUser, and null means both failed. The caller
        /// must close the returned key.
        /// </summary>
        public static RegistryKey OpenBBKey()
        {
            try
            {
                return Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\{CEEDCBB3-8699-4C5F-A9B1-36C173EFC89A}", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch { }

            try
            {
                return Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\{CEEDCBB3-8699-4C5F-A9B1-36C173EFC89A}",
                    Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch { }

            return null;
        }
        /// <summary>
        /// Same fallback as OpenBBKey for a child path appended after a backslash; CreateSubKey
        /// creates every missing level.
        /// </summary>
        public static RegistryKey OpenBBSubKey(String subKey)
        {
            try
            {
                return Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\{CEEDCBB3-8699-4C5F-A9B1-36C173EFC89A}\" + subKey, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch { }

            try
            {
                return Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\{CEEDCBB3-8699-4C5F-A9B1-36C173EFC89A}\" + subKey,
                    Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Stores both strings as REG_SZ values. Returns false when no key opened or a write threw;
        /// a null value makes SetValue throw, which also yields false.
        /// </summary>
        public static bool UdpateMMAPIRegistrVolume(String licence, String userKey)
        {
            try
            {
                RegistryKey key = MMRegistry.OpenBBKey();
                if (key != null)
                {
                    key.SetValue("mmVolume", licence, RegistryValueKind.String);
                    key.SetValue("mmVolumeKey", userKey, RegistryValueKind.String);
                    key.Close();
                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Stored as a DWORD so GetLockDisplays can cast it back to int.
        /// </summary>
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
            catch { }
            return false;
        }

        public static int GetLockDisplays()
        {
            try
            {
                RegistryKey key = MMRegistry.OpenBBKey();
                if (key != null)
                {
                    // A missing value gives the default 0. A value stored with another type makes
                    // the int cast throw, which is caught and also returns 0.
                    int val = (int)key.GetValue("mmLockDisplays", 0);
                    key.Close();
                    return val;
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// OpenSubKey with write access returns null for a missing key and throws without
        /// permission. Both cases come back as a message string, so callers treat null as success.
        /// </summary>
        public static string EnableUSBPorts(bool bEnable)
        {
        try {
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\usbhub", true);
                if(key != null) 
                {
                    int startVal;
                    if (bEnable)
                    {
                        startVal = 3;   //Enabled
                    }
                    else
                    {
                        startVal = 4;   //Disabled
                    }
                    key.SetValue("Start", startVal);
                    key.Close();
                    // USBHUB3 gets the same value only if its key exists; its absence is not an
                    // error.
                    key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\USBHUB3", true);
                    if (key != null)
                    {
                        key.SetValue("Start", startVal);
                        key.Close();
                    }
                    return null;
                }
                else
                {
                    throw new System.ArgumentException("administrative privileges");
                }
            }
            catch (Exception e) {
                return e.Message;
            }
        }
    }
}
