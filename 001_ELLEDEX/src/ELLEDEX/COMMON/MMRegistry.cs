using System;
using Microsoft.Win32;

namespace ELLEDEX.COMMON
{
    /// <summary>
    /// Settings live under a fixed GUID key, in HKLM when writable and otherwise in HKCU.
    /// </summary>
    public static class MMRegistry
    {
        /// <summary>
        /// Creates the key when missing. Returns null if neither hive can be opened; the caller
        /// must close the key.
        /// </summary>
        public static RegistryKey OpenBBKey()
        {
            RegistryKey HKey = null;
            try
            {
                // Writing to HKLM needs administrative rights; without them the call throws and
                // the per-user hive is used instead.
                HKey = Registry.LocalMachine.CreateSubKey(@"Software\{CEEDCBB3-8699-4C5F-A9B1-36C173EFC89A}", RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch {
                try
                {
                    HKey = Registry.CurrentUser.CreateSubKey(@"Software\{CEEDCBB3-8699-4C5F-A9B1-36C173EFC89A}", RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                catch
                {
                    ;
                }
            }
            return HKey;
        }

        /// <summary>
        /// Same HKLM-then-HKCU fallback as OpenBBKey, applied to a child key path.
        /// </summary>
        public static RegistryKey OpenBBSubKey(string subKey)
        {
            RegistryKey HKey = null;
            try
            {
                HKey = Registry.LocalMachine.CreateSubKey(@"Software\{CEEDCBB3-8699-4C5F-A9B1-36C173EFC89A}\" + subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch {
                try
                {
                    HKey = Registry.CurrentUser.CreateSubKey(@"Software\{CEEDCBB3-8699-4C5F-A9B1-36C173EFC89A}\" + subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                catch
                {
                    ;
                }
            }
            return HKey;
        }

        public static bool UdpateMMAPIRegistrVolume(string licence, string userKey)
        {
            try
            {
                RegistryKey HKey = OpenBBKey();
                if (HKey != null)
                {
                    HKey.SetValue("mmVolume", licence, RegistryValueKind.String);
                    HKey.SetValue("mmVolumeKey", userKey, RegistryValueKind.String);
                    HKey.Close();
                    return true;
                }
            }
            catch { }
            return false;
        }
        public static bool SetLockDisplays(int iOn)
        {
            try
            {
                RegistryKey HKey = OpenBBKey();
                if (HKey != null)
                {
                    HKey.SetValue("mmLockDisplays", iOn, RegistryValueKind.DWord);
                    HKey.Close();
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
                RegistryKey HKey = OpenBBKey();
                if (HKey != null)
                {
                    // A value of another registry type makes the cast throw, and the catch then
                    // returns 0.
                    int iOn = (int)HKey.GetValue("mmLockDisplays", 0);
                    HKey.Close();
                    return iOn;
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Returns null on success, otherwise an error message, so callers test for null rather
        /// than for true.
        /// </summary>
        public static string EnableUSBPorts(bool bEnable)
        {
            try
            {
                RegistryKey HKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\usbhub", true);
                if (HKey != null) {
                    // Service start type 3 is manual (driver loads on demand) and 4 is disabled; a
                    // reboot is usually needed before the change takes effect.
                    int value = bEnable ? 3 : 4;
                    HKey.SetValue("Start", value);
                    HKey.Close();

                    // The USB 3 hub service may not exist, so its absence is not treated as an
                    // error.
                    HKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\USBHUB3", true);
                    if (HKey != null)
                    {
                        HKey.SetValue("Start", value);
                        HKey.Close();
                    }
                    return null;
                }
                else
                    throw new ArgumentException("administrative privileges");
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
