/*
 * Builds the appliance's display configuration from a JSON file in the working directory and the
 * live screen layout, and lists video capture devices as input sources. ReadApplianceReal loads
 * the stored appliance and stamps its ID and serial. It then measures every display into the load
 * info, rebuilds the region list from the override file or from one region per screen, and writes
 * the result back through SaveConfig, which reads the configPath that ReadApplianceReal sets.
 * GetDShowInputs lists DirectShow video input devices, numbers devices that share a name, and
 * turns each supported pin format into an MM_SOURCE. The public methods catch exceptions, log them
 * and return false or a default instead of throwing.
 */
using BrabeMex.MMWinSettings;
using ELLEDEX.COMMON;
using ELLEDEX.SDK;
using MultiMedia;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace BrabeMex
{
    /// <summary>
    /// Shared static state: configPath is written by ReadApplianceReal and read by SaveConfig, so
    /// calls are not independent.
    /// </summary>
    public static class ApplianceSettings
    {
        /// <summary>
        /// Primary stored configuration, written as indented JSON despite the extension, and
        /// rewritten after every successful ReadApplianceReal.
        /// </summary>
        private const string wallconfig = "devconfig.ini";
        /// <summary>
        /// Optional file whose region geometry, when it holds at least one region, replaces the
        /// regions generated from the screens.
        /// </summary>
        private const string wallconfigex = "devconfigex.ini";
        /// <summary>
        /// Working directory plus a trailing slash. Before ReadApplianceReal runs it is null, and
        /// the concatenation in SaveConfig then yields just the bare file name.
        /// </summary>
        private static string configPath;

        /// <summary>
        /// Returns true once the appliance, its load info and region list are built and saved.
        /// Returns false on any exception, and mmApplianceReal may then be partly filled.
        /// </summary>
        public static bool ReadApplianceReal(ref APPLIANCE_REAL mmApplianceReal, string applianceID, string applianceName, string applianceSerial)
        {
            // Treated as a first run until a stored configuration file is found.
            mmApplianceReal.bFirstRun = true;

            //Get the path of specified file
            configPath = System.Environment.CurrentDirectory + "/";
            try
            {
                if (File.Exists(configPath + wallconfig))
                {
                    mmApplianceReal.bFirstRun = false;
                    MMDebug.ConsoleWriteLine("Using configuration settings: " + configPath + wallconfig);
                    // The null check covers a file whose JSON is the literal null, which
                    // deserializes successfully to no object.
                    if (OpenConfig(configPath + wallconfig, ref mmApplianceReal.mmAppliance) && null != mmApplianceReal.mmAppliance)
                    {
                        foreach (MM_REGION r in mmApplianceReal.mmAppliance.mmRegionList)
                        {
                            // Regions and their labels are kept, but layout items from an earlier
                            // session are dropped.
                            r.mmLayout.mmItemList.Clear();
                        }
                    }
                }
                // Covers three cases: no stored file, a failed parse, or a null result.
                if (null == mmApplianceReal.mmAppliance)
                {
                    mmApplianceReal.mmAppliance = new MM_APPLIANCE();
                }

                // A stored label wins; the caller's name is used only when none is stored.
                if (string.IsNullOrEmpty(mmApplianceReal.mmAppliance.mmApplianceLabel))
                {
                    mmApplianceReal.mmAppliance.mmApplianceLabel = string.Format("{0}", applianceName);
                }

                // ID and serial always come from the caller. UpdateConfig and OverrideConfig build
                // region IDs from this ID.
                mmApplianceReal.mmAppliance.mmApplianceID = applianceID;
                mmApplianceReal.mmAppliance.mmApplianceSerial = applianceSerial;

                BBDispAppliance BBDispAppliance = MMDisplay.GetDisplayAppliance(false);

                mmApplianceReal.mmLoadInfo.NorraVanModel = BBDispAppliance.Name;
                mmApplianceReal.mmLoadInfo.DisplayCount = (uint)BBDispAppliance.BBOutputs.Count;

                mmApplianceReal.mmAppliance.mmArea.mmWidth = MMDisplay.virtualScreenWidth();
                mmApplianceReal.mmAppliance.mmArea.mmHeight = MMDisplay.virtualScreenHeight();

                // A retried registration reads the displays again: counted afresh, not appended.
                mmApplianceReal.mmLoadInfo.DisplayFHDCount = 0;
                mmApplianceReal.mmLoadInfo.DisplayListScaled.Clear();
                mmApplianceReal.mmLoadInfo.DisplayListRaw.Clear();

                // Counts how many 1920x1080 tiles the outputs amount to. A 3840x2160 output adds
                // 2*2=4, a 2560x1440 output adds 1*1=1, and a 1280x720 output still adds 1 because
                // both factors stay at 1.
                foreach (BBOutput bbO in BBDispAppliance.BBOutputs)
                {
                    int scaleWidth = 1;
                    int scaleHeight = 1;

                    if (bbO.Mode.dmPelsWidth >= 1920) scaleWidth = bbO.Mode.dmPelsWidth / 1920;
                    if (bbO.Mode.dmPelsHeight >= 1080) scaleHeight = bbO.Mode.dmPelsHeight / 1080;

                    mmApplianceReal.mmLoadInfo.DisplayFHDCount += (uint)( scaleWidth * scaleHeight);
                }
                // Each screen adds one entry to DisplayListScaled from its Windows bounds and one
                // to DisplayListRaw, taken from the matching output mode when one exists, so both
                // lists stay the same length and in screen order.
                foreach (Screen screen in Screen.AllScreens)
                {
                    APPLIANCE_DISPLAY_OUTPUT dispOut = null;

                    APPLIANCE_DISPLAY_OUTPUT virtDispOut = new APPLIANCE_DISPLAY_OUTPUT();

                    virtDispOut.X = MMDisplay.realToUserX(screen.Bounds.X);
                    virtDispOut.Y = MMDisplay.realToUserY(screen.Bounds.Y);
                    virtDispOut.Width = screen.Bounds.Width;
                    virtDispOut.Height = screen.Bounds.Height;
                    virtDispOut.DeviceName = screen.DeviceName;
                    // Stays 100 when no output matches this screen's device name.
                    virtDispOut.PercentScaleFactor = 100;

                    mmApplianceReal.mmLoadInfo.DisplayListScaled.Add(virtDispOut);

                    foreach (BBOutput bbOut in BBDispAppliance.BBOutputs)
                    {
                        if (bbOut.Display.DeviceName == screen.DeviceName)
                        {
                            dispOut = new APPLIANCE_DISPLAY_OUTPUT();

                            dispOut.X = MMDisplay.realToUserX(bbOut.Mode.dmPositionX);
                            dispOut.Y = MMDisplay.realToUserY(bbOut.Mode.dmPositionY);
                            dispOut.Width = bbOut.Mode.dmPelsWidth;
                            dispOut.Height = bbOut.Mode.dmPelsHeight;
                            dispOut.DeviceName = bbOut.Display.DeviceName;
                            // Ratio of mode width to the screen's bound width. A 3840-pixel mode
                            // shown as a 2560-pixel screen gives 150, and the scaled entry gets
                            // the same factor.
                            dispOut.PercentScaleFactor = (int)((double)dispOut.Width / (double)virtDispOut.Width * 100d);
                            virtDispOut.PercentScaleFactor = (int)((double)dispOut.Width / (double)virtDispOut.Width * 100d);
                            mmApplianceReal.mmLoadInfo.DisplayListRaw.Add(dispOut);
                            // Only the first output with a matching device name is used.
                            break;
                        }
                    }
                    // With no matching output, the raw list reuses the scaled entry itself.
                    if (null == dispOut)
                    {
                        mmApplianceReal.mmLoadInfo.DisplayListRaw.Add(virtDispOut);
                    }
                }

                // If the override file exists but holds no regions, OverrideConfig returns false
                // and the screen-based regions are built instead.
                if (File.Exists(configPath + wallconfigex))
                {
                    if (OverrideConfig(configPath + wallconfigex, mmApplianceReal.mmAppliance))
                    {
                        MMDebug.ConsoleWriteLine("OVERRIDING configuration settings: " + configPath + wallconfigex);
                    }
                    else
                    {
                        if (false == UpdateConfig(mmApplianceReal.mmAppliance, BBDispAppliance))
                        {
                            throw new ArgumentException("Unable to update devconfig.ini", "invalid region configuration");
                        }
                    }
                }
                else if (false == UpdateConfig(mmApplianceReal.mmAppliance, BBDispAppliance))
                {
                    throw new ArgumentException("Unable to update devconfig.ini", "invalid region configuration");
                }
                // The override path can still leave zero regions when the existing list was empty
                // and the override file held none.
                if (mmApplianceReal.mmAppliance.mmRegionList.Count == 0)
                {
                    throw new ArgumentException("Config error parsing matrix code", "invalid parameters");
                }
                else
                {
                    MMDebug.ConsoleWriteLine(String.Format("Create Config for {0} ID {1} regions {2}", mmApplianceReal.mmAppliance.mmApplianceLabel, mmApplianceReal.mmAppliance.mmApplianceID, mmApplianceReal.mmAppliance.mmRegionList.Count));
                    // Saving happens only here, so a failed run leaves the previous devconfig.ini
                    // untouched.
                    SaveConfig(mmApplianceReal.mmAppliance);
                }
                return true;
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Exception raised! Parsing Server Configuration");
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Source : " + e.Source);
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "Message : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Overwrites devconfig.ini with the whole appliance as indented JSON, then adjusts the
        /// file's access rights. Failures are logged, not rethrown.
        /// </summary>
        public static void SaveConfig(MM_APPLIANCE mmAppliance)
        {
            string confFile = configPath + wallconfig;

            try
            {
                // FileMode.Create truncates an existing file, so the stream holds only the new
                // content.
                using (FileStream to = new FileStream(confFile, System.IO.FileMode.Create))
                {
                    String application = JsonConvert.SerializeObject(mmAppliance, Newtonsoft.Json.Formatting.Indented);
                    byte[] info = new System.Text.UTF8Encoding(true).GetBytes(application);
                    to.Write(info, 0, info.Length);
                }
                // Runs after the using block has closed the stream.
                MMHelper.GrantAccessFile(confFile);
            }
            catch (Exception e)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, String.Format("Error SaveConfig {0}: ", confFile) + e.Message);
            }
        }

        /// <summary>
        /// Returns true when the JSON parsed, including to null. On any exception it returns false
        /// and leaves mmAppliance unchanged, because the assignment only happens after parsing
        /// succeeds.
        /// </summary>
        private static bool OpenConfig(string path, ref MM_APPLIANCE mmAppliance)
        {
            try
            {
                using (FileStream from = new FileStream(path, System.IO.FileMode.Open))
                {
                    string data;
                    using (StreamReader sr = new StreamReader(from))
                    {
                        data = sr.ReadToEnd();
                        // With NullValueHandling.Ignore, explicit nulls in the file do not
                        // overwrite the values set in the MM_APPLIANCE constructor.
                        mmAppliance = JsonConvert.DeserializeObject<MM_APPLIANCE>(data, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Include });
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Replaces the region list with one region per screen, in Screen.AllScreens order. Each
        /// region takes its geometry from the screen and its label from the old region at the same
        /// index when that label is non-empty. Returns false when there are no screens.
        /// </summary>
        private static bool UpdateConfig(MM_APPLIANCE mmAppliance, BBDispAppliance BBDispAppliance)
        {
            // Drops the last three characters of the appliance ID. For example, ID "ABC123" gives
            // base "ABC", and regions become "ABC101", "ABC102" and so on. Remove throws for IDs
            // shorter than three characters, which ReadApplianceReal catches and turns into false.
            string matrixBase = mmAppliance.mmApplianceID.Remove(mmAppliance.mmApplianceID.Length - 3, 3);  // Matrix Code

            // A new list is built so that the old one can still be read for labels while looping.
            System.Collections.Generic.List<MM_REGION> mmRegionInfo = new System.Collections.Generic.List<MM_REGION>();  // recreate brand new region list

            int i = 0;
            foreach (Screen screen in Screen.AllScreens)
            {
                MM_REGION mmRegion = new MM_REGION();
                mmRegion.mmArea.mmLeft = MMDisplay.realToUserX(screen.Bounds.X);
                mmRegion.mmArea.mmTop = MMDisplay.realToUserY(screen.Bounds.Y);
                mmRegion.mmArea.mmWidth = screen.Bounds.Width;
                mmRegion.mmArea.mmHeight = screen.Bounds.Height;
                mmRegion.mmRegionID = matrixBase + (101 + i).ToString();
                // Falls back to "Region n" when there is no old list, no entry at this index, or
                // an empty label there.
                if (null == mmAppliance.mmRegionList || (mmAppliance.mmRegionList.Count < i + 1) || string.IsNullOrEmpty(mmAppliance.mmRegionList[i].mmRegionLabel))
                {
                    mmRegion.mmRegionLabel = String.Format("Region {0}", i + 1);
                }
                else
                {
                    mmRegion.mmRegionLabel = mmAppliance.mmRegionList[i].mmRegionLabel;  // preserve label
                }
                mmRegionInfo.Add(mmRegion);
                i++;
            }
            // Returning false leaves the existing region list untouched.
            if (0 == mmRegionInfo.Count)
            {
                return false;
            }
            mmAppliance.mmRegionList = mmRegionInfo;  // replace with new region list

            return true;
        }

        /// <summary>
        /// Takes region geometry from the override file but keeps the IDs and labels of the current
        /// regions by index. Extra override regions get generated IDs and labels. Returns false
        /// when the file gives no regions.
        /// </summary>
        private static bool OverrideConfig(string path, MM_APPLIANCE mmAppliance)
        {
            MM_APPLIANCE mmCfg = new MM_APPLIANCE();

            // The result is ignored. If parsing fails, mmCfg stays the freshly constructed
            // appliance and the region check below decides.
            OpenConfig(path, ref mmCfg);

            if (null == mmCfg.mmRegionList || mmCfg.mmRegionList.Count == 0) return false;

            // Example: two current regions and three in the override file give the first two the
            // old IDs and labels, and the third gets base+"103" and "Region 3".
            for (int i = 0; i < mmCfg.mmRegionList.Count; i++)
            {
                if (i < mmAppliance.mmRegionList.Count)
                {
                    mmCfg.mmRegionList[i].mmRegionLabel = mmAppliance.mmRegionList[i].mmRegionLabel;
                    mmCfg.mmRegionList[i].mmRegionID = mmAppliance.mmRegionList[i].mmRegionID;
                }
                else
                {
                    string matrixBase;
                    matrixBase = mmAppliance.mmApplianceID.Remove(mmAppliance.mmApplianceID.Length - 3, 3);
                    mmCfg.mmRegionList[i].mmRegionID = matrixBase + (101 + i).ToString();
                    mmCfg.mmRegionList[i].mmRegionLabel = String.Format("Region {0}", i + 1);
                }
            }
            // The list is refilled in place, so any other reference to mmRegionList sees the new
            // regions.
            mmAppliance.mmRegionList.Clear();
            for (int i = 0; i < mmCfg.mmRegionList.Count; i++)
            {
                mmAppliance.mmRegionList.Add(mmCfg.mmRegionList[i]);
            }
            return true;
        }

        /// <summary>
        /// Loads the multimedia library from baseDir to read its version, flags and activation
        /// count. On failure or exception the version stays "mmAPI Version Unknown" and the other
        /// fields keep their defaults.
        /// </summary>
        public static APPLIANCE_LOAD_INFO GetMMAPILoadInfo(string baseDir)
        {
            APPLIANCE_LOAD_INFO mmLoadInfo = new APPLIANCE_LOAD_INFO();
            mmLoadInfo.VersionMMAPI = "mmAPI Version Unknown";
            try
            {
                MM_LOAD mmLoad = new MM_LOAD();
                if (MMHelper.MMLoadEx(ref mmLoad, MMHelper.GetMultiMediaPath(baseDir)))
                {
                    mmLoadInfo.VersionMMAPI = String.Format("{0}.{1}.{2}", mmLoad.Version.Major, mmLoad.Version.Minor, mmLoad.Version.Micro);
                    mmLoadInfo.LoadFlags = (uint)mmLoad.OutFlags;
                    mmLoadInfo.ActivationCount = mmLoad.ActivationCount;
                    // The interface is released once the values are copied out, so the load is
                    // only a probe.
                    MMHelper.MMRelease(mmLoad.HInterface);
                }
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "GetMMAPILoadInfo : " + ex.Message);
            }

            return mmLoadInfo;
        }
    }
    /// <summary>
    /// Enumerates DirectShow video input devices and adds one MM_SOURCE per usable capture format
    /// to a caller's list.
    /// </summary>
    public static class BBInputs
    {
        /// <summary>
        /// Pairs a device with its 1-based occurrence number among devices that share the same
        /// friendly name.
        /// </summary>
        public class DS_DEVICE
        {
            public DirectShowLib.DsDevice Device;
            public int Instance;
        }
        /// <summary>
        /// Appends to the caller's list and never clears it. Sources added before an exception
        /// remain in the list.
        /// </summary>
        public static void GetDShowInputs(System.Collections.Generic.List<ELLEDEX.COMMON.MM_SOURCE> mmSourceList)
        {
            try
            {
                System.Collections.Generic.List<DirectShowLib.DsDevice> dsDevices = new System.Collections.Generic.List<DirectShowLib.DsDevice>(DirectShowLib.DsDevice.GetDevicesOfCat(DirectShowLib.FilterCategory.VideoInputDevice));
                if (0 == dsDevices.Count)
                {
                    return;
                }
                System.Collections.Generic.List <DS_DEVICE> bb_dsDevices = new System.Collections.Generic.List<DS_DEVICE>();
                System.Collections.Generic.List<string> friendlyNameList = new System.Collections.Generic.List<string>();

                foreach (DirectShowLib.DsDevice d in dsDevices)
                {
                    DS_DEVICE bb_d = new DS_DEVICE();
                    bb_d.Device = d;
                    bb_dsDevices.Add(bb_d);
                    friendlyNameList.Add(d.Name);
                }

                // Only names that occur more than once get a counter starting at 0. For names
                // ["Cam","Cam","Mic"], the instances become 1, 2 and 1, and the two "Cam" entries
                // are renamed "Cam 1" and "Cam 2".
                System.Collections.Generic.Dictionary<string, int> runtimeIndexing = friendlyNameList.GroupBy(x => x).Where(x => (x.Count() > 1)).ToDictionary(x => x.Key, x => 0);
                int temp;
                for (int i = 0; i < friendlyNameList.Count; ++i)
                {
                    if (runtimeIndexing.TryGetValue(friendlyNameList[i], out temp))
                    {
                        ++temp;
                        runtimeIndexing[friendlyNameList[i]] = temp;
                        friendlyNameList[i] = String.Format("{0} {1}", friendlyNameList[i], temp);
                        bb_dsDevices[i].Instance = temp;
                    }
                    else
                    {
                        bb_dsDevices[i].Instance = 1;
                    }
                }

                foreach (DS_DEVICE bb_d in bb_dsDevices)
                {
                    DirectShowLib.DsDevice d = bb_d.Device;
                    // The printed index is Instance-1, so it is zero-based, matching the suffix
                    // used in the source labels below.
                    MMDebug.ConsoleWriteLineDbg(0, ConsoleColor.Black, String.Format("Info: found capture input {0} {1}", d.Name, bb_d.Instance - 1));
                    // Devices whose name contains this vendor string become a single source
                    // numbered from the name, with no format enumeration. Such a device without a
                    // "Video n" part is skipped entirely.
                    if (d.Name.IndexOf("Datapath", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // For the name "X Video 3 Y", the match is "Video 3". Removing six
                        // characters leaves "3", which gives the label "AV Input 3" and the
                        // argument "3".
                        string numberInFriendlyName = System.Text.RegularExpressions.Regex.Match(d.Name, "Video \\d+").Value;
                        if (false == String.IsNullOrEmpty(numberInFriendlyName))
                        {
                            numberInFriendlyName = numberInFriendlyName.Remove(0, 6); // remove "Video "
                            MM_SOURCE mmSource = new MM_SOURCE();
                            mmSource.mmSourceLabel = "AV Input " + numberInFriendlyName;
                            mmSource.mmResource = d.Name.Replace("Datapath ", "");
                            mmSource.mmSourceID = mmSource.mmResource;
                            mmSource.mmSecondary = d.Name;
                            // Parsing normalizes the digits, so "03" becomes "3".
                            mmSource.mmArguments = String.Format("{0}", int.Parse(numberInFriendlyName));
                            mmSource.mmType = MM_INPUT_TYPE.MM_CAPTURE;
                            // This is the same group ID string as on the generic path below.
                            mmSource.mmSourceGroupID = 2147483642u.ToString();
                            mmSource.mmPlaybackCache = 500;
                            mmSource.mmPreferUDP = 0;
                            mmSourceList.Add(mmSource);
                        }
                        continue;
                    }
                    Guid filterId = typeof(DirectShowLib.IBaseFilter).GUID;
                    object comObject;

                    // The moniker binds to the device's filter, which GetOutputMediaTypes then
                    // queries for pins.
                    d.Mon.BindToObject(null, null, ref filterId, out comObject); // Bind Moniker to a filter object
                    System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> outputModes = GetOutputMediaTypes((DirectShowLib.IBaseFilter)comObject, d.Name);

                    if (null != outputModes)
                    {
                        foreach (System.Collections.Generic.KeyValuePair<string, string> keyValuePair in outputModes)
                        {
                            MM_SOURCE mmSource = new MM_SOURCE();

                            // For example, a mode "Cam\nv12\1920x1080\30" on the second same-named
                            // device gets the label "Cam\nv12\1920x1080\30\1" and the ID
                            // "dshow:Cam\nv12\1920x1080\30\1".
                            mmSource.mmSourceLabel = String.Format("{0}\\{1}", keyValuePair.Key, (bb_d.Instance - 1));
                            mmSource.mmResource = String.Format("{0}\\{1}", keyValuePair.Value, (bb_d.Instance - 1));
                            mmSource.mmSourceID = mmSource.mmResource;
                            mmSource.mmType = MM_INPUT_TYPE.MM_CAPTURE;
                            mmSource.mmSourceGroupID = 2147483642u.ToString();
                            mmSource.mmPlaybackCache = 500;
                            mmSource.mmPreferUDP = 0;
                            mmSourceList.Add(mmSource);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, String.Format("GetDSHowInputs Exception: {0}", ex.Message));
            }
        }
        /// <summary>
        /// Tries preview pin 0, then preview pin 1, then capture pin 0, then capture pin 1, and
        /// stops at the first pin found. It returns that pin's formats only if the pin supports
        /// IAMStreamConfig. Otherwise it logs and returns null, and it also returns null on
        /// exceptions.
        /// </summary>
        private static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> GetOutputMediaTypes(DirectShowLib.IBaseFilter filter, string devName)
        {
            DirectShowLib.IPin captPin = null;
            DirectShowLib.IPin prevPin = null;

            try
            {
                if (null != filter)
                {
                    prevPin = DirectShowLib.DsFindPin.ByCategory(filter, DirectShowLib.PinCategory.Preview, 0);
                    if (null == prevPin)
                    {
                        prevPin = DirectShowLib.DsFindPin.ByCategory(filter, DirectShowLib.PinCategory.Preview, 1);
                        // Capture pins are tried only when neither preview index yields a pin.
                        if (null == prevPin)
                        {
                            captPin = DirectShowLib.DsFindPin.ByCategory(filter, DirectShowLib.PinCategory.Capture, 0);
                            if (null == captPin)
                            {
                                captPin = DirectShowLib.DsFindPin.ByCategory(filter, DirectShowLib.PinCategory.Capture, 1);
                            }
                        }

                    }
                    if (prevPin is DirectShowLib.IAMStreamConfig)
                    {
                        return GetAllAvailableResolution(prevPin, devName);
                    }
                    else if (captPin is DirectShowLib.IAMStreamConfig)
                    {
                        return GetAllAvailableResolution(captPin, devName);
                    }
                }
                else
                {
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "GetDSHowInputs filter null");
                }
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, string.Format("GetDSHowInputs {0} Capture or Preview Pin for Filter: '{1}' not found", devName, filter));
            }
            catch (Exception ex)
            {
                MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black,
                    String.Format("GetDSHowInputPin {0} Exception: {1}", devName, ex.Message));
            }
            return null;
        }

        /// <summary>
        /// Packs four characters into a little-endian FourCC, with the first character in the low
        /// byte. For example, 'N','V','1','2' gives 0x3231564E.
        /// </summary>
        private static uint MakeFourCC(char ch0, char ch1, char ch2, char ch3)
        {
            return (uint)((byte)ch0 | ((byte)ch1 << 8) | ((byte)ch2 << 16) | ((byte)ch3 << 24));
        }
        /// <summary>
        /// Returns one pair per supported stream capability: a mode string and the same string
        /// prefixed with "dshow:". Unsupported compressions and zero frame times are skipped, and
        /// HRESULT failures throw to the caller.
        /// </summary>
        private static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> GetAllAvailableResolution(DirectShowLib.IPin VideoOutPin, string devName)
        {
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> modesFound = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
            DirectShowLib.IAMStreamConfig videoStreamConfig = VideoOutPin as DirectShowLib.IAMStreamConfig;

            DirectShowLib.AMMediaType media = new DirectShowLib.AMMediaType();
            IntPtr capsPtr = IntPtr.Zero;
            // DirectShow frame times are in 100-nanosecond units, so this is one second.
            long _FPStime = 10000000;

            DirectShowLib.DsError.ThrowExceptionForHR(videoStreamConfig.GetNumberOfCapabilities(out int iCount, out int iSize));
            // The buffer is sized from the reported capability size and reused for every
            // GetStreamCaps call.
            capsPtr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(iSize);

            MMDebug.ConsoleWriteLineDbg(3, ConsoleColor.Black, String.Format("GetDSHowInputPin {0} {1} formats available", devName, iCount));
            for (int iIndex = 0; iIndex < iCount; iIndex++)
            {
                DirectShowLib.DsError.ThrowExceptionForHR(videoStreamConfig.GetStreamCaps(iIndex, out media, capsPtr));
                DirectShowLib.VideoInfoHeader VIHeader = new DirectShowLib.VideoInfoHeader();
                // The format block is read as a VideoInfoHeader for every media type.
                System.Runtime.InteropServices.Marshal.PtrToStructure(media.formatPtr, VIHeader);

                // Integer frames per second, truncated. For example, 333333 gives 30 and 166833
                // gives 59. Formats with a zero AvgTimePerFrame are skipped.
                if (0 == VIHeader.AvgTimePerFrame)
                {
                    continue;
                }
                int FPSI = (int)(_FPStime / VIHeader.AvgTimePerFrame);
                // Both upper- and lower-case FourCCs are accepted for every compressed format.
                if (VIHeader.BmiHeader.Compression == MakeFourCC('N', 'V', '1', '2') ||
                    VIHeader.BmiHeader.Compression == MakeFourCC('n', 'v', '1', '2'))
                {
                    // This builds a mode such as "Cam\nv12\1920x1080\30". Height is made absolute
                    // because a negative bitmap height marks a top-down image.
                    string mode = string.Format("{0}\\{1}\\{2}x{3}\\{4}",
                        new object[] { devName, "nv12", VIHeader.BmiHeader.Width, Math.Abs(VIHeader.BmiHeader.Height), FPSI });
                    modesFound.Add(new System.Collections.Generic.KeyValuePair<string, string>(string.Format("{0}", mode), string.Format("dshow:{0}", mode)));
                    continue;
                }
                if (VIHeader.BmiHeader.Compression == MakeFourCC('Y', 'V', '1', '2') ||
                    VIHeader.BmiHeader.Compression == MakeFourCC('y', 'v', '1', '2'))
                {
                    string mode = string.Format("{0}\\{1}\\{2}x{3}\\{4}",
                        new object[] { devName, "yuv420p", VIHeader.BmiHeader.Width, Math.Abs(VIHeader.BmiHeader.Height), FPSI });
                    modesFound.Add(new System.Collections.Generic.KeyValuePair<string, string>(string.Format("{0}", mode), string.Format("dshow:{0}", mode)));
                    continue;
                }
                // I420 and YV12 both map to "yuv420p".
                if (VIHeader.BmiHeader.Compression == MakeFourCC('I', '4', '2', '0') ||
                    VIHeader.BmiHeader.Compression == MakeFourCC('i', '4', '2', '0'))
                {
                    string mode = string.Format("{0}\\{1}\\{2}x{3}\\{4}",
                        new object[] { devName, "yuv420p", VIHeader.BmiHeader.Width, Math.Abs(VIHeader.BmiHeader.Height), FPSI });
                    modesFound.Add(new System.Collections.Generic.KeyValuePair<string, string>(string.Format("{0}", mode), string.Format("dshow:{0}", mode)));
                    continue;
                }
                // Compression 0 means uncompressed RGB. Only 24-bit frames are accepted, named
                // "bgr24".
                if ((VIHeader.BmiHeader.Compression == 0) &&
                    (VIHeader.BmiHeader.BitCount == 24))
                {
                    string mode = string.Format("{0}\\{1}\\{2}x{3}\\{4}",
                        new object[] { devName, "bgr24", VIHeader.BmiHeader.Width, Math.Abs(VIHeader.BmiHeader.Height), FPSI });
                    modesFound.Add(new System.Collections.Generic.KeyValuePair<string, string>(string.Format("{0}", mode), string.Format("dshow:{0}", mode)));
                    continue;
                }
                if (VIHeader.BmiHeader.Compression == MakeFourCC('Y', 'U', 'Y', '2') ||
                    VIHeader.BmiHeader.Compression == MakeFourCC('y', 'u', 'y', '2'))
                {
                    string mode = string.Format("{0}\\{1}\\{2}x{3}\\{4}",
                        new object[] { devName, "yuyv422", VIHeader.BmiHeader.Width, Math.Abs(VIHeader.BmiHeader.Height), FPSI });
                    modesFound.Add(new System.Collections.Generic.KeyValuePair<string, string>(string.Format("{0}", mode), string.Format("dshow:{0}", mode)));
                    continue;
                }
                // Formats not listed above only produce a log line with the compression value in
                // hex.
                MMDebug.ConsoleWriteLineDbg(3, ConsoleColor.Black,
                    String.Format("GetDSHowInputPin {0} compression not supported {1:X}",
                    devName, VIHeader.BmiHeader.Compression));
            }
            // Freed only after the loop finishes normally.
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(capsPtr);
            return modesFound;
        }
    }
}
