/*
 * Dispatches JSON command envelopes to appliance handlers and returns each handler's reply string,
 * as built by WebResponse. SendMessage reads the command name from mmMessage and hands the
 * mmResult payload, converted to the type each handler expects, to the matching handler. Those
 * handlers cover display and region identification, licensing, power, network, display formats,
 * renaming, scripts and USB. All dispatch runs inside one static lock, so commands are handled
 * strictly one after another. Exceptions are logged and turned into a -1 "Error" reply instead of
 * reaching the caller.
 */
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using static ELLEDEX.COMMON.MMConst;
using static ELLEDEX.COMMON.MMDebug;
using static ELLEDEX.COMMON.MMJsonHelper;
using static ELLEDEX.COMMON.MMPower;

using static ELLEDEX.COMMON.MMActivate;
using static BrabeMex.MMWinSettings.MMHWMonitor;
using static BrabeMex.MMWinSettings.MMDisplay;
using static BrabeMex.MMWinSettings.MMIPv4;
using static ELLEDEX.COMMON.MMProcess;

namespace BrabeMex
{
    public static class MMSettings
    {
        /// <summary>
        /// Held for the whole of each dispatch in SendMessage, so no two handlers run at once;
        /// being public, other code can take the same lock.
        /// </summary>
        public static readonly object _syncLock = new object();

