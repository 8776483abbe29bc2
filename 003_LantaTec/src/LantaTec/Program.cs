/*
 * Starts a single-instance web host for the LantaTec service and handles its shutdown and restart
 * exit codes. Main builds the core paths from the working directory and reads the port, login flag
 * and culture id from the SQLite config table. It then builds the host, during which
 * CreateHostBuilder loads an optional certificate and finds a free port, and writes the chosen
 * port back to the config. Host.Run blocks until Stop or Restart stops the host, and Main then
 * exits with the code they left in _exitCode. ProcessExit sends a broadcast and stops a host that
 * is still set, with _mutexLock shared with Stop.
 */
using ELLEDEX.COMMON;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using System;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Data.Sqlite;
using System.Collections.Generic;
using ELLEDEX.COMMON.Onvif;
using MM.GENERIC;
using System.IO;
using MM.USBCAM;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.Diagnostics;
using System.Threading.Tasks;
using LantaTec.Properties;
using BBGLOBAL;


namespace LantaTec
{
    public class Program
    {
        /// <summary>
        /// Guards _host between Stop and the ProcessExit handler; Monitor locks are re-entrant, so
        /// Stop can take it again from inside the handler on the same thread.
        /// </summary>
        public static readonly object _mutexLock = new Object();

        /// <summary>
        /// Request body limit given to Kestrel: 0xC0000000 bytes, which is 3 GiB.
        /// </summary>
        public const uint UPLOAD_SIZE = 0xC0000000;
        /// <summary>
        /// Kept when the config table has no row or cannot be read; CreateHostBuilder may raise it
        /// past ports already in use.
        /// </summary>
        public static int _awpPort = 9001;    // AWP = AV Control Protocol
        public static int _loginEnable = 0;
        /// <summary>
        /// Main exits with this error code unless Stop stores another value before Run returns.
        /// </summary>
        static int _exitCode = (int)MM_CORE_EXIT.ON_ERROR;  // exception - restart here

        public static int _localServerReconnected = 0;
        public static MMConst.MM_OEM_ID _oem = MMConst.MM_OEM_ID.MM_BLUEBOX;

        public static IPAddress _broadcastAddr = IPAddress.Broadcast;
        public static int _broadcastPort = 8888;

        public static string DIR_CORE = "c:/multimedia/core";
        public static string DIR_LAYOUTS = "c:/multimedia/core/layouts";
        public static string SQL_FILE = "c:/multimedia/core/svr/bb.db";
        public static string BUILD_NUMBER = "";
        public static string MMAPI_NUMBER = "";
        public static string HTTP_S = "http://";
        public static int ONVIF_BUILD_SECS = 7;
        public static MMConst.MM_PLATFORM PLATFORM = MMConst.MM_PLATFORM.MM_WINDOWS;

        /// <summary>
        /// Loaded while the host is built; when non-null, an HTTPS listener is added one port above
        /// _awpPort.
        /// </summary>
        public static X509Certificate2 _sslCertificate = null;
        public static int _debug_mode_last_update = 1;
        public static bool _bbvnc_allow = true;

        // bbrfb exec reference. Set on use.
        public static MMBBExec _bbvnc_exec = null;

        /// <summary>
        /// Cleared by Stop under _mutexLock, so null means no host is running or it has already
        /// been stopped.
        /// </summary>
        static IHost _host = null;

        public static void Main(string[] args)
        {
            Console.Title = "LantaTec";

            // A second copy exits at once with code 0, before any port or database work.
            if (MMDebug.ExistingInstance())
            {
                Environment.Exit(0);
            }

            // Paths come from the parent of the working directory, with backslashes replaced after
            // each step because Path.Combine inserts the platform separator; a working directory
            // of c:\multimedia\core\bin gives c:/multimedia/core and c:/multimedia/core/svr/bb.db.
            DIR_CORE = Directory.GetParent(Environment.CurrentDirectory).FullName;
            DIR_CORE = DIR_CORE.Replace("\\", "/");
            DIR_LAYOUTS = Path.Combine(DIR_CORE, "layouts");
            DIR_LAYOUTS = DIR_LAYOUTS.Replace("\\", "/");
            SQL_FILE = Path.Combine(DIR_CORE, "svr/bb.db");
            SQL_FILE = SQL_FILE.Replace("\\", "/");

            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
                PLATFORM = MMConst.MM_PLATFORM.MM_LINUX;

            AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);

            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            // The parts are joined as text, not added, so build 12 and private part 5 give "125".
            BUILD_NUMBER = versionInfo.ProductBuildPart.ToString() + versionInfo.ProductPrivatePart.ToString();

            // Running BBVNCServer.exe instances are ended before the host starts; the flag passed
            // is true only on Windows.
            MMProcess.KillImageInstances("BBVNCServer.exe", (PLATFORM == MMConst.MM_PLATFORM.MM_WINDOWS));

            // read configuration from DB
            SqliteConnectionStringBuilder connectionStringBuilder = new SqliteConnectionStringBuilder();
            connectionStringBuilder.DataSource = SQL_FILE;

