using System;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using RemoteViewing.Hosting;
using RemoteViewing.Vnc;
using RemoteViewing.LibVnc;

using ELLEDEX.COMMON;
using System.Windows.Forms;
using Microsoft.Win32;

namespace RemoteViewing.ServerExample
{
    class Program
    {
        // Virtual screen parameters
        public static int x  = 0;                     // for multi monitor positioning of the extended desktop (if any)
        public static int y  = 0;                     // for multi monitor positioning of the extended desktop (if any)

        // Global settings
        public static MMConst.MM_PLATFORM PLATFORM = MMConst.MM_PLATFORM.MM_WINDOWS;        // change for Linux

        // Command line parameters
        private static int portVNC  = 5990;           // port to use for VNC
        private static int portSOCKET  = 5880;        // port to use for VNC over SOCKETS
        public static int w  = 1920;                  // Width  (desktop)
        public static int h  = 1080;                  // Height (desktop)
        public static int scaleFactor  = 100;          // Percent scaling factor of the image sent to client
        private static int debug  = 1;                // enable debug mode

        // Introduce a websockify process for simple Bare Bones case (no proxy)
        private static MMProcess _websockify_exec = null;
        private static EventHandler _displayChanged = null;     // intercept changes in Display settings

        // For clean termination
        private static int _exitCode = 0;
        static IHost _host = null;

        /// <summary>
        /// int param conversion
        /// </summary>
        /// <param name="_in"></param>
        /// <param name="_out"></param>
        /// <returns></returns>
        public static bool ParseInt(string _in, ref int _out)
        {
            // On parse failure _out keeps its prior value, so each bad argument falls back to its
            // default while the others still apply.
            try { int l_out = 0; if (Int32.TryParse(_in, out l_out)) { _out = l_out; return true; } } catch { }
            return false;
        }

        /// <summary>
        /// Console App Entry Point
        /// </summary>
        /// <param name="args"></param>
        public static int Main(string[] args)
        {
            try
            {
                // Ensure single instance
                if (MMDebug.ExistingInstance()) Environment.Exit(_exitCode);

                // Parse Command Line Parameters
                if (args.Length != 8)  MMDebug.ConsoleWriteLine("Invalid command line, using defaults: [portVNC] [portSOCKET] [x] [y] [w] [h] [scaleFactor] [debug]");
                else
                {
                   // Arguments are taken only when exactly eight are given; any other count keeps
                   // every default.
                   ParseInt(args[0], ref portVNC);
                   ParseInt(args[1], ref portSOCKET);
                   ParseInt(args[2], ref x);
                   ParseInt(args[3], ref y);
                   ParseInt(args[4], ref w);
                   ParseInt(args[5], ref h);
                   ParseInt(args[6], ref scaleFactor);
                   ParseInt(args[7], ref debug);
                }

                // Determine platform and make additional adjustments if required
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) PLATFORM = MMConst.MM_PLATFORM.MM_LINUX;
                else
                {
                    // Add resolution change detection
                    x = SystemInformation.VirtualScreen.X + x; y = SystemInformation.VirtualScreen.Y + y;    // accommodate Monitor offset
                    _displayChanged = new EventHandler(DisplayChangedCallback) ;                             // install call back on resolution change
                    // The handler is kept in a static field, so it stays reachable for as long as
                    // the subscription lasts.
                    SystemEvents.DisplaySettingsChanged += _displayChanged;
                }

                // Setting the current directory so that the hosting
                // framework picks up the appsettings.json files
                // (for some reason this doesn't work correctly
                // if you call Directory.GetCurrentDirectory()).
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

                // Init Debug
                MMDebug.Init("BBVNCServer", 960, 0, debug, 0, true);
                MMDebug.ConsoleWriteLineDbg(0, ConsoleColor.Black, $"Using: {portVNC} {portSOCKET} {x} {y} {w} {h} {scaleFactor} {debug}");

                // Start websockify process
                MMProcess.KillImageInstances("websockify.exe", PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS);
                // websockify listens on portSOCKET, serves the web client folder, and relays to
                // the local VNC port. The relative path depends on the working directory set
                // above.
                String cmdLine = $"--web ../svr/wwwroot/vnc {portSOCKET} localhost:{portVNC}";
                // The websockify window is visible only in debug mode 1, and hidden otherwise.
                _websockify_exec = new MMProcess(true, debug == 1 ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden, PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS);
                _websockify_exec.Load(cmdLine, PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS ? "websockify.exe" : "websockify", true);

                // Blocking call to the host builder
                args       = new string[0];
                _host      = CreateHostBuilder(args).Build();
                // Blocks until the host stops, either on shutdown or when the display-change
                // callback calls StopAsync; control then falls through to return _exitCode.
                _host.Run();
            }
            catch (Exception _e)
            {
                // Generic Startup Exception
                Console.BackgroundColor = ConsoleColor.DarkMagenta;
                MMDebug.ConsoleWriteLine("Startup Exception Caught: {0}", _e);
                Console.ResetColor();
                _exitCode = 101;
            }
            // 0 on a normal stop, 101 after a startup exception, 102 after a display change.
            return _exitCode;
        }


        /// <summary>
        /// Builds the host running the VNC server on the configured desktop region
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureServices((hostContext, services) =>
                {
                    // One source object backs the framebuffer, remote controller and keyboard
                    // registrations, so all three share one capture rectangle. x and y are already
                    // shifted by the virtual screen origin at this point.
                    var source = new BBFramebufferSource(new Rectangle(x, y, w, h));
                    services.AddSingleton<IVncFramebufferSource>(source);
                    services.AddSingleton<IVncRemoteController>(source);
                    services.AddSingleton<IVncRemoteKeyboard>(source);
                    if (debug == 1) services.AddLogging();
                    services.AddVncServer<LibVncServer>(options => { options.Port = portVNC; options.Address = "127.0.0.1"; options.Reverse = false; });
                });

        private static void DisplayChangedCallback(object sender, EventArgs e)
        {
            // Allow time for stabilizing settings before exit
            System.Threading.Tasks.Task.Factory.StartNew(() => { DisplayChangedCallbackEx(); });
        }
        private static void DisplayChangedCallbackEx()
        {
            // The delay lets a display change settle before the host is stopped, so a restart
            // picks up the final screen layout. This runs on a pool thread, not the system event
            // thread.
            System.Threading.Thread.Sleep(10000);
            MMDebug.ConsoleWriteLineDbg(1, ConsoleColor.Black, $"Warning: DisplayChangedCallback");
            // Exit code 102 tells the launcher that display settings changed and the server should
            // be restarted. It is set before StopAsync so Main returns it once Run unblocks.
            _exitCode = 102;
            // Send signal to end Host
            if (_host != null) _ = _host.StopAsync();                // issue end Host signal ending with host.Run
        }
    }
}
