/*
 * Wraps the Win32 display APIs for the rest of the program. EnumDisplayDevices lists adapters and
 * can also fetch each one's monitor strings. EnumDisplaySettings reads the current mode or lists
 * every mode for an adapter. ChangeDisplaySettingsEx applies a mode, and its return code is turned
 * into a message. The DevMode property supplies the sized mode record that GetAllModes fills, and
 * each native call needs its size field set first.
 */
namespace BrabeMex.MMWinSettings
{
    using ELLEDEX.COMMON;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public class Display
    {
        // returns a list of DISPLAY_DEVICE, errors are logged
        public List<DISPLAY_DEVICE> GetDisplayList(bool RetrieveMonitorname =false, bool AddUnAttached = false)
        {
            List<DISPLAY_DEVICE> devs = new List<DISPLAY_DEVICE>();
            DISPLAY_DEVICE d = new DISPLAY_DEVICE();
            // The same d is reused for every index, so cb is set once here; the loop stops at the
            // first index where EnumDisplayDevices returns false.
            d.cb = Marshal.SizeOf(d);
            try
            {
                for (uint id = 0; NativeMethods.EnumDisplayDevices(null, id, ref d, 0); id++)
                {
                    if (d.StateFlags.HasFlag(DisplayDeviceStateFlags.DISPLAY_DEVICE_ATTACHED_TO_DESKTOP))
                    {
                        if (RetrieveMonitorname)
                        {
                            DISPLAY_DEVICE m = new DISPLAY_DEVICE();
                            m.cb = Marshal.SizeOf(m);

                            // Passing the adapter name with index 0 asks for the first monitor on
                            // that adapter; its return value is not checked, so m keeps its
                            // initial contents if no monitor is found.
                            NativeMethods.EnumDisplayDevices(d.DeviceName, 0, ref m, 0);
                            // Copy out "monitor name" strings
                            d.DeviceString = m.DeviceString;
                            d.DeviceID = m.DeviceID;
                        }
                        devs.Add(d);
                    }
                    else if (AddUnAttached)
                    {
                        devs.Add(d);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception ends enumeration, but adapters already collected are still
                // returned.
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, String.Format("{0}", e.ToString()));
            }
            return devs;
        }

        public List<DevMode> GetAllModes(string strDevName)
        {
            List<DevMode> modes = new List<DevMode>();
            DevMode dm = DevMode;
            int modeNum = 0;

            int iRet = 1;
            // Indices run 0, 1, 2, … until EnumDisplaySettings returns 0, and the entry from that
            // final call is still added, so the list holds one more entry than there were
            // successful calls.
            while (iRet != 0)
            {
                iRet = GetSettings(strDevName, ref dm, modeNum++);
                modes.Add(dm);
            }

            return modes;
        }

        public int GetCurrentMode(string strDevName, ref DevMode devmode)
        {
            // -1 is ENUM_CURRENT_SETTINGS, which reads the mode now in use rather than one from
            // the mode list.
            return GetSettings(strDevName, ref devmode, -1);
        }

        public string GetErrorString(ReturnCodes iRet)
        {
            string err;
            switch (iRet)
            {
                case ReturnCodes.DISP_CHANGE_SUCCESSFUL:   // error none
                    err = "";
                    break;
                case ReturnCodes.DISP_CHANGE_RESTART:
                    err = "Error: please restart your system ";
                    break;
                case ReturnCodes.DISP_CHANGE_FAILED:
                    err = "Error: ChangeDisplaySettigns API call failed ";
                    break;
                case ReturnCodes.DISP_CHANGE_BADDUALVIEW:
                    err = "Error: the settings change was unsuccessful because system is DualView capable ";
                    break;
                case ReturnCodes.DISP_CHANGE_BADFLAGS:
                    err = "Error: an invalid set of flags was passed " ;
                   break;
                case ReturnCodes.DISP_CHANGE_BADPARAM:
                    err = "Error: an invalid parameter was passed, this can include an invalid flag or combination of flags ";
                    break;
                case ReturnCodes.DISP_CHANGE_NOTUPDATED:
                    err = "Error: unable to write settings to the registry ";
                    break;
                default:
                    // Codes without a case of their own are reported with their value, so the text
                    // is never empty for them.
                    err = string.Format("Error: unknown return value from ChangeDisplaySettings API {0}", iRet);
                    break;
            }
            return err;
        }

        public ReturnCodes ChangeSettings(DISPLAY_DEVICE a_dev, DevMode devmode, ChangeDisplaySettingsFlags flags,  bool bSetPrimary)
        {
            if (bSetPrimary)
            {
                // CDS_SET_PRIMARY is added to the caller's flags, so a caller need not include it.
                flags |=  ChangeDisplaySettingsFlags.CDS_SET_PRIMARY;
            }
            return NativeMethods.ChangeDisplaySettingsEx(a_dev.DeviceName, ref devmode, IntPtr.Zero, flags, IntPtr.Zero);
        }

        public DevMode DevMode
        {
            get
            {
                DevMode dm = new DevMode();
                // Both name fields start as 32 NUL characters.
                dm.dmDeviceName = new string(new char[32]);
                dm.dmFormName = new string(new char[32]);
                // dmSize tells EnumDisplaySettings and ChangeDisplaySettingsEx the size of the
                // structure being passed.
                dm.dmSize = (short)(Marshal.SizeOf(dm));
                return dm;
            }
        }

        private int GetSettings(string strDevName, ref DevMode devmode, int iModeNum)
        {
            return NativeMethods.EnumDisplaySettings(strDevName,iModeNum, ref devmode);
        }

    }
}