        /// <summary>
        /// Takes an envelope such as {"mmMessage":"MM_POWER","mmResult":"2"} and returns the chosen
        /// handler's reply; an unknown command or any exception yields WebResponse(-1, "Error",
        /// null).
        /// </summary>
        public static string SendMessage(String json)
        {
            string message = string.Empty;
            MM_MESSAGE mmMessage;

            try
            {
                lock (_syncLock)
                {
                    // Malformed JSON throws here, and an envelope that deserializes to null throws
                    // on the next line; both reach the catch and give the error reply.
                    mmMessage = JsonConvert.DeserializeObject<MM_MESSAGE>(json);
                    message = mmMessage.mmMessage;

                    switch (message)
                    {
                        case "MM_APPLIANCE_IDENTIFY":
                            // mmResult is rendered back to JSON text with ToString and parsed
                            // again as the type the handler takes, so a payload of the wrong shape
                            // throws and ends in the catch.
                            message = IdentifyRegion(JsonConvert.DeserializeObject<MM_REGION>(mmMessage.mmResult.ToString()));
                            break;

                        case "MM_DISPLAY_IDENTIFY":
                            message = IdentifyDisplays((mmMessage.mmResult).ToString());
                            break;

                        case "MM_DISPLAY_IDENTIFY_EX":
                            // mmStatus carries the colour for this command and is passed on as the
                            // argb value.
                            message = IdentifyDisplaysEx(JsonConvert.DeserializeObject<MM_REGION>(mmMessage.mmResult.ToString()), mmMessage.mmStatus);
                            break;

                        case "MM_ACTIVATE_REQUEST":
                            message = RequestLicenceKey(JsonConvert.DeserializeObject<APPLIANCE_ACTIVATE>(mmMessage.mmResult.ToString()));
                            break;

                        case "MM_ACTIVATE":
                            message = ActivateLicenceKey((mmMessage.mmResult).ToString(), null);
                            break;

                        case "MM_POWER":
                            // The payload text must parse as an integer, e.g. "2" becomes MM_POWER
                            // value 2; non-numeric text throws FormatException, handled by the
                            // catch.
                            message = PowerCMD((MMPower.MM_POWER)Int32.Parse((mmMessage.mmResult).ToString()));
                            break;

                        case "MM_GET_NIC_CONFIG":
                            message = MMWinSettings.MMIPv4.GetAllNicConfigurations();
                            break;

                        case "MM_SET_NIC_CONFIG":
                            message = MMWinSettings.MMIPv4.SetNicConfiguration(JsonConvert.DeserializeObject<APPLIANCE_NIC>(mmMessage.mmResult.ToString()));
                            break;

                        case "MM_RESET_DISPLAY":
                            message = MMWinSettings.MMDisplay.ResetDisplays();
                            break;

                        case "MM_GET_DISPLAY_CONFIG":
                            message = MMWinSettings.MMDisplay.GetCurrentDisplayFormat();
                            break;

                        case "MM_SET_DISPLAY_CONFIG":
                            message = MMWinSettings.MMDisplay.SetCurrentDisplayFormat(JsonConvert.DeserializeObject<APPLIANCE_DISPLAY>(mmMessage.mmResult.ToString()));
                            break;

                        case "MM_GET_DISPLAY_CONFIG_LIST":
                            message = MMWinSettings.MMDisplay.GetDisplayFormats();
                            break;

                        case "MM_APPLIANCE_RENAME":
                            message = ApplianceRename(JsonConvert.DeserializeObject<MM_APPLIANCE>(mmMessage.mmResult.ToString()));
                            break;

                        case "MM_SCRIPT_INSTANCE":
                            message = ScriptInstance(JsonConvert.DeserializeObject<MM_SCRIPT_INSTANCE>(mmMessage.mmResult.ToString()));
                            break;

                        case "MM_USB_CONFIG":
                            // The raw payload text goes unchanged to the hardware object, whose
                            // reply is returned as is.
                            message = Program._mMHW.Set(MM_CMD_SET.MM_USB_CONFIG, mmMessage.mmResult.ToString());
                            break;

                        default:
                            ConsoleWriteLineDbg(MM_DEBUG_LEVEL.Release, ConsoleColor.Black, "SendMessage command not found");
                            message = WebResponse(-1, "Error", null);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only Source and Message are logged, not the stack trace.
                ConsoleWriteLineDbg(MM_DEBUG_LEVEL.Release, ConsoleColor.Black, "SendMessage Exception raised!");
                ConsoleWriteLineDbg(MM_DEBUG_LEVEL.Release, ConsoleColor.Black, "\tSource : " + ex.Source);
                ConsoleWriteLineDbg(MM_DEBUG_LEVEL.Release, ConsoleColor.Black, "\tMessage : " + ex.Message);
                message = WebResponse(-1, "Error", null);
            }

            return message;
        }

        /// <summary>
        /// Updates the in-memory appliance, persists it, then shows the new label on the front
        /// panel only when MM_CFG_ENABLE_OLED is nonzero; it reports success without checking
        /// either step's outcome.
        /// </summary>
        static string ApplianceRename(MM_APPLIANCE mmAppliance)
        {
            Program.mmApplianceVirtual.mmAppliance = mmAppliance;
            ApplianceSettings.SaveConfig(mmAppliance);

            if (Program.mmApplianceVirtual.MM_CFG_ENABLE_OLED != 0)
            {
                Program._mMHW.Set(MM_CMD_SET.MM_FRONT_PANEL_SYS_INFO, mmAppliance.mmApplianceLabel);
            }

            return WebResponse(0, "Success", null);
        }

        static string IdentifyRegion(MM_REGION mmRegion)
        {
            // Joins appliance and region labels with a space, e.g. "Lobby" and "Left" give "Lobby
            // Left", which is why -txt is quoted below.
            string mmMessage = $"{Program.mmApplianceVirtual.mmAppliance.mmApplianceLabel} {mmRegion.mmRegionLabel}";
            // Left and top pass through userToRealX and userToRealY, while width and height are
            // passed unchanged.
            string mmArgs = $"-txt=\"{mmMessage}\" -argb={Program.mmApplianceVirtual.MM_CFG_RGB_THEME}" +
                $" -x={userToRealX(mmRegion.mmArea.mmLeft)} -y={userToRealY(mmRegion.mmArea.mmTop)} -w={mmRegion.mmArea.mmWidth} -h={mmRegion.mmArea.mmHeight}";
            MMProcess mmProc = new MMProcess(true, ProcessWindowStyle.Normal, true);
            // BBIdentify.exe is resolved against the process's current working directory, not the
            // executable's folder.
            mmProc.Load(mmArgs, Path.Combine(Environment.CurrentDirectory, "BBIdentify.exe"), false);
            return WebResponse(0, "Success", null);
        }
        /// <summary>
        /// Like IdentifyRegion but shows only the region label and uses the caller's colour instead
        /// of the configured theme.
        /// </summary>
        static string IdentifyDisplaysEx(MM_REGION mmRegion, Int32 argb)
        {
            string mmArgs;

            mmArgs = $"-txt=\"{mmRegion.mmRegionLabel}\" -argb={argb}" +
                $" -x={userToRealX(mmRegion.mmArea.mmLeft)} -y={userToRealY(mmRegion.mmArea.mmTop)} -w={mmRegion.mmArea.mmWidth} -h={mmRegion.mmArea.mmHeight}";

            MMProcess mmProc = new MMProcess(true, ProcessWindowStyle.Normal, true);
            mmProc.Load(mmArgs, Path.Combine(Environment.CurrentDirectory, "BBIdentify.exe"), false);

            return WebResponse(0, "Success", null);
        }

        /// <summary>
        /// deviceLabels is a space-separated list of display numbers, e.g. "1 3" opens one identify
        /// window over each of the screens numbered 1 and 3; labels matching no screen are skipped
        /// and success is still returned.
        /// </summary>
        static string IdentifyDisplays(string deviceLabels)
        {
            Screen[] screens = Screen.AllScreens;
            string[] arrLabel = deviceLabels.Split(' ');
            string strTemp;
            string mmArgs;

            for (int i = 0; i < arrLabel.Length; i++)
            {
                // The C# literal yields \\.\DISPLAY followed by the label, e.g. \\.\DISPLAY2.
                strTemp = "\\\\.\\DISPLAY" + arrLabel[i];
                foreach (Screen screen in screens)
                {
                    // The core labels a display by the trailing number of the name this host reported (DisplayListRaw), e.g. \\.\DISPLAY2 on Windows, "Display 0" under Mono.
                    if (screen.DeviceName == strTemp || System.Text.RegularExpressions.Regex.Match(screen.DeviceName, "\\d+$").Value == arrLabel[i])
                    {
                        // No quotes around -txt are needed here because each label comes from
                        // splitting on spaces and holds none.
                        mmArgs = $"-txt={arrLabel[i]} -argb={Program.mmApplianceVirtual.MM_CFG_RGB_THEME}" +
                            $" -x={screen.Bounds.X} -y={screen.Bounds.Y} -w={screen.Bounds.Width} -h={screen.Bounds.Height}";

                        MMProcess mmProc = new MMProcess(true, ProcessWindowStyle.Normal, true);
                        mmProc.Load(mmArgs, Path.Combine(Environment.CurrentDirectory, "BBIdentify.exe"), false);
                        // Stops at the first matching screen, so each label opens at most one
                        // window.
                        break;
                    }
                }
            }

            return WebResponse(0, "Success", null);
        }

        /// <summary>
        /// Handles three requests: mmExecute false with an empty ID stops every running script,
        /// mmExecute false with an ID stops that script, and mmExecute true starts the script with
        /// that ID. Every reply carries the whole script list.
        /// </summary>
        public static string ScriptInstance(MM_SCRIPT_INSTANCE mmScript)
        {
            try
            {
                if (mmScript.mmExecute == false)
                {
                    if (string.IsNullOrEmpty(mmScript.mmScriptID))
                    {
                        foreach (MM_SCRIPT_INSTANCE mmInstance in Program._mmScriptList)
                        {
                            if (mmInstance.mmExecute == true)
                            {
                                mmInstance.mmExecute = false;
                                // The second argument is true only when running on Windows.
                                MMProcess.KillImageInstances(mmInstance.mmScriptID, Program.PLATFORM == MM_PLATFORM.MM_WINDOWS);
                            }
                        }

                        return WebResponse(0, "Success", Program._mmScriptList);
                    }
                    else
                    {
                        foreach (MM_SCRIPT_INSTANCE mmInstance in Program._mmScriptList)
                        {
                            if (mmInstance.mmScriptID == mmScript.mmScriptID)
                            {
                                mmInstance.mmExecute = false;
                                // This kills the matched script's instances whether or not it was
                                // marked as running.
                                MMProcess.KillImageInstances(mmInstance.mmScriptID, Program.PLATFORM == MM_PLATFORM.MM_WINDOWS);
                                return WebResponse(0, "Success", Program._mmScriptList);
                            }
                        }
                    }
                }
                else
                {
                    foreach (MM_SCRIPT_INSTANCE mmInstance in Program._mmScriptList)
                    {
                        if (mmInstance.mmScriptID == mmScript.mmScriptID)
                        {
                            // Every running script is stopped before the start, including this one
                            // if it is already running, so a repeated start restarts it.
                            foreach (MM_SCRIPT_INSTANCE mmInstance2 in Program._mmScriptList)
                            {
                                if (mmInstance2.mmExecute == true)
                                {
                                    mmInstance2.mmExecute = false;
                                    MMProcess.KillImageInstances(mmInstance2.mmScriptID, Program.PLATFORM == MM_PLATFORM.MM_WINDOWS);
                                }
                            }

                            // Builds DIR_CORE/script/<id><extension>, e.g. ID "backup" with ".sh"
                            // gives <core>/script/backup.sh.
                            string mmScriptName = string.Format("{0}/{1}/{2}{3}", Program.DIR_CORE, "script", mmInstance.mmScriptID, mmInstance.mmScriptExtension);
                            ProcessStartInfo procInfo = new ProcessStartInfo(mmScriptName, mmScript.mmScriptArgs);
                            procInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            procInfo.CreateNoWindow = true;
                            // With shell execute the operating system opens the file, so its
                            // extension decides how the script runs.
                            procInfo.UseShellExecute = true;
                            procInfo.WorkingDirectory = Path.Combine(Program.DIR_CORE, "script");
                            // If Start throws, the other scripts are already stopped and this one
                            // stays unmarked; the catch returns the error reply with the list.
                            Process.Start(procInfo);
                            mmInstance.mmExecute = true;

                            return WebResponse(0, "Success", Program._mmScriptList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ConsoleWriteLineDbg(MM_DEBUG_LEVEL.Release, ConsoleColor.Black, ex.ToString());
                return WebResponse(-1, "Error", Program._mmScriptList);
            }

            // Reached when no list entry has the requested ID.
            return WebResponse(-1, "Error", Program._mmScriptList);
        }
    }
}
