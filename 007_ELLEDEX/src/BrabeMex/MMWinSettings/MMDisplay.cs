/*
 * Reports and applies the appliance's multi-output display layout as JSON web responses. Each
 * public display operation takes MMSettings._syncLock, reads the outputs through
 * MMDisplay_Win32.GetAppliance, and answers through MMJsonHelper.WebResponse, where status 0 means
 * success and -1 failure. A layout is a grid code whose integer value is columns times ten plus
 * rows. GetDisplayFormats enumerates the codes, resolutions and rates the outputs accept, while
 * GetCurrentDisplayFormat rebuilds the code from output sizes and positions. The remaining helpers
 * classify a vendor from a device ID and convert between virtual-screen and zero-based
 * coordinates.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using ELLEDEX.COMMON;
using System.Diagnostics;
using System.Drawing;

namespace BrabeMex.MMWinSettings
{
  /// <summary>
  /// Snapshot of an appliance from MMDisplay_Win32.GetAppliance: its model, which gates
  /// model-specific checks such as the 3840x2160 exclusion, and one BBOutput per output head.
  /// </summary>
  public class BBDispAppliance
  {
    public APPLIANCE_MODEL Name;
    public List<BBOutput> BBOutputs;
  }

  /// <summary>
  /// One output head; GetCurrentDisplayFormat places it in the grid from Mode's size and position
  /// and checks Brand for MM_INTEL.
  /// </summary>
  public class BBOutput
  {
    public APP_DISP_BRAND Brand;
    public DISPLAY_DEVICE Display;
    public DevMode Mode;
    public List<DevMode> AvailableModes;
    public int SetConfigFlag;
    public bool Primary;
  }

  public class MMDisplay
  {
    /// <summary>
    /// Returns every accepted combination with status 0, or status -1 and null when none qualifies
    /// or no output is attached.
    /// </summary>
    public static string GetDisplayFormats()
    {
      lock (MMSettings._syncLock)
      {
        string msg;
        List<APP_DISP_FORMAT> configList = new List<APP_DISP_FORMAT>();
        APP_DISP_MATRIX_CODE[] matrixCodeList = (APP_DISP_MATRIX_CODE[])Enum.GetValues(typeof(APP_DISP_MATRIX_CODE));
        APP_DISP_RESOLUTION[] resolutionList = (APP_DISP_RESOLUTION[])Enum.GetValues(typeof(APP_DISP_RESOLUTION));
        APP_DISP_RATE[] rateList = (APP_DISP_RATE[])Enum.GetValues(typeof(APP_DISP_RATE));

        // Get an array of possible configurations and set output display modes
        BBDispAppliance appliance = MMDisplay_Win32.GetAppliance(false);

        if (appliance.BBOutputs.Count > 0)
        {
          // Each loop stops one short of its enum's length, so the last declared value of each
          // enum is not tried.
          for (int x = 0; x < matrixCodeList.Length - 1; x++)
          {

            for (int y = 0; y < resolutionList.Length - 1; y++)
            {
              for (int z = 0; z < rateList.Length - 1; z++)
              {
                // Tens digit is the column count and units digit the row count: a code of value 32
                // gives 3 columns by 2 rows and needs at least 6 outputs.
                int matDim = (int)matrixCodeList[x] / 10;
                int matDim2 = (int)matrixCodeList[x] % 10;
                if (matDim * matDim2 <= appliance.BBOutputs.Count) // 2x2 dimension tested for # attached output heads
                {

                  APP_DISP_FORMAT conf;
                  if (resolutionList[y] == APP_DISP_RESOLUTION._1280x720)
                  {
                    // Skips grids wider or taller than 16000 pixels; with 1280x720, a code of 13
                    // gives 1280 by 2160 and passes.
                    if (matDim * 1280 > 16000 || matDim2 * 720 > 16000)
                      continue;
                    conf = new APP_DISP_FORMAT
                    {
                      MatrixCode = matrixCodeList[x],
                      FrameRate = rateList[z],
                      Width = 1280,
                      Height = 720
                    };
                  }
                  else
                    if (resolutionList[y] == APP_DISP_RESOLUTION._1920x1080)
                  {
                    if (matDim * 1920 > 16000 || matDim2 * 1080 > 16000)
                      continue;
                    conf = new APP_DISP_FORMAT
                    {
                      MatrixCode = matrixCodeList[x],
                      FrameRate = rateList[z],
                      Width = 1920,
                      Height = 1080
                    };
                  }
                  else
                    if (resolutionList[y] == APP_DISP_RESOLUTION._1920x1200)
                    {
                      if (matDim * 1920 > 16000 || matDim2 * 1200 > 16000)
                        continue;
                      conf = new APP_DISP_FORMAT
                      {
                        MatrixCode = matrixCodeList[x],
                        FrameRate = rateList[z],
                        Width = 1920,
                        Height = 1200
                      };
                    }
                    else
                      if (resolutionList[y] == APP_DISP_RESOLUTION._3840x2160 && appliance.Name != APPLIANCE_MODEL.MM_EIGHT_1080 && appliance.Name != APPLIANCE_MODEL.MM_NINE_1080)
                      {
                        // Five columns give 19200 pixels and are skipped; four give 15360 and
                        // pass.
                        if (matDim * 3840 > 16000 || matDim2 * 2160 > 16000)
                          continue;
                        conf = new APP_DISP_FORMAT
                        {
                          MatrixCode = matrixCodeList[x],
                          FrameRate = rateList[z],
                          Width = 3840,
                          Height = 2160
                        };
                      }
                      else continue;

                  // Individual device tests are wasted here, because we are only setting the display modes
                  if (MMDisplay_Win32.AllOutputsCanDoThisMode(appliance, conf) && MMDisplay_Win32.SetDisplayNameOrderArray(appliance, conf))
                  {
                    // The && short-circuit means SetDisplayNameOrderArray runs only for formats
                    // every output supports, and both must succeed.
                    configList.Add(conf);
                  }
                }
              }
            }
          }
          if (configList.Count > 0)
          {
            msg = string.Format("Success: {0} {1} output head(s) {2} configs available", appliance.Name, appliance.BBOutputs.Count, configList.Count);
            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "GetAvailableConfigurations " + msg);
            return MMJsonHelper.WebResponse(0, msg, configList);
          }
        }
        // Reached when no output is attached or no combination was accepted; the counts in the
        // message tell which.
        msg = string.Format("Error: {0} {1} output head(s) {2} configs available", appliance.Name, appliance.BBOutputs.Count, configList.Count);
        MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "GetAvailableConfigurations " + msg);
        return MMJsonHelper.WebResponse(-1, msg, null);
      }
    }
    /// <summary>
    /// Requests a display redetect, runs DisplaySwitch.exe with /extend and waits up to 10 seconds,
    /// then resets the appliance; an empty or null error from ResetAppliance means success,
    /// anything else becomes the -1 message.
    /// </summary>
    public static string ResetDisplays()
    {
      lock (MMSettings._syncLock)
      {
        Program._mMHW.Set(MMHWMonitor.MM_CMD_SET.MM_DISPLAYS_REDETECT, "");
        MMProcess mm = new MMProcess(true, ProcessWindowStyle.Hidden, true);
        mm.Load(@"/extend", "DisplaySwitch.exe", false);
        mm.WaitForExit(10000); // 10 secs

        string error = MMDisplay_Win32.ResetAppliance();
        if (string.IsNullOrEmpty(error))
        {
          return MMJsonHelper.WebResponse(0, "Success:", null);
        }
        return MMJsonHelper.WebResponse(-1, error, null);
      }
    }

    // Current is the system is on
    public static string GetCurrentDisplayFormat()
    {
      // Returns status 0 on every path; an unmatched layout is reported with MatrixCode _OTHER
      // rather than as an error.
      lock (MMSettings._syncLock)
      {
        string msg;

        APPLIANCE_DISPLAY conf = new APPLIANCE_DISPLAY();
        conf.mmDisplayFormat = new APP_DISP_FORMAT();
        BBDispAppliance appliance = MMDisplay_Win32.GetAppliance(false);
        conf.mmName = appliance.Name;
        string info = appliance.Name + " INFO:\n";
        foreach (BBOutput output in appliance.BBOutputs) 
        {
          info += string.Format("Attached {0} {1} {2} x {3} {4}\n", output.Display.DeviceID, output.Display.DeviceName, output.Mode.dmPelsWidth, output.Mode.dmPelsHeight, output.Mode.dmDisplayFrequency);
        }

        // get some dimensions
        if (appliance.BBOutputs.Count > 0)
        {
          int screenLeft = int.MaxValue;
          int screenTop = int.MaxValue;
          int screenRight = int.MinValue;
          int screenBottom = int.MinValue;
          int height = 0;
          int width = 0;
          int cnt = 0;
          bool mixedDims = false;

          // find the bounds and make sure all dims are the same
          foreach (BBOutput output in appliance.BBOutputs)
          {
            // The first nonzero size becomes the reference; a differently sized output sets
            // mixedDims and stops the scan.
            if (height == 0) { height = output.Mode.dmPelsHeight; }
            if (width == 0) { width = output.Mode.dmPelsWidth; }
            cnt++;
            if (output.Mode.dmPositionX > screenRight) { screenRight = output.Mode.dmPositionX; }
            if (output.Mode.dmPositionX < screenLeft) { screenLeft = output.Mode.dmPositionX; }
            if (output.Mode.dmPositionY > screenBottom) { screenBottom = output.Mode.dmPositionY; }
            if (output.Mode.dmPositionY < screenTop) { screenTop = output.Mode.dmPositionY; }
            if (height != output.Mode.dmPelsHeight || width != output.Mode.dmPelsWidth)
            {
              mixedDims = true;
              break;
            }
          }

          if (!mixedDims && cnt > 0 && width > 0 && height > 0)
          {
            // Positions are top-left corners, so one output size is added for the far edge.
            // Example: four 1920x1080 outputs at (0,0), (1920,0), (0,1080), (1920,1080) give 3840
            // by 2160, so 2 columns, 2 rows and val 22.
            screenRight += width;
            screenBottom += height;
            int totalWidth = screenRight - screenLeft;
            int totalHeight = screenBottom - screenTop;
             int numCols = totalWidth / width;
            int numRows = totalHeight / height;
            int val = numCols;
            val *= 10;
            val += numRows;

            // The count must fill the grid exactly; three outputs in an L span 2x2 but give cnt 3.
            if (cnt == numCols * numRows)
            {
              // Find a correspoding display matrix code
              bool found = false;
              // MM_UNKNOWN waives the primary check; otherwise it passes only if an output visited
              // below before a match is MM_INTEL.
              bool primaryFound = (appliance.Name == APPLIANCE_MODEL.MM_UNKNOWN) ? true : false; // Napoleon/Vulcan hardware always has a form factor 
              APP_DISP_MATRIX_CODE[] matrixCodeList = (APP_DISP_MATRIX_CODE[])Enum.GetValues(typeof(APP_DISP_MATRIX_CODE));
              APP_DISP_RESOLUTION[] resolutionList = (APP_DISP_RESOLUTION[])Enum.GetValues(typeof(APP_DISP_RESOLUTION));
              // matrix
              for (int i = 0; i < matrixCodeList.Length - 1; i++)
              {
                if (val == (int)matrixCodeList[i])
                {
                  foreach (BBOutput output in appliance.BBOutputs)
                  {
                    if (output.Brand == APP_DISP_BRAND.MM_INTEL)
                      primaryFound = true; // Napoleon/Vulcan hardware write intel device ID to primary display
                    // Look for 720p/1080/4k mode
                    for (int j = 0; j < resolutionList.Length - 1; j++)
                    {
                      // The resolution value is compared with pixel height only; width is copied
                      // from the output unchecked.
                      if (output.Mode.dmPelsHeight == (int)resolutionList[j])
                      {
                        found = true;
                        // valid format found
                        conf.mmDisplayFormat.MatrixCode = ((APP_DISP_MATRIX_CODE)val);
                        conf.mmDisplayFormat.Width = output.Mode.dmPelsWidth;
                        conf.mmDisplayFormat.Height = output.Mode.dmPelsHeight;
                        conf.mmDisplayFormat.FrameRate = MMDisplay_Win32.DisplayRateRealToConst(output.Mode.dmDisplayFrequency);
                        // make sure 720p/1080/4k for all heads in matrix
                        foreach (BBOutput output2 in appliance.BBOutputs)
                        {
                          // Any output of another height clears found, and the search moves to the
                          // next output.
                          if (output2.Mode.dmPelsHeight != (int)resolutionList[j])
                          {
                            found = false; // mixed modes!
                            break;
                          }
                        }
                        break;
                      }
                    }
                    if (found)
                      break;
                  }
                  if (found)
                    break;
                }
              }
              if (found) // match found below are relevant to us
              {
                if (primaryFound) // Napoleon/Vulcan hardware always has a form factor 
                {
                  conf.mmInfo = info;
                  if ( MMDisplay_Win32.SetDisplayNameOrderArray(appliance, conf.mmDisplayFormat))
                  {
                    // setup was declared at a 'prior' stage, so output heads might be in a temporary mode until someone forgets about us
                    conf.mmLockDisplays = MMRegistry.GetLockDisplays() == 0 ? false : true;
                    // The lock flag comes from the registry value, where 0 maps to false and
                    // anything else to true.
                    msg = string.Format("Success: {0} {1}x{2} lock displays={3}", conf.mmDisplayFormat.MatrixCode, conf.mmDisplayFormat.Width, conf.mmDisplayFormat.Height, conf.mmLockDisplays);
                    MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "GetCurrentConfiguration " + msg);
                    return MMJsonHelper.WebResponse(0, msg, conf);
                  }
                }
              }
            }
          }
        }
        conf.mmInfo = info;
        // Fallback for mixed sizes, incomplete grids, no matching code or height, a failed primary
        // check or a failed order-array call; Width, Height and FrameRate keep any values a
        // partial match assigned.
        conf.mmDisplayFormat.MatrixCode = APP_DISP_MATRIX_CODE._OTHER;
        conf.mmDisplayFormat.DeviceLabel = null;
        msg = string.Format("Success: {0} {1}x{2} lock displays={3}", conf.mmDisplayFormat.MatrixCode, conf.mmDisplayFormat.Width, conf.mmDisplayFormat.Height, conf.mmLockDisplays);
        MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "GetCurrentConfiguration " + msg);
        return MMJsonHelper.WebResponse(0, msg, conf);
      }
    }
    /// <summary>
    /// An empty or null result from SetConfiguration means success, and the response then comes
    /// from ForceCurrentEDID with the requested lock flag.
    /// </summary>
    public static string SetCurrentDisplayFormat(APPLIANCE_DISPLAY config)
    {
      lock (MMSettings._syncLock)
      {
        string msg = MMDisplay_Win32.SetConfiguration(config.mmDisplayFormat);
        MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, "SetCurrentDisplayFormat " + msg);
        if (string.IsNullOrEmpty(msg))
        {
          return MMEDIDEmulation.ForceCurrentEDID(config.mmLockDisplays);
        }
        return MMJsonHelper.WebResponse(-1, msg, null);
      }
    }

    /// <summary>
    /// Matches fixed VEN_ tokens case-insensitively; null, blank or unmatched IDs give MM_UNKNOWN.
    /// </summary>
    public static APP_DISP_BRAND GetDeviceFromId(string deviceID)
    {
      if (string.IsNullOrWhiteSpace(deviceID))
        return APP_DISP_BRAND.MM_UNKNOWN;
      // Only text before the first '&' is searched, so 'PCI\VEN_10DE&SUBSYS_X' becomes
      // 'PCI\VEN_10DE'; an '&' at index 0 leaves the string whole.
      int index = deviceID.IndexOf("&", StringComparison.Ordinal); // find the dev id preceding the sub id
      if (index > 0)
        deviceID = deviceID.Substring(0, index);
      if (deviceID.Contains("VEN_8086", StringComparison.OrdinalIgnoreCase) || deviceID.Contains("VEN_8087", StringComparison.OrdinalIgnoreCase))
        return APP_DISP_BRAND.MM_INTEL;
      if (deviceID.Contains("VEN_1002", StringComparison.OrdinalIgnoreCase) || deviceID.Contains("VEN_1022", StringComparison.OrdinalIgnoreCase))
        return APP_DISP_BRAND.MM_AMD;
      if (deviceID.Contains("VEN_10DE", StringComparison.OrdinalIgnoreCase) || deviceID.Contains("VEN_12d2", StringComparison.OrdinalIgnoreCase))
        return APP_DISP_BRAND.MM_NVIDIA;
      return APP_DISP_BRAND.MM_UNKNOWN;
    }

    public static BBDispAppliance GetDisplayAppliance(bool addUnAttached)
    {
      return MMDisplay_Win32.GetAppliance(addUnAttached);
    }

    /// <summary>
    /// Adds the virtual screen origin, which is negative when a monitor lies left of or above the
    /// primary: origin X -1920 maps user x 100 to -1820.
    /// </summary>
    public static int userToRealX(int x)
    {
      return SystemInformation.VirtualScreen.X + x;
    }
    public static int userToRealY(int y)
    {
      return SystemInformation.VirtualScreen.Y + y;
    }

    /// <summary>
    /// Adds the origin's magnitude, so with origin -1920 real x -1820 maps back to 100; this
    /// inverts userToRealX only while the origin is zero or negative.
    /// </summary>
    public static int realToUserX(int x)
    {
      return Math.Abs (SystemInformation.VirtualScreen.X) + x;
    }
    public static int realToUserY(int y)
    {
      return Math.Abs(SystemInformation.VirtualScreen.Y) + y;
    }
    public static int virtualScreenHeight()
    {
      return SystemInformation.VirtualScreen.Height;
    }
    public static int virtualScreenWidth()
    {
      return SystemInformation.VirtualScreen.Width;
    }

    /// <summary>
    /// Screen.FromPoint returns the nearest screen for an off-screen point, so the Bounds check
    /// returns false there and leaves workingArea untouched.
    /// </summary>
    public static bool GetScaledWorkingArea(int x, int y, ref ELLEDEX.COMMON.MM_AREA workingArea)
    {
      Point point = new Point(x,y);
      Screen screen = Screen.FromPoint(point);
      if (screen.Bounds.Contains(point))
      {
        workingArea.mmTop = screen.WorkingArea.Y;
        workingArea.mmLeft  = screen.WorkingArea.X;
        workingArea.mmWidth = screen.WorkingArea.Width;
        workingArea.mmHeight = screen.WorkingArea.Height;
        return true;
      }
      return false;
    }
  }
} // namespace BrabeMex.MMWinSettings
