namespace BrabeMex.MMWinSettings
{
	using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using ELLEDEX.COMMON;

    /// <summary>
    /// Arranges the appliance outputs as a grid on the Windows virtual desktop, picks the primary
    /// output and names the appliance model from the adapters found.
    /// </summary>
    public class MMDisplay_Win32
    {
        /// <summary>
        /// Holds a desktop position with its device name. It serves as the primary output's origin
        /// and as a sort key for grid order.
        /// </summary>
        private class LRTB
        {
            public int X { get; set; }
            public int Y { get; set; }
            public string  DeviceName { get; set; }
        }
        // SOURCE https://docs.microsoft.com/en-us/windows/win32/gdi/the-virtual-screen

        // Set the supplied APP_DISP_FORMAT mode to the attached and unattached displays
        // return "" otherwise verbose error message
        // * Updates BBDisplayAppliance obtained from current Windows settings and error checks the APP_DISP_FORMAT
        // * Sets each Display to DevMode as specified by APP_DISP_FORMAT by viewing the physical outputs in the correct left-right order
        // * Sets Primary flag on required DEVMODE
        // * Caculates APP_DISP_FORMAT virtual desktop size
        // * If Intel iGPU no primary assert warning.
        // * ChangeDisplaySettings for all displays in order to populate pre-reset desktop with attached resolutions
        // * Then ChangeDisplaySettings with null,0 to Windows API to Setup displays all at once using saved virtual desktop - for remaining unattached displays
        // ++ This hand rolled low level method traverses the physical model to the correctly configured Windows Device Driver Model display heads
        //    where logical is the order that Windows renders its virtual desktop. By diverging from the physical 
        //    and trasferring the logical device directly to Windows. This way the applical logial appearance and Window physical appearance real life match.
        //    Additionally the Window position and UI locations markup into the same logical affect. *Applicaion must be leftaware and topaware also.*
        public static string SetConfiguration(APP_DISP_FORMAT config)
        {

            // Every validation failure below returns before any display setting is written, so an
            // error up to the apply loop leaves the desktop untouched. An empty return means every
            // output was staged and the final apply succeeded.
            string strRet = "";

            MMWinSettings.Display window = new MMWinSettings.Display();

            // https://docs.microsoft.com/en-us/windows/win32/api/wingdi/ns-wingdi-devmodew
            BBDispAppliance appliance = GetAppliance(false);
            // Only attached outputs are read here, so unattached outputs cannot be placed in the
            // grid and are not counted towards its size.
            if (appliance.BBOutputs.Count == 0)
            {
                return "Error: no known physically wired displays";
            }
            // The tens digit of the matrix code is the column count and the units digit the row
            // count. A code value of 32 gives 3 columns by 2 rows, needing 6 outputs.
            int nNumHorzDisplays = ((int)config.MatrixCode) / 10;
            int nNumVertDisplays = ((int)config.MatrixCode) % 10;
            if (nNumHorzDisplays*nNumVertDisplays > appliance.BBOutputs.Count)
            {
                return String.Format("Error: invalid Matrix Code {0} for appliance output count {1}", config.MatrixCode, appliance.BBOutputs.Count);
            }

            // First reset all existing resolutions for available displays
            foreach (BBOutput output in appliance.BBOutputs)
            {
                // Clears the primary and used marks so that outputs left out of the grid this time
                // are detached below.
                output.Primary = false;
                output.SetConfigFlag = 0;
            }


            // Calculate the virtual desktop size and positions and update registry re-orderd Display Output device driver list
            LRTB LRTB = null;
            bool bPrimary = false;

            int p = 0;
            for (int j = 0; j < nNumVertDisplays; j++)
            {
                for (int i = 0; i < nNumHorzDisplays; i++)
                {
                    // Labels are read in row-major order. DeviceLabel must therefore hold at least
                    // columns × rows entries in top-to-bottom, left-to-right order, as
                    // SetDisplayNameOrderArray produces.
                    BBOutput output = GetDisplayNameOrderArray(appliance, config.DeviceLabel[p]);
                    if (output == null)
                    {
                        return String.Format("Error: invalid Matrix Code {0} for appliance output count {1}, unknown {2}", config.MatrixCode, appliance.BBOutputs.Count, config.DeviceLabel[p]);
                    }
                    // An output already on the desktop at the requested size and rate keeps its
                    // current mode, and only its field mask is replaced. Otherwise the driver list
                    // must hold that exact size and rate, or the method returns here, still before
                    // any change.
                    if (output.Display.StateFlags.HasFlag(DisplayDeviceStateFlags.DISPLAY_DEVICE_ATTACHED_TO_DESKTOP) &&
                        output.Mode.dmPelsWidth == config.Width &&
                        output.Mode.dmPelsHeight == config.Height &&
                        output.Mode.dmDisplayFrequency == DisplayRateConstToReal(config, window, output.Display.DeviceName))
                    {
                        output.Mode.dmFields = 32;
                    }
                    else if (GetDefaultDeviceMode(window, output.Display, config, ref output.Mode))
                    {
                        // Merged into the mask of the mode copied from the driver list, unlike the
                        // replacement above.
                        output.Mode.dmFields |= 8126496;
                    }
                    else
                    {
                        return string.Format("Error: failed to retrieve default {0}p from {1} device driver {2} {3}", config.Height, output.Display.DeviceString, output.Display.DeviceName, output.Display.DeviceID);
                    }

                    // Each position is column or row times this output's own size, so the grid
                    // only tiles when all grid outputs share one size. At 1920 × 1080, column 2
                    // row 1 lands at (3840, 1080).
                    output.Mode.dmPositionX = i * output.Mode.dmPelsWidth;
                    output.Mode.dmPositionY = j * output.Mode.dmPelsHeight;
                    // Marks the output as part of the grid; unmarked outputs are detached in the
                    // next loop.
                    output.SetConfigFlag = 1;

                    // The first Intel output in grid order becomes the primary and the origin of
                    // the desktop.
                    if (LRTB == null && output.Brand == APP_DISP_BRAND.MM_INTEL)
                    {
                        LRTB = new LRTB { X = output.Mode.dmPositionX, Y = output.Mode.dmPositionY, DeviceName = output.Display.DeviceName };
                        output.Primary = true;
                        bPrimary = true;
                    }
                    p++;
                }
            }

            foreach (BBOutput output in appliance.BBOutputs)
            {
                // Outputs not used by the matrix are detached from the desktop
                if (output.SetConfigFlag == 0)
                {
                    // These zeroed positions are still shifted by the primary's origin below.
                    output.Mode.dmFields = 1572896;
                    output.Mode.dmPelsWidth = 0;
                    output.Mode.dmPelsHeight = 0;
                    output.Mode.dmPositionX = 0;
                    output.Mode.dmPositionY = 0;
                }
                else if (LRTB == null && !bPrimary && output.Display.StateFlags.HasFlag(DisplayDeviceStateFlags.DISPLAY_DEVICE_PRIMARY_DEVICE))
                {
                    // Only reached for grid outputs when no Intel output was in the grid. The
                    // output Windows already flags as primary stays primary, with a warning.
                    LRTB = new LRTB { X = output.Mode.dmPositionX, Y = output.Mode.dmPositionY, DeviceName = output.Display.DeviceName };
                    output.Primary = true;
                    bPrimary = true;
                    MMDebug.ConsoleWriteLine("WARNING: Intel iGPU not set as Primary Display device");
                }

            }
            // Reached when no Intel output is in the grid and the current primary was left out of
            // it; nothing has been written yet.
            if (!bPrimary)
            {
                return "Error: failed to determine Primary Display";
            }

            // Update virtual desktop relative to TL Monitorinfo
            foreach (BBOutput output in appliance.BBOutputs)
            {
                // Shifts every output so the primary sits at (0, 0), where Windows places the
                // primary on the virtual desktop. With the primary at (1920, 0), an output at (0,
                // 0) moves to (-1920, 0).
                output.Mode.dmPositionX -= LRTB.X;
                output.Mode.dmPositionY -= LRTB.Y;
            }

            // https://docs.microsoft.com/en-us/windows/win32/gdi/the-virtual-screen

            foreach (BBOutput output in appliance.BBOutputs)
            {
                // CDS_NORESET writes each output to the registry without applying it, so the
                // desktop is rebuilt once by the flush below rather than after every output.
                ChangeDisplaySettingsFlags flags
                        = ChangeDisplaySettingsFlags.CDS_UPDATEREGISTRY
                        | ChangeDisplaySettingsFlags.CDS_GLOBAL
                        | ChangeDisplaySettingsFlags.CDS_NORESET;

                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, String.Format("ChangeSettings {0} {1}p x={2} y={3} {4}Hz", 
                                                                                output.Display.DeviceName, output.Mode.dmPelsHeight, output.Mode.dmPositionX, output.Mode.dmPositionY, output.Mode.dmDisplayFrequency));

                ReturnCodes iRet = window.ChangeSettings(output.Display, output.Mode, flags, output.Primary);
                strRet += window.GetErrorString(iRet);
                // Stops at the first failing output. The flush is then skipped and the error text
                // returned.
                if (strRet.Length > 0)
                {
                    break;
                }
            }
            if (strRet.Length == 0)
            {
                // Flush settings so they immediately take effect according to MS https://docs.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-changedisplaysettingsexa
                ReturnCodes iRet = (ReturnCodes)NativeMethods.ChangeDisplaySettingsEx(null, IntPtr.Zero, IntPtr.Zero, ChangeDisplaySettingsFlags.CDS_NONE, IntPtr.Zero);
                // Overwrites rather than appends, because strRet is empty to reach this point.
                strRet = window.GetErrorString(iRet);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, String.Format("ChangeDisplaySettingsEx Flushed iRet {0}", iRet));
            }

