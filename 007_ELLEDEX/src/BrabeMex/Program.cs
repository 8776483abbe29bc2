/*
 * Console host that registers this appliance with a local server and keeps a TCP listener alive.
 * Main refuses a second instance, clears leftover helper processes and requires four arguments,
 * then loops: it ensures MMTCPServer is listening, fills mmApplianceReal and posts it through
 * saveVideowall. On a reply it configures debugging, the desktop transfer and the front panel,
 * then polls the listener every _timeOutMS until its port reads 0; any failed step waits
 * _timeOutMS and retries. CloseApp is the shared cleanup used at startup, on console close and on
 * exit.
 */
using Microsoft.Win32;
using ELLEDEX.COMMON;
using ELLEDEX.SDK;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace BrabeMex
{
  internal class Program
  {
    #region close handling

    /// <summary>
    /// Delay between registration retries and between listener checks in Main.
    /// </summary>
    private static int _timeOutMS = 5000; // try to connect every 5 secs

    // appliance desktop GDI transfer 
    private static MMDesktop _BBDesktop = null;

    // <summary> Sends data requests to the multimedia server and returns data to the client </summary> 
    private static MMTCPServer _tcpServer = null;

    // [dir]/multimedia/core
    public static string DIR_CORE = "c:/multimedia/core";

    public static APPLIANCE_VIRTUAL mmApplianceVirtual = new APPLIANCE_VIRTUAL();
    public static APPLIANCE_REAL mmApplianceReal = new APPLIANCE_REAL();
    public static MMConst.MM_PLATFORM PLATFORM = MMConst.MM_PLATFORM.MM_WINDOWS;
    public static List<MM_SCRIPT_INSTANCE> _mmScriptList = new List<MM_SCRIPT_INSTANCE>();

    /// <summary>
    /// Held in a static field so the delegate registered with SetConsoleCtrlHandler stays reachable
    /// and is not collected while registered.
    /// </summary>
    private static MMInterop.ConsoleEventDelegate _closeHandler;

    /// <summary> Close message loop if receieved a close signal </summary> 
    static bool ConsoleEventCallback(int eventType)
    {
      // Only close and shutdown events run cleanup; returning false passes every event on to the
      // next handler in the chain.
      if (eventType == MMInterop.CTRL_CLOSE_EVENT || eventType == MMInterop.CTRL_SHUTDOWN_EVENT)
      {
        Program.CloseApp(0);
      }
      return false;
    }
    #endregion // close handling

    private static TCPHandlerV1 _tcpHandler = null;
    public static MMWinSettings.MMHWMonitor _mMHW = null;

    // Check the listener
    private static int CheckInTCPListener()
    {
      // A new handler and server are built whenever none exists or the current one stopped
      // listening; a returned port of 0 means failure, which Main answers with a delayed retry.
      if (_tcpServer == null || _tcpServer._bListening == false)
      {
        _tcpHandler = new TCPHandlerV1();
        _tcpHandler.UpGrade();
        _tcpServer = new MMTCPServer(_tcpHandler);
      }
      return _tcpServer._port;
    }

    /// <summary>
    /// Stops the server, posts MM_APPLIANCE_CLEAR to the desktop transfer and kills the helper
    /// images; it sets Environment.ExitCode and returns the code, leaving process exit to the
    /// caller.
    /// </summary>
    public static int CloseApp(int exitCode)
    {
      // Tell server to quit
      if (_tcpServer != null)
      {
        _tcpServer.Stop();
      }
      if (_BBDesktop != null)
      {
        MM_MESSAGE mmMessage = new MM_MESSAGE();
        mmMessage.mmResult = 0;
        mmMessage.mmMessage = "MM_APPLIANCE_CLEAR";
        _BBDesktop.PostMessage(JsonConvert.SerializeObject( mmMessage));
      }
      MMProcess.KillImageInstances("app_decode_client.exe", PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS);
      MMProcess.KillImageInstances("app_web_view.exe", PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS);
      MMProcess.KillImageInstances("app_decode_client_sample_1e.exe", PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS);
      MMProcess.KillImageInstances("app_decode_client_sample_1g.exe", PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS);
      MMProcess.KillImageInstances("bbvncclient.exe", PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS);

      Environment.ExitCode = exitCode;
      return exitCode;
    }

    public static bool PostMessage(string json)
    {
      // False when the desktop transfer has not been created yet.
      return _BBDesktop != null && _BBDesktop.PostMessage(json);
    }

    [STAThread]
    static int Main(string[] args)
    {
      // visible name
      Console.Title = "BrabeMex";
      if (MMDebug.ExistingInstance() == true)
      {
        Environment.Exit(0);
      }

      if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
      {
        PLATFORM = MMConst.MM_PLATFORM.MM_LINUX;
      }

      // Runs before any server or desktop exists, so here it only kills helper processes left from
      // an earlier run.
      CloseApp(0);

      _closeHandler += ConsoleEventCallback;
      MMInterop.SetConsoleCtrlHandler(_closeHandler, true);
      // Expected order: server port, appliance GUID, name, serial; a missing or empty value shows
      // the console and exits with 101.
      if (args.Length != 4 || string.IsNullOrEmpty(args[0]) || string.IsNullOrEmpty(args[1]) || string.IsNullOrEmpty(args[2]) || string.IsNullOrEmpty(args[3]))
      {
        MMInterop.ShowConsoleWindow(MMInterop.SW_SHOW);
        MMDebug.ConsoleWriteLine("Invalid command line: [AWP Address] [Appliance GUID] [Appliance Name] [Appliance Serial]");
        return CloseApp(101);
      }

      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      int debug = 0;

      Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
      // DIR_CORE becomes the parent of the executable's folder with forward slashes, so C:\app\bin
      // gives C:/app.
      DIR_CORE = Directory.GetParent(Environment.CurrentDirectory).FullName;
      DIR_CORE = DIR_CORE.Replace("\\", "/");
      try
      {
        bool exitApp = false;
        int mmCorePort = 0;
        AltaTecs.GetLocalInputs( DIR_CORE, mmApplianceReal.mmSourceListLocal);
        AltaTecs.GetScripts( DIR_CORE, _mmScriptList);
        mmApplianceReal.mmLoadInfo = ApplianceSettings.GetMMAPILoadInfo(Environment.CurrentDirectory);
        
        BBInputs.GetDShowInputs(mmApplianceReal.mmSourceListDShow);
        
        _mMHW = new MMWinSettings.MMHWMonitor();

        MMDebug.ConsoleWriteLine("Platform {0} mmAPI {1} flags {2} activated on {3} displays (Dbg build {4})",
          PLATFORM, mmApplianceReal.mmLoadInfo.VersionMMAPI, mmApplianceReal.mmLoadInfo.LoadFlags, mmApplianceReal.mmLoadInfo.ActivationCount, debug);

        while (!exitApp)
        {
          mmCorePort = CheckInTCPListener();
          if (mmCorePort != 0)
          {
            mmApplianceReal.bLocalConnection = true;
            mmApplianceReal.BrabeMexPort = mmCorePort;
            // args[0] is the local server port that saveVideowall posts to.
            mmApplianceReal.RalvaRioPort = args[0];
            mmApplianceReal.BrabeMexLocalIPAddr = "127.0.0.1";
            MMIPHelper.GetActivePublic(AddressFamily.InterNetwork, ref mmApplianceReal.BrabeMexPublicIPAddrID, ref mmApplianceReal.BrabeMexPublicIPAddr);
            if (ApplianceSettings.ReadApplianceReal ( ref mmApplianceReal, args[1], args[2], args[3]))
            {
              APPLIANCE_VIRTUAL mmReply = saveVideowall("http://127.0.0.1:" + mmApplianceReal.RalvaRioPort, mmApplianceReal);
              if (mmReply != null)
              {
                // downstream server configures stuff. 
                mmApplianceVirtual = mmReply;
                
                // get downstream core appliance settings for our debug context
                MMDebug.Init("BrabeMex", 0, 540, mmApplianceVirtual.MM_CFG_DEBUG, mmApplianceVirtual.MM_CFG_LOG_TO_DIR, true);

                // desktop GDI transfer
                if (_BBDesktop == null)
                {
                  // Created once, after the first successful registration, from the appliance's
                  // region list.
                  _BBDesktop = new MMDesktop(mmApplianceReal.mmAppliance.mmRegionList);
                }
                // A zero OLED setting turns the front panel display off; otherwise it shows the
                // appliance label.
                if (mmApplianceVirtual.MM_CFG_ENABLE_OLED == 0)
                {
                  _mMHW.Set(MMWinSettings.MMHWMonitor.MM_CMD_SET.MM_FRONT_PANEL_DISPLAY, "0");
                }
                else
                {
                  _mMHW.Set(MMWinSettings.MMHWMonitor.MM_CMD_SET.MM_FRONT_PANEL_SYS_INFO, mmApplianceReal.mmAppliance.mmApplianceLabel);
                }
                // Start listening now that the basics are configured.
                if (_tcpHandler != null)
                {
                  // Second UpGrade, now that configuration is in place; the first ran when the
                  // handler was created.
                  _tcpHandler.UpGrade();
                }
                // Stays here while the listener reports a nonzero port; 0 drops back to the outer
                // loop, which re-registers after another delay.
                while (CheckInTCPListener() != 0)
                {
                  Thread.Sleep(_timeOutMS);
                }
              }
              else
              {
                Console.BackgroundColor = ConsoleColor.DarkMagenta;
                MMDebug.ConsoleWriteLine("Error, saveVideowall reconnect delay " + _timeOutMS + " ms");
                Console.ResetColor();
              }
            }
            else
            {
              Console.BackgroundColor = ConsoleColor.DarkMagenta;
              MMDebug.ConsoleWriteLine("Error, reading appliance reconnect delay " + _timeOutMS + " ms");
              Console.ResetColor();
            }
          }
          else
          {
            Console.BackgroundColor = ConsoleColor.DarkMagenta;
            MMDebug.ConsoleWriteLine("Error, tcp server, reconnect delay " + _timeOutMS + " ms");
            Console.ResetColor();
          }
          Thread.Sleep(_timeOutMS);
        }
      }
      catch (Exception ex)
      {
        Console.BackgroundColor = ConsoleColor.DarkMagenta;
        MMDebug.ConsoleWriteLine("Startup Exception Caught: {0}", ex);
        Console.ResetColor();
        // An exception anywhere in startup or the loop is not retried: after one delay the app
        // cleans up and exits with 101.
        Thread.Sleep(_timeOutMS);
        return CloseApp(101);
      }
      return CloseApp(0);
    }

    /// <summary> saveVideoWall
    /// returns APPLIANCE_VIRTUAL mmAppliance downstream core settings for this client
    /// </summary> 
    private static APPLIANCE_VIRTUAL saveVideowall( string coreURL, APPLIANCE_REAL mmApplianceReal, string user = null, string pass = null)
    {
      // Posts the serialized appliance inside mmResult, with the appliance ID as mmMessage, to
      // /Json/saveVideoWall; a null response, nonzero mmStatus, null result or any exception
      // returns null, which Main treats as a retry.
      try
      {
        string realAPP = JsonConvert.SerializeObject(new MM_MESSAGE { mmStatus = (int)MMConst.MM_EVENT_JSON_ID.MM_USER_ADD_VIDEOWALL, mmMessage = mmApplianceReal.mmAppliance.mmApplianceID, mmResult = JsonConvert.SerializeObject(mmApplianceReal) });
        string response = MMWebReq.Post( realAPP, "application/json; charset=utf-8", coreURL + "/Json/saveVideoWall", user, pass);
        if (response != null)
        {
          MM_MESSAGE mmRequest = JsonConvert.DeserializeObject<MM_MESSAGE>(response);
          // Our appliance
          if (mmRequest.mmStatus == 0)
          {
            // mmResult is turned back into text and parsed again, matching the nested JSON the
            // request was built with.
            APPLIANCE_VIRTUAL mmV = JsonConvert.DeserializeObject<APPLIANCE_VIRTUAL>(mmRequest.mmResult.ToString());
            if (mmV != null)
            {
              MMDebug.ConsoleWriteLineDbg( 0, ConsoleColor.Black, "saveVideowall: " + coreURL + " returned success");
              return mmV;
            }
            MMDebug.ConsoleWriteLineDbg(0, ConsoleColor.Black, "Error: saveVideowall: DeserializeObject ");
          }
          else
          {
            MMDebug.ConsoleWriteLineDbg(0, ConsoleColor.Black, "Error: saveVideowall: " + coreURL + " " + mmRequest.mmMessage);
          }
        }
        else
        {
          MMDebug.ConsoleWriteLineDbg(0, ConsoleColor.Black, "Error: saveVideowall: " + coreURL + " null returned");
        }
      }
      catch (Exception e)
      {
        MMDebug.ConsoleWriteLineDbg(0, ConsoleColor.Black, "Error: saveVideowall: " + coreURL + " " + e.Message);
      }
      MMDebug.ConsoleWriteLineDbg(0, ConsoleColor.Black, "RESET: saveVideowall: " + coreURL);
      return null;
    }
  }
}