            using (SqliteConnection connection = new SqliteConnection(connectionStringBuilder.ConnectionString))
            {
                try
                {
                    connection.Open();
                    SqliteCommand command = connection.CreateCommand();
                    // Only the first row is used; with no row, or after a SqliteException, port
                    // 9001, login off and the current culture stay in effect.
                    command.CommandText = "SELECT MM_CFG_CORE_SERVER_PORT, MM_CFG_ENABLE_LOGIN, MM_CFG_INT_3 FROM config";
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            _awpPort = reader.GetInt32(0);
                            _loginEnable = reader.GetInt32(1);
                            SetDefaultCulture(reader.GetInt32(2));
                        }
                    }
                }
                catch (SqliteException e)
                {
                    MMDebug.ConsoleWriteLine(e.Message);
                }
            }

            try
            {
                
                MMDebug.ConsoleWriteLine(string.Format(strings.MM_CORE_START, PLATFORM, DIR_CORE, SQL_FILE));
                
                // Building runs the CreateHostBuilder callback, so _awpPort already holds the
                // probed port when the next line saves it.
                _host = CreateHostBuilder(args).Build();
                MMDatabaseAccess.WriteToTable("UPDATE config SET MM_CFG_CORE_SERVER_PORT='" + _awpPort.ToString() + "'");
                
                _host.Run();
            }
            catch (Exception e)
            {
                // Exceptions with this HResult are not logged and leave _exitCode as it was; any
                // other exception sets the error exit code.
                if (e.HResult != -2146233029)
                {
                    MMDebug.ConsoleWriteLine(e.Message);
                    _exitCode = (int)MM_CORE_EXIT.ON_ERROR;
                }
            }

            Environment.Exit(_exitCode);
        }

        /// <summary>
        /// Schedules Stop with the ON_UPDATE code on the thread pool after ms milliseconds, or at
        /// once when ms is zero or less, and returns the JSON success response without waiting for
        /// it.
        /// </summary>
        public static string Restart(int ms)
        {
            Console.WriteLine("restarting..");

            Task t = Task.Run(async () =>
            {
                if (ms > 0)
                    await Task.Delay(ms);

                // Once Delay() has completed, call Stop...
                
                Stop((int)MM_CORE_EXIT.ON_UPDATE);
            });

            return MMJsonHelper.WebResponse((int)MM_API_CODE.MM_SUCCESS, strings.MM_SUCCESS + ": " + strings.MM_SERVER_RESTART, -1);
        }

        /// <summary>
        /// The exit code is stored first so Main, which resumes when Run returns, exits with it.
        /// </summary>
        public static void Stop(int exitCode)
        {
            Console.WriteLine("stopping..");

            _exitCode = exitCode;

            MMUpdate.Close();

            // Waiting on StopAsync inside the lock and then clearing _host means a later caller
            // finds null and does nothing.
            lock (_mutexLock)
            {
                if (_host != null)
                    _host.StopAsync().Wait();   // RunAsync() above will return giving Main() the chance to restart this instance
                _host = null;
            }
        }

        /// <summary>
        /// If the local appliance has a public address, broadcasts from it address:port and the
        /// appliance id to _broadcastAddr:_broadcastPort, then stops a host that is still set with
        /// the error code.
        /// </summary>
        private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            MMComposer.NorraVan myAppliance = (MMComposer.NorraVan)MMComposer.ComposerWorkerGet(MMComposer.MM_IDENTIFIER.MM_APPLIANCE_LOCAL, null, MMComposer.MM_IDENTIFIER.MM_APPLIANCE);
            if ((myAppliance != null) && !String.IsNullOrEmpty(myAppliance.mmApplianceReal.BrabeMexPublicIPAddr))
            {
                MMBroadcast.SvrBroadcast(new IPEndPoint(IPAddress.Parse(myAppliance.mmApplianceReal.BrabeMexPublicIPAddr), 0),
                    new IPEndPoint(_broadcastAddr, _broadcastPort), MMBroadcast.MM_BROADCAST_ID.MM_REM_VIDEOWALL, myAppliance.mmApplianceReal.BrabeMexPublicIPAddr
                    + ":" + _awpPort.ToString(), myAppliance.mmApplianceReal.mmAppliance.mmApplianceID);
            }
            lock (_mutexLock)
            {
                if (_host != null)
                    Stop((int)MM_CORE_EXIT.ON_ERROR);
            }
            Console.WriteLine("exiting..");
        }

        /// <summary>
        /// When MM_CFG_TXT_3 is longer than four characters and splits on commas into exactly three
        /// parts, they go to X509Certs.LoadCertificate; any other value returns null and only plain
        /// HTTP is served.
        /// </summary>
        private static X509Certificate2 UseSSLCertificate()
        {
            string sres = MMDatabaseAccess.ReadStringFromTable("SELECT MM_CFG_TXT_3 FROM config");
            if (!String.IsNullOrEmpty(sres) &&  (sres.Length > 4))
            {
                List<string> l = sres.Split(',').ToList();
                if (l.Count == 3)
                {
                    return X509Certs.LoadCertificate(l[0], l[1], l[2]);
                }
            }
            return null;
        }

        /// <summary>
        /// The callback loads the certificate, finds a free port, then sets listeners, URLs, the
        /// LoginEnable setting, Startup and the body limit; if no port is found none of these are
        /// set.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            return Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    bool portisfree = false;
                    IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                    IPEndPoint[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpListeners();

                    _sslCertificate = UseSSLCertificate();

                    // Counts up from the configured port until nothing listens on it and, with a
                    // certificate, on the next port too. Example: with a certificate, port 9001
                    // and a listener on 9002, both 9001 and 9002 are rejected and 9003 is chosen,
                    // giving HTTP on 9003 and HTTPS on 9004. Reaching 65535 ends the loop with
                    // portisfree false.
                    while (_awpPort < 65535)
                    {
                        portisfree = true;
                        foreach (IPEndPoint endpoint in tcpConnInfoArray)
                        {
                            if (endpoint.Port == _awpPort ||
                                ((_sslCertificate != null) && (endpoint.Port == _awpPort + 1)))
                            {
                                portisfree = false;
                                Console.WriteLine(String.Format("Warning: user defined host port {0} unavailable", _awpPort));
                                break;
                            }
                        }

                        if (portisfree)
                            break;

                        _awpPort++;
                    }

                    if (portisfree)
                    {
                        // by default we host insecure for faster video. Certificate is control plane only
                        if (_sslCertificate != null)
                        {
                            webBuilder.ConfigureKestrel(options =>
                            {
                                options.Listen(IPAddress.Any, _awpPort);  // serve http
                                options.Listen(IPAddress.Any, _awpPort + 1, listenOptions =>
                                {
                                    listenOptions.Protocols = HttpProtocols.Http1AndHttp2;

                                    listenOptions.UseHttps(_sslCertificate);  // serve https
                                });
                            });
                        }

                        if (_sslCertificate != null)
                        {
                            webBuilder.UseUrls("https://0.0.0.0:" + (_awpPort + 1).ToString() + ";", "http://0.0.0.0:" + _awpPort.ToString() + ";");
                            HTTP_S = "https://";
                        }
                        else
                        {
                            webBuilder.UseUrls("http://0.0.0.0:" + _awpPort.ToString() + ";");
                        }

                        // Startup receives the login flag from the config as a host setting
                        // string.
                        webBuilder.UseSetting("LoginEnable", _loginEnable.ToString());

                        webBuilder.UseStartup<Startup>();

                        // Raises the request body limit to UPLOAD_SIZE.
                        webBuilder.UseKestrel(options =>
                        {
                            options.Limits.MaxRequestBodySize = UPLOAD_SIZE;
                        });
                    }
                    else
                    {
                        // The host is then built without ports, URLs or Startup from this
                        // callback.
                        MMDebug.ConsoleWriteLine("FATAL ERROR: Unable to obtain a free port");
                    }
                });
        }

        /// <summary>
        /// Makes the given LCID the default culture and UI culture for threads; 0 or the LCID
        /// already in use returns at once, and any failure, such as an unknown LCID, is only
        /// logged.
        /// </summary>
        public static void SetDefaultCulture(int lcid)
        {
            if (lcid == 0)
            {
                return;
            }

            try
            {
                // if we are already set to the requested LCID, return
                if (System.Globalization.CultureInfo.CurrentUICulture.LCID == lcid)
                {
                    return;
                }

                // useUserOverride false gives the culture its built-in settings, without the
                // user's operating system overrides.
                var info = new System.Globalization.CultureInfo(lcid, false);
                Type type = typeof(System.Globalization.CultureInfo);
                // When ReflectionContext can be found, the public static
                // DefaultThreadCurrentCulture and DefaultThreadCurrentUICulture properties are
                // set; otherwise the private static fields are written directly.
                if (Type.GetType("System.Reflection.ReflectionContext", false) != null)
                {
                    type.GetProperty("DefaultThreadCurrentCulture").SetValue(System.Threading.Thread.CurrentThread.CurrentCulture, info, null);
                    type.GetProperty("DefaultThreadCurrentUICulture").SetValue(System.Threading.Thread.CurrentThread.CurrentCulture, info, null);
                }
                else
                {
                    type.InvokeMember("s_userDefaultCulture", BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static, null, info, new object[] { info });
                    type.InvokeMember("s_userDefaultUICulture", BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static, null, info, new object[] { info });

                    // Clear the cache for .NET Framework
                    type.InvokeMember("m_userDefaultCulture", BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static, null, info, new object[] { info });
                    type.InvokeMember("m_userDefaultUICulture", BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static, null, info, new object[] { info });
                }
            }
            catch ( Exception e )
            {
                MMDebug.ConsoleWriteLine("Error: Setting requested global culture: " + lcid.ToString() + "\n" + e.Message);
            }

        }
    }

}