            return strRet;
        }
        /// <summary>
        /// Debug dump of every adapter, attached or not, with its current mode.
        /// </summary>
        private static void PrintDisplays()
        {
            MMWinSettings.Display m_Window = new MMWinSettings.Display();

            var Displays = m_Window.GetDisplayList(false, true);
            foreach (DISPLAY_DEVICE dev in Displays)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Name: " + dev.DeviceName);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "RegKey: " + dev.DeviceKey);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "PCIe " + dev.DeviceID);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Friendly " + dev.DeviceString);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Flags " + dev.StateFlags);

                DevMode dev_mode = new DevMode();
                m_Window.GetCurrentMode(dev.DeviceName, ref dev_mode);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, String.Format("Current Display Device Setting Found: {0} {1} {2} {3} {4}",
                                                                                dev_mode.dmDeviceName,  dev_mode.dmPositionX,  dev_mode.dmPositionY,  dev_mode.dmPelsWidth, dev_mode.dmPelsHeight ));
            }
        }
        /// <summary>
        /// Attaches each unattached output with the first mode its driver lists, applying them one
        /// at a time. It returns an error only when no start position is found; per-output failures
        /// are logged and the method still returns "".
        /// </summary>
        public static string ResetAppliance()
        {
            MMWinSettings.Display m_Window = new MMWinSettings.Display();
            BBDispAppliance rAppliance = GetAppliance(true);

            // Starts at the lowest int so any attached output raises it. With nothing attached
            // both stay negative and the method returns an error.
            int nDestopStartX = Int32.MinValue;
            int nDestopStartY = Int32.MinValue;
            // use existing devices to set sensible non-overlapping position for unattached devices
            foreach (BBOutput output in rAppliance.BBOutputs)
            {
                if (output.Display.StateFlags.HasFlag(DisplayDeviceStateFlags.DISPLAY_DEVICE_ATTACHED_TO_DESKTOP))
                {
                    // The X and Y maxima are taken separately and may come from different outputs.
                    if (output.Mode.dmPositionX + output.Mode.dmPelsWidth > nDestopStartX)
                    {
                        nDestopStartX = output.Mode.dmPositionX + output.Mode.dmPelsWidth;
                    }
                    if (output.Mode.dmPositionY > nDestopStartY)
                    {
                        nDestopStartY = output.Mode.dmPositionY;
                    }
                }
            }
            // Also rejects desktops whose attached outputs all end left of, or lie above, the origin.
            if (nDestopStartX < 0 || nDestopStartY < 0)
            {
                return "Error: ResetAppliance could not find edge of the desktop to add un-attached displays";
            }

            foreach (BBOutput output in rAppliance.BBOutputs)
            {
                if (!output.Display.StateFlags.HasFlag(DisplayDeviceStateFlags.DISPLAY_DEVICE_ATTACHED_TO_DESKTOP))
                {
                    // Reads this output's modes afresh. The size checks below reject a first entry
                    // that has no usable resolution.
                    output.AvailableModes = m_Window.GetAllModes(output.Display.DeviceName);
                    // find first available modes size and position to far left of the desktop
                    if (output.AvailableModes.Count > 0 && output.AvailableModes[0].dmPelsWidth > 0 && output.AvailableModes[0].dmPelsHeight > 0)
                    {
                        output.Mode.dmPelsWidth = output.AvailableModes[0].dmPelsWidth;
                        output.Mode.dmPelsHeight = output.AvailableModes[0].dmPelsHeight;
                        output.Mode.dmPositionX = nDestopStartX;
                        output.Mode.dmPositionY = nDestopStartY;
                        ChangeDisplaySettingsFlags flags
                                = ChangeDisplaySettingsFlags.CDS_UPDATEREGISTRY
                                | ChangeDisplaySettingsFlags.CDS_GLOBAL
                                | ChangeDisplaySettingsFlags.CDS_NORESET;
                        // set unattched display found mode far left
                        ReturnCodes ret = m_Window.ChangeSettings(output.Display, output.Mode, flags, false);
                        // Applies this output at once so its mode can be read back and the next
                        // position worked out from it.
                        if (ret == ReturnCodes.DISP_CHANGE_SUCCESSFUL)
                        {
                            // Flushes the settings into aheap copy sync
                            ret = (ReturnCodes)NativeMethods.ChangeDisplaySettingsEx(null, IntPtr.Zero, IntPtr.Zero, ChangeDisplaySettingsFlags.CDS_NONE, IntPtr.Zero);
                            if (ret == ReturnCodes.DISP_CHANGE_SUCCESSFUL)
                            {
                                m_Window.GetCurrentMode(output.Display.DeviceName, ref output.Mode);

                                // update the next free avaialble position using the new mode we just set;
                                nDestopStartX += output.Mode.dmPelsWidth;
                                // Moves diagonally: after a 1920 × 1080 output placed at (0, 0),
                                // the next one goes to (1920, 1080).
                                nDestopStartY += output.Mode.dmPelsHeight;
                            }
                            else
                            {
                                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Error: ResetAppliance failed to attached an unattched display head");
                            }
                        }
                        else
                        {
                            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Error: ResetAppliance failed to latch an unattched display head");
                        }

                    }
                    else
                    {
                        MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Warning: ResetAppliance failed to find a mode for unattched display head");
                    }
                }
            }
            return "";
        }
        // Populate NorraVan with current APIs Configuration - inc primary flag
        // addUnAttached for setting device ordering and flushing all outputs
        public static BBDispAppliance GetAppliance(bool addUnAttached)
        {
            // With addUnAttached false, only outputs on the desktop are returned, and the model
            // chosen by InitAppliance counts only those.
            MMWinSettings.Display window = new MMWinSettings.Display();

            // Get all display adapter devices exception PRIMARY detection => get only display adapters which are attached to the desktop, that'd be primary and secondary display(s)
            List<DISPLAY_DEVICE> displays = window.GetDisplayList(false, addUnAttached);

            // Create NorraVan: associates display drivers names with enumerated Attached/Primary/EDID etc
            // Aggregates Display, Mode(COP), SRF_EDIDINFO, Primary for each output and these compose the live BBDispAppliance
            // NorraVan is used to match from external BBAppApplianceFormat        
            BBDispAppliance NorraVan = InitAppliance(displays);

            for (int i = 0; i < displays.Count; i++)
            {
                // Brand comes from the adapter's DeviceID, which stays the adapter ID because
                // monitor names are not retrieved here.
                BBOutput output = new BBOutput { Brand = MMDisplay.GetDeviceFromId(displays[i].DeviceID), Display = displays[i] };
                output.Mode = new DevMode();
                output.AvailableModes = new List<DevMode>();
                BBOutput outputptr = output;
                window.GetCurrentMode(outputptr.Display.DeviceName, ref outputptr.Mode);
                outputptr.AvailableModes = window.GetAllModes(outputptr.Display.DeviceName);

                if (displays[i].StateFlags.HasFlag(DisplayDeviceStateFlags.DISPLAY_DEVICE_PRIMARY_DEVICE))
                {
                    outputptr.Primary = true;
                }
                else
                {
                    outputptr.Primary = false;
                }
                NorraVan.BBOutputs.Add(outputptr);
            }

            int j = 0;
            // Outputs are regrouped as Intel, then AMD, then NVIDIA, keeping enumeration order
            // within each brand. An output of any other brand leaves a trailing null slot and is
            // dropped from the appliance.
            BBOutput[] BBOutputsOrdered = new BBOutput[NorraVan.BBOutputs.Count];  // GPU - Brand order Intel > AMD > NVIDIA and just copy over the matches in order - no need to sort

            foreach (BBOutput output in NorraVan.BBOutputs)
            {
                if (output.Brand == APP_DISP_BRAND.MM_INTEL)
                {
                    BBOutputsOrdered[j] = output;
                    j++;
                }
            }
            foreach (BBOutput output in NorraVan.BBOutputs)
            {
                if (output.Brand == APP_DISP_BRAND.MM_AMD)
                {
                    BBOutputsOrdered[j] = output;
                    j++;
                }
            }
            foreach (BBOutput output in NorraVan.BBOutputs)
            {
                if (output.Brand == APP_DISP_BRAND.MM_NVIDIA)
                {
                    BBOutputsOrdered[j] = output;
                    j++;
                }
            }
        

            NorraVan.BBOutputs.Clear();
            for (j = 0; j < BBOutputsOrdered.Length; j++)
            {
                if (BBOutputsOrdered[j] == null)
                {
                    // Slots are filled from the front, so the first null marks the end.
                    break;
                }
                NorraVan.BBOutputs.Add(BBOutputsOrdered[j]);
            }

            return NorraVan;
        }

        // Check app format is suitable to this NorraVan config 
        public static bool AllOutputsCanDoThisMode(BBDispAppliance NorraVan, APP_DISP_FORMAT config)
        {
            // Counts outputs, not particular ones, and returns true as soon as columns × rows
            // outputs list the size with a rate in the requested band. With 8 outputs and a 3 × 2
            // grid, any 6 that qualify are enough.
            int nNumHorzDisplays = ((int)config.MatrixCode) / 10;
            int nNumVertDisplays = ((int)config.MatrixCode) % 10; // note some appliances may not have correct multiple of displays
            int nNumDisplays = nNumHorzDisplays * nNumVertDisplays;

            int nMatches = 0;
            foreach (BBOutput output in NorraVan.BBOutputs)
            {
                foreach (DevMode mode in output.AvailableModes)
                {
                    if (mode.dmPelsWidth == config.Width && mode.dmPelsHeight == config.Height)
                    {
                        if (MatchFramerate(config.FrameRate, mode) != 0)
                        {
                            nMatches++;

                            break; // found matches in this output 
                        }
                    }
                }
                if (nMatches == nNumDisplays)
                {
                    MMDebug.ConsoleWriteLineDbg(3, ConsoleColor.Black, String.Format("AllOutputsCanDoThisMode PASS for {0} {1} {2} {3}",
                                                        config.MatrixCode, config.Width, config.Height, config.FrameRate));
                    return true;
                }
            }
            MMDebug.ConsoleWriteLineDbg(3, ConsoleColor.Black, String.Format("AllOutputsCanDoThisMode FAILED for {0} {1} {2} {3}",
                                                config.MatrixCode, config.Width, config.Height, config.FrameRate));
            return false;
        }
        /// <summary>
        /// Finds the output whose device name is \\.\Display followed by the label, ignoring case,
        /// so label "3" matches \\.\DISPLAY3. Returns null when none matches.
        /// </summary>
        private static BBOutput GetDisplayNameOrderArray(BBDispAppliance NorraVan, string deviceLabel)
        {
            foreach (BBOutput output in NorraVan.BBOutputs)
            {
                if (("\\\\.\\Display"+deviceLabel).Equals(output.Display.DeviceName, StringComparison.OrdinalIgnoreCase))
                {
                    return output;
                }
            }
            return null;
        }
        
        // ++ This method traverses the physical model to the correctly configured Windows Device Driver Model display heads
        //    where logical is the order that Windows renders its virtual desktop. By diverging from the physical 
        //    and trasferring the logical device directly to Windows. This way the applical logial appearance and Window physical appearance real life match.
        //    Additionally the Window position and UI locations markup into the same logical affect. *Applicaion must be leftaware and topaware also.*
        // return is in the logcial the physical order for correct logial position for the supplied config.
        public static bool SetDisplayNameOrderArray(BBDispAppliance NorraVan,  APP_DISP_FORMAT config)
        {
            // The _OTHER code describes no grid, and an empty appliance has nothing to order.
            if (config.MatrixCode == APP_DISP_MATRIX_CODE._OTHER || NorraVan.BBOutputs.Count == 0)
            {
                return false;
            }

            int i = 0;
            int nHorizontalMatrix = ((int)config.MatrixCode) / 10;
            int nVerticalMatrix = ((int)config.MatrixCode) % 10;
            int nNumOutputs = nHorizontalMatrix * nVerticalMatrix;

            // Only the first columns × rows outputs, in GetAppliance's Intel, AMD, NVIDIA order,
            // are placed. With fewer outputs, the trailing slots and their labels stay null.
            LRTB[] LRTB = new LRTB[nNumOutputs];
            config.DeviceLabel = new string[nNumOutputs];
            foreach (BBOutput output in NorraVan.BBOutputs)
            {
                LRTB[i] = new LRTB { DeviceName = output.Display.DeviceName };
                if (output.Display.StateFlags.HasFlag(DisplayDeviceStateFlags.DISPLAY_DEVICE_ATTACHED_TO_DESKTOP))
                {
                    LRTB[i].X = output.Mode.dmPositionX;
                    LRTB[i].Y = output.Mode.dmPositionY;
                }
                else
                {
                    // Unattached outputs sort after every attached one.
                    LRTB[i].X =  Int32.MaxValue;
                    LRTB[i].Y =  Int32.MaxValue;
                }
                i++;
                if (i >= nNumOutputs)
                {
                    break;
                }
            }

            // Left to right Top to Bottom
            // TO Corect Physical Logical DeviceName order to the application specified expected order
            var rLRTB = LRTB.Where(p => p != null).OrderBy(p => p.Y).ThenBy(p => p.X);
            // The sort is by row then column, matching the row-major loop in SetConfiguration.
            // OrderBy is stable, so ties such as several unattached outputs keep GetAppliance
            // order.
            i = 0;
            foreach (var p in rLRTB)
            {
                // Keeps only the digits of the device name, so \\.\DISPLAY12 becomes "12", the
                // form GetDisplayNameOrderArray expects.
                config.DeviceLabel[i] = Regex.Replace(p.DeviceName, "[^0-9]", ""); // "" => EnumerateAutoDetect()
                i++;
            }

            // Length is the grid size, not the number of labels filled, so this is true for any
            // non-empty grid.
            if (config.DeviceLabel.Length > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Logs every public property and field of a mode through reflection.
        /// </summary>
        private static void PrintProperties(DevMode myObj)
        {
            // Get all properties of an object
            foreach (var prop in myObj.GetType().GetProperties())
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, prop.Name + ": " + prop.GetValue(myObj, null));
            }

            // Get all fields of an object
            foreach (var field in myObj.GetType().GetFields())
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, field.Name + ": " + field.GetValue(myObj));
            }
        }
        /// <summary>
        /// Logs every public property and field of an output through reflection.
        /// </summary>
        public static void PrintDisplayProperties(BBOutput myObj)
        {
            // Get all properties of an object
            foreach (var prop in myObj.GetType().GetProperties())
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, prop.Name + ": " + prop.GetValue(myObj, null));
            }

            // Get all fields of an object
            foreach (var field in myObj.GetType().GetFields())
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, field.Name + ": " + field.GetValue(myObj));
            }
        }
        //  Get best available mode from display driver APIs
        public static bool GetDefaultDeviceMode(MMWinSettings.Display display, DISPLAY_DEVICE device, APP_DISP_FORMAT config, ref DevMode defaultMode)
        {
            // Takes the first driver mode with the requested width and height and the rate
            // DisplayRateConstToReal resolves for this device. On failure defaultMode is left
            // unchanged and false is returned; defaultHeight only feeds the log line.
            List<DevMode> modes = display.GetAllModes(device.DeviceName);
            foreach (DevMode mode in modes)
            {
                if (mode.dmPelsWidth == config.Width && mode.dmPelsHeight == config.Height && mode.dmDisplayFrequency == DisplayRateConstToReal(config, display, device.DeviceName))
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, String.Format("GetDefaultDeviceMode {0}", device.DeviceName));
                    PrintProperties(mode);

                    defaultMode = mode;
                    return true;
                }
            }
            // Get Max resolution
            int defaultHeight = (modes.Count>0)? modes[0].dmPelsHeight :  config.Height;
            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, String.Format("GetDefaultDeviceMode failed mode count for device {0} = {1} {2}p", 
                                                                                        device.DeviceName, modes.Count, defaultHeight));
            return false;
        }
        /// <summary>
        /// These rate bands are shared with MatchFramerate: up to 40 Hz is _30, 41 to 55 Hz is _50,
        /// and above 55 Hz is _60. So 48 Hz gives _50 and 59 Hz gives _60, and changing one band
        /// means changing both methods.
        /// </summary>
        public static APP_DISP_RATE DisplayRateRealToConst(int dmDisplayFrequency)
        {
            if (dmDisplayFrequency <= 40)
            {
                return APP_DISP_RATE._30;
            }
            else if (dmDisplayFrequency > 40 && dmDisplayFrequency <= 55)
            {
                return APP_DISP_RATE._50;
            }
            return APP_DISP_RATE._60;
        }
        /// <summary>
        /// Returns the mode's real rate when it falls in the requested band, else 0, so a 24 Hz
        /// mode matches _30 and returns 24. A 0 Hz mode in the _30 band cannot be told apart from
        /// no match.
        /// </summary>
        private static int MatchFramerate(APP_DISP_RATE frameRate, DevMode mode)
        {
            if (frameRate == APP_DISP_RATE._30)
            {
                if (mode.dmDisplayFrequency <= 40)
                {
                    return mode.dmDisplayFrequency;
                }
            }
            else if (frameRate == APP_DISP_RATE._50)
            {
                if (mode.dmDisplayFrequency > 40 && mode.dmDisplayFrequency <= 55)
                {
                    return mode.dmDisplayFrequency;
                }
            }
            else if (frameRate == APP_DISP_RATE._60)
            {
                if (mode.dmDisplayFrequency > 55)
                {
                    return mode.dmDisplayFrequency;
                }
            }
            return 0;
        }
        public static int DisplayRateConstToReal(APP_DISP_FORMAT config, MMWinSettings.Display display, string DeviceName)
        {
            // Picks the rate of the first listed mode with the requested size whose rate is in the
            // band, so the result follows driver listing order.
            List<DevMode> modes = display.GetAllModes(DeviceName);
            foreach (DevMode mode in modes)
            {
                if (mode.dmPelsWidth == config.Width && mode.dmPelsHeight == config.Height)
                {
                    int rate = MatchFramerate(config.FrameRate, mode);
                    if (rate > 0)
                    {
                        return rate;
                    }
                }
            }
            // Falls back to 60 even when _30 or _50 was requested, and callers then compare
            // against 60.
            return 60;
        }

        private static BBDispAppliance InitAppliance(List<DISPLAY_DEVICE> displays)
        {
            BBDispAppliance NorraVan = new BBDispAppliance() { BBOutputs = new List<BBOutput>() };
            // The first rule that matches names the model, so the order of these checks matters.
            bool bEDIDP580 = false;
            bool bDisplayAMD = false;
            bool bDisplayNVIDIA = false;
            bool bDisplayIntel = false;
            foreach (DISPLAY_DEVICE dev in displays)
            {
                // "P580" is searched in the adapter description. DeviceString holds that text here
                // because GetAppliance does not ask for monitor names.
                if (dev.DeviceString.Contains("P580", StringComparison.OrdinalIgnoreCase))
                {
                    bEDIDP580 = true;
                }
                if (MMDisplay.GetDeviceFromId(dev.DeviceID) == APP_DISP_BRAND.MM_AMD)
                {
                    bDisplayAMD = true;
                }
                if (MMDisplay.GetDeviceFromId(dev.DeviceID) == APP_DISP_BRAND.MM_NVIDIA)
                {
                    bDisplayNVIDIA = true;
                }
                if (MMDisplay.GetDeviceFromId(dev.DeviceID) == APP_DISP_BRAND.MM_INTEL)
                {
                    bDisplayIntel = true;
                }
            }
            // So far for MM appliances as at 2022, not actually using EDID tables to model the appliance and thereby provide *bottom up* validation of "possible modes from hardware" perspective versus driver software model
            if (displays.Count < 3 && !bDisplayAMD && !bDisplayNVIDIA && bDisplayIntel)
            {
                // The fewer-than-three count covers only the list passed in, which depends on
                // whether unattached outputs were included.
                NorraVan.Name = APPLIANCE_MODEL.MM_NANO_4k;
            }
            else if (bEDIDP580 && bDisplayAMD && bDisplayIntel)
            {
                NorraVan.Name = APPLIANCE_MODEL.MM_NINE_1080;
            }
            else if (bEDIDP580 && !bDisplayAMD && bDisplayNVIDIA && bDisplayIntel)
            {
                NorraVan.Name = APPLIANCE_MODEL.MM_SIX_4k;
            }
            else if (!bEDIDP580 && bDisplayAMD && bDisplayIntel)
            {
                NorraVan.Name = APPLIANCE_MODEL.MM_EIGHT_1080;
            }
            else
            {
                NorraVan.Name = APPLIANCE_MODEL.MM_UNKNOWN;
            }
            return NorraVan;
        }
    }
}
