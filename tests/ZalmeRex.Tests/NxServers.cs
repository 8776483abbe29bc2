using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ELLEDEX.COMMON;
using Newtonsoft.Json;
using Xunit;

namespace ZalmeRex.Tests
{
    /// <summary>
    /// Stands in for LantaTec as ZalmeRex sees it: /quanomex/compositionList answers the appliances
    /// added here, /mmvb/applianceBridge records each message.
    /// </summary>
    public sealed class FakeCore : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly List<MM_MESSAGE> _messages = new List<MM_MESSAGE>();
        public readonly MM_COMPOSITION Composition = new MM_COMPOSITION();
        public int Port { get; }

        public FakeCore()
        {
            Port = FreePort();
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch (Exception) { return; }
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                MM_MESSAGE reply = new MM_MESSAGE { mmStatus = 0, mmMessage = "ok" };
                if (ctx.Request.Url.AbsolutePath.EndsWith("/quanomex/compositionList"))
                {
                    // The same lock guards Composition, which AddAppliance changes from the test
                    // thread; serializing the list while an appliance is added would fail.
                    lock (_messages)
                        reply.mmResult = JsonConvert.SerializeObject(Composition);
                }
                else
                {
                    lock (_messages)
                    {
                        _messages.Add(JsonConvert.DeserializeObject<MM_MESSAGE>(body));
                        // PulseAll wakes every waiting Await, and each one checks its own match
                        // again.
                        Monitor.PulseAll(_messages);
                    }
                }
                byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.Close();
            }
        }

        /// <summary>An appliance of the composition with regions 1920x1080 side by side.</summary>
        public MM_APPLIANCE AddAppliance(string label, int regions)
        {
            // A Guid string is 36 characters; the appliance id keeps the first 33 and ends in
            // "000", and each region id keeps the same 33 and ends in 101 + i. Two regions end in
            // 101 and 102, so every id stays 36 characters and shares its appliance's prefix.
            string id = Guid.NewGuid().ToString().Substring(0, 33) + "000";
            MM_APPLIANCE a = new MM_APPLIANCE { mmApplianceID = id, mmApplianceLabel = label };
            for (int i = 0; i < regions; i++)
            {
                MM_REGION r = new MM_REGION { mmRegionID = id.Substring(0, 33) + (101 + i), mmRegionLabel = "Screen " + (i + 1) };
                r.mmArea = new MM_AREA { mmLeft = 1920 * i, mmTop = 0, mmWidth = 1920, mmHeight = 1080 };
                a.mmRegionList.Add(r);
            }
            lock (_messages)
                Composition.mmApplianceList.Add(a);
            return a;
        }

        /// <summary>The first message (from the start, or after the one 'after' returned) matching, or null after the timeout.</summary>
        public MM_MESSAGE Await(Func<MM_MESSAGE, bool> match, int timeoutMs = 20000, MM_MESSAGE after = null)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (_messages)
            {
                while (true)
                {
                    // This is worked out again on each pass because the list grows while Wait
                    // releases the lock. If 'after' is not in the list, IndexOf gives -1 and the
                    // scan starts at 0.
                    int from = after == null ? 0 : _messages.IndexOf(after) + 1;
                    for (int i = from; i < _messages.Count; i++)
                        if (match(_messages[i]))
                            return _messages[i];
                    // The time left is taken from the fixed end, so wake-ups that find no match
                    // never stretch the total timeout.
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return null;
                    // Wait releases the lock so Serve can add messages. It returns on a PulseAll
                    // or when the time left runs out.
                    Monitor.Wait(_messages, left);
                }
            }
        }

        /// <summary>The next region update (or clear) of a region.</summary>
        public MM_REGION AwaitRegion(string regionId, ref MM_MESSAGE after, Func<MM_REGION, bool> match = null)
        {
            // The status is checked first, so Region only parses messages whose result is a
            // region.
            MM_MESSAGE m = Await(x => (x.mmStatus == (int)MM_EVENT_ID.MM_REGION_UPDATE || x.mmStatus == (int)MM_EVENT_ID.MM_REGION_CLEAR) &&
                                      Region(x).mmRegionID == regionId && (match == null || match(Region(x))), 20000, after);
            Assert.NotNull(m);
            // Moving 'after' forward makes the next call skip this message and every earlier one.
            after = m;
            return Region(m);
        }

        public static MM_REGION Region(MM_MESSAGE m)
        {
            return JsonConvert.DeserializeObject<MM_REGION>(m.mmResult.ToString());
        }

        public void Dispose()
        {
            // Closing makes GetContext throw, so Serve returns and its thread ends.
            _listener.Close();
        }
    }

    /// <summary>
    /// The Nx server (VmsStandIn, run as its own process on a free port with two cameras) and the
    /// core, shared by the job tests; each test starts its own ZalmeRex.exe for an appliance of its own.
    /// The clients run with a HOME of this run, whose Mono trust store holds the certificate the
    /// server made at its start.
    /// </summary>
    public sealed class NxServers : IDisposable
    {
        public const string Lobby = "5b0c2d6e-8f21-4a4e-9d0b-1c2a3e4f5a61";
        public const string CarPark = "9e4f7a10-3c55-4f0e-b7a2-6d8e9f0a1b22";
        public readonly FakeCore Core = new FakeCore();
        public int Port { get; }
        readonly Process _vms;
        readonly List<Process> _clients = new List<Process>();
        readonly string _dir = Path.Combine(Path.GetTempPath(), "zalmerex-tests-" + Guid.NewGuid().ToString("N"));

        string Home => Path.Combine(_dir, "home");

        /// <summary>
        /// Five levels above the test output directory, the root that holds stubs/.
        /// </summary>
        static string Root => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));

        public NxServers()
        {
            Directory.CreateDirectory(_dir);
            string list = Path.Combine(_dir, "cameras.json");
            // Only the car park camera has an nxName, "Car park east", which the tests expect as
            // its source label.
            File.WriteAllText(list, "{\"user\":\"admin\",\"password\":\"secret\",\"cameras\":[" +
                "{\"id\":\"" + Lobby + "\",\"name\":\"Lobby\"},{\"id\":\"" + CarPark + "\",\"name\":\"Car park\",\"nxName\":\"Car park east\"}]}");
            // The name of the directory above the output directory, so VmsStandIn is taken from
            // the same build configuration as the tests.
            string config = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
            string dll = Path.Combine(Root, "stubs", "VmsStandIn", "bin", config, "net10.0", "VmsStandIn.dll");
            string cert = Path.Combine(_dir, "vms.pem");
            _vms = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" \"" + list + "\" --udp 0 --cert \"" + cert + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            string line = _vms.StandardOutput.ReadLine();
            Port = int.Parse(System.Text.RegularExpressions.Regex.Match(line, @"127\.0\.0\.1:(\d+)").Groups[1].Value);
            // The rest of the output is drained so the server never stalls on a full pipe.
            new Thread(() => _vms.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
            // This runs only after the server has printed its address. It finishes before any
            // client starts, so clients under Home already trust the certificate.
            Process.Start(InHome(new ProcessStartInfo("cert-sync", "--quiet --user \"" + cert + "\""), Home)).WaitForExit();
        }

        /// <summary>Mono keeps the user's trust store under HOME (~/.config/.mono).</summary>
        static ProcessStartInfo InHome(ProcessStartInfo start, string home)
        {
            Directory.CreateDirectory(home);
            start.UseShellExecute = false;
            start.EnvironmentVariables["HOME"] = home;
            // An inherited XDG_CONFIG_HOME would take the Mono store away from the HOME set here.
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            return start;
        }

        /// <summary>
        /// Starts ZalmeRex.exe as LantaTec does: the credential JSON as its argument, quotes escaped;
        /// untrusted, with a HOME whose trust store lacks the server's certificate.
        /// </summary>
        public Process StartClient(MM_APPLIANCE appliance, bool trusted = true)
        {
            MM_CREDENTIALS cred = new MM_CREDENTIALS
            {
                MM_CRD_IPV4_ADDRESS = "127.0.0.1",
                MM_CRD_PORT_ACCESS = Port,
                MM_CRD_USER_NAME = MMIPHelper.EncodeBase64("admin"),
                MM_CRD_PASSWORD = MMIPHelper.EncodeBase64("secret"),
                MM_CRD_VIDEO_CACHE = 300,
                MM_CRD_GUID = "nx-input",
                MM_ROW_ID = Core.Port,
                MM_CRD_FRIENDLY_NAME = appliance.mmApplianceID,
            };
            // The quotes are escaped so they survive the splitting of the command line, and
            // ZalmeRex.exe receives the JSON intact.
            string json = JsonConvert.SerializeObject(cred).Replace("\"", "\\\"");
            Process p = Process.Start(InHome(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZalmeRex.exe") + "\" " + json)
            {
                RedirectStandardOutput = true,
                WorkingDirectory = _dir,
            }, trusted ? Home : Path.Combine(_dir, "untrusted")));
            new Thread(() => p.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
            lock (_clients)
                _clients.Add(p);
            return p;
        }

        /// <summary>Posts to the Nx server as a desktop client would (the server's own login).</summary>
        public string Post(string path, object body)
        {
            using (WebClient web = new WebClient())
            {
                ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => true;
                web.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:secret"));
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                // A string body, such as an edited JObject, is sent as it is; anything else is
                // serialized first.
                return web.UploadString("https://127.0.0.1:" + Port + path, body as string ?? JsonConvert.SerializeObject(body));
            }
        }

        public string Get(string path)
        {
            using (WebClient web = new WebClient())
            {
                ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => true;
                web.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:secret"));
                return web.DownloadString("https://127.0.0.1:" + Port + path);
            }
        }

        public void Dispose()
        {
            // Clients are killed before the server they talk to, and the core is closed last.
            lock (_clients)
                foreach (Process p in _clients)
                    if (!p.HasExited)
                        p.Kill();
            if (!_vms.HasExited)
                _vms.Kill();
            Core.Dispose();
            try { Directory.Delete(_dir, true); } catch (Exception) { }
        }
    }
}
