using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ELLEDEX.COMMON;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LantaTec.Tests
{
    /// <summary>
    /// The installed LantaTec started from a temp copy of &lt;core&gt;/svr, on a free 127.0.0.1 port, with
    /// BrabeMex off and the LAN broadcast kept on a free local UDP port. In a host of its own (a
    /// TwoHosts namespace) it runs as an appliance does: with its app/ copy, it starts BrabeMex.
    /// </summary>
    public sealed class LantaTecHost : IDisposable
    {
        public readonly string Core;
        public readonly int Port;
        /// <summary>The LAN broadcast port (config MM_CFG_TXT_2), where the server listens.</summary>
        public readonly int UdpPort;
        public readonly HttpClient Http;
        public string Guid { get; private set; }
        readonly Process _process;
        readonly StringBuilder _log = new StringBuilder();

        public static string InstalledCore
        {
            get
            {
                string core = Environment.GetEnvironmentVariable("CORE");
                if (!string.IsNullOrEmpty(core))
                    return core;
                string dir = AppContext.BaseDirectory;
                while (dir != null && !File.Exists(Path.Combine(dir, "Games.sln")))
                    dir = Path.GetDirectoryName(dir);
                return Path.Combine(dir, "out", "core");
            }
        }

        /// <param name="host">a process of the TwoHosts host the server runs in (0: this machine)</param>
        /// <param name="launcher">Start svr/LantaTec (the launcher, with its PATH) without the right to set the clock.</param>
        public LantaTecHost(int login = 0, string guid = null, Action<SqliteConnection> setup = null, int host = 0, bool launcher = false)
        {
            Core = Path.Combine(Directory.CreateTempSubdirectory("lantatec").FullName, "core");
            foreach (string d in new[] { "svr", "local", "app", "enc", "vnc", "docs" })
                Directory.CreateDirectory(Path.Combine(Core, d));
            foreach (string d in host != 0 ? new[] { "svr", "app" } : new[] { "svr" })
                foreach (string f in Directory.GetFiles(Path.Combine(InstalledCore, d), "*", SearchOption.AllDirectories))
                {
                    string to = Path.Combine(Core, d, Path.GetRelativePath(Path.Combine(InstalledCore, d), f));
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy(f, to);
                }
            File.Delete(Path.Combine(Core, "app", "devconfig.ini"));   // a first start: one region per screen
            foreach (string f in Directory.GetFiles(Path.Combine(InstalledCore, "docs")))
                File.Copy(f, Path.Combine(Core, "docs", Path.GetFileName(f)));

            Port = FreeTcpPort();
            UdpPort = FreeUdpPort();
            Guid = guid ?? System.Guid.NewGuid().ToString().ToUpper();
            Sql("UPDATE config SET MM_CFG_CORE_SERVER_PORT=$p, MM_CFG_STARTUP_FLAG=$f, MM_CFG_ENABLE_LOGIN=$l, MM_CFG_TXT_2=$t, MM_CFG_APPLIANCE_GUID=$g",
                ("$p", Port), ("$f", host != 0 ? 64 : 0), ("$l", login), ("$t", "127.0.0.1:" + UdpPort), ("$g", Guid));
            if (setup != null)
                using (var c = Open()) setup(c);

            var psi = new ProcessStartInfo(launcher ? "setpriv" : "dotnet", launcher ? "--bounding-set -sys_time ./LantaTec" : "LantaTec.dll")
            {
                WorkingDirectory = Path.Combine(Core, "svr"),
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            if (host != 0)
            {
                psi.FileName = "nsenter";
                psi.Arguments = $"-t {host} -n -m --wd={psi.WorkingDirectory} dotnet LantaTec.dll";
            }
            _process = Process.Start(psi);
            _process.OutputDataReceived += (s, e) => { lock (_log) _log.AppendLine(e.Data); };
            _process.ErrorDataReceived += (s, e) => { lock (_log) _log.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            var handler = new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false };
            if (host != 0)
                handler.ConnectCallback = async (c, ct) =>
                {
                    Socket socket = TwoHosts.Socket(host);
                    await socket.ConnectAsync(c.DnsEndPoint, ct);
                    return new NetworkStream(socket, true);
                };
            Http = new HttpClient(handler)
            {
                BaseAddress = new Uri("http://127.0.0.1:" + Port),
                Timeout = TimeSpan.FromSeconds(60),
            };
            // Ready once the composer answers (it is set up after the host has started).
            DateTime until = DateTime.Now.AddSeconds(60);
            while (true)
            {
                try
                {
                    string r = Http.GetStringAsync("/quanomex/version").Result;
                    if (!r.Contains("not initialised"))
                        break;
                }
                catch (Exception) { }
                if (DateTime.Now > until || _process.HasExited)
                {
                    string log = Log;
                    Dispose();
                    throw new InvalidOperationException("LantaTec did not start:\n" + log);
                }
                Thread.Sleep(200);
            }
        }

        public string Log { get { lock (_log) return _log.ToString(); } }

        public bool WaitForExit(int ms, out int code)
        {
            bool exited = _process.WaitForExit(ms);
            code = exited ? _process.ExitCode : -1;
            return exited;
        }

        public SqliteConnection Open()
        {
            var c = new SqliteConnection("Data Source=" + Path.Combine(Core, "svr", "bb.db") + ";Pooling=False");
            c.Open();
            return c;
        }

        public int Sql(string sql, params (string, object)[] args)
        {
            using (var c = Open())
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = sql;
                foreach (var (n, v) in args)
                    cmd.Parameters.AddWithValue(n, v);
                return cmd.ExecuteNonQuery();
            }
        }

        public object Scalar(string sql, params (string, object)[] args)
        {
            using (var c = Open())
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = sql;
                foreach (var (n, v) in args)
                    cmd.Parameters.AddWithValue(n, v);
                return cmd.ExecuteScalar();
            }
        }

        public HttpResponseMessage Get(string url) => Http.GetAsync(url).Result;

        public string GetString(string url) => Get(url).Content.ReadAsStringAsync().Result;

        public MM_MESSAGE GetJson(string url) => JsonConvert.DeserializeObject<MM_MESSAGE>(GetString(url));

        public string PostString(string url, string body)
        {
            var r = Http.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json")).Result;
            return r.Content.ReadAsStringAsync().Result;
        }

        public MM_MESSAGE PostJson(string url, object body) =>
            JsonConvert.DeserializeObject<MM_MESSAGE>(PostString(url, body as string ?? JsonConvert.SerializeObject(body)));

        public JObject Composition() => (JObject)JObject.Parse(GetString("/quanomex/compositionList"))["mmResult"];

        public static int FreeTcpPort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        static int FreeUdpPort()
        {
            using (var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)u.Client.LocalEndPoint).Port;
        }

        public void Dispose()
        {
            try
            {
                if (!_process.HasExited)
                {
                    _process.Kill(true);
                    _process.WaitForExit(10000);
                }
            }
            catch (Exception) { }
            Http.Dispose();
            try { Directory.Delete(Path.GetDirectoryName(Core), true); } catch (Exception) { }
        }
    }

    /// <summary>
    /// Two hosts on this machine for a pair of appliances: network namespaces made by the test
    /// (unshare), the first appliance's and the peer's, joined by a veth pair with private addresses
    /// picked at random. Each has its own sysfs (a mount namespace), where its programs see its own
    /// interfaces. This machine's own network is left as it is; on Dispose every process in the
    /// namespaces is ended, and with them the namespaces and the veth pair go.
    /// </summary>
    public sealed class TwoHosts : IDisposable
    {
        /// <summary>A process of each host, for nsenter -t.</summary>
        public readonly int[] Pid = new int[2];
        public readonly string[] Address = new string[2];
        readonly Process _holder;

        // Run by unshare in the first host's new namespaces; $1 and $2 are the addresses. Prints the
        // process that holds the peer's namespaces once both ends of the veth pair are up.
        const string Script = @"
mount -t sysfs sysfs /sys && ip link set lo up || exit 1
unshare --net --mount sh -c 'mount -t sysfs sysfs /sys && exec sleep infinity' & p=$!
while [ ""$(readlink /proc/$p/ns/net)"" = ""$(readlink /proc/$$/ns/net)"" ]; do sleep 0.1; done
ip link add va type veth peer name vb netns $p && ip addr add $1/24 dev va && ip link set va up || exit 1
nsenter -t $p -n -m sh -c ""ip link set lo up && ip addr add $2/24 dev vb && ip link set vb up"" || exit 1
until [ ""$(cat /sys/class/net/va/operstate)"" = up ] && [ ""$(nsenter -t $p -n -m cat /sys/class/net/vb/operstate)"" = up ]; do sleep 0.1; done
echo $p
exec sleep infinity";

        public TwoHosts()
        {
            var r = new Random();
            string net = $"10.{r.Next(256)}.{r.Next(256)}.";
            Address[0] = net + "1";
            Address[1] = net + "2";
            var psi = new ProcessStartInfo("unshare") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (string a in new[] { "--net", "--mount", "sh", "-c", Script, "sh", Address[0], Address[1] })
                psi.ArgumentList.Add(a);
            _holder = Process.Start(psi);
            Pid[0] = _holder.Id;
            if (!int.TryParse(_holder.StandardOutput.ReadLine(), out Pid[1]))
            {
                Dispose();
                throw new InvalidOperationException("the two hosts were not made (unshare, ip and mount need root)");
            }
        }

        static string Namespace(int pid)
        {
            try { return new FileInfo($"/proc/{pid}/ns/net").LinkTarget; } catch (Exception) { return null; }
        }

        /// <summary>The processes of a host (its network namespace; none where it was not made).</summary>
        IEnumerable<int> Processes(int i)
        {
            string ns = Namespace(Pid[i]);
            if (ns == null || ns == Namespace(Environment.ProcessId))
                yield break;
            foreach (string d in Directory.GetDirectories("/proc"))
                if (int.TryParse(Path.GetFileName(d), out int pid) && Namespace(pid) == ns)
                    yield return pid;
        }

        /// <summary>Whether a process of that host runs with this text in its command line.</summary>
        public bool Runs(int i, string text) => Processes(i).Any(pid =>
        {
            try { return File.ReadAllText($"/proc/{pid}/cmdline").Contains(text); } catch (Exception) { return false; }
        });

        [DllImport("libc", SetLastError = true)]
        static extern int setns(int fd, int nstype);

        /// <summary>A TCP socket in the network of the host of that process: this thread enters its namespace while making it.</summary>
        public static Socket Socket(int pid)
        {
            using (var own = File.OpenHandle("/proc/thread-self/ns/net"))
            using (var ns = File.OpenHandle($"/proc/{pid}/ns/net"))
            {
                if (setns((int)ns.DangerousGetHandle(), 0) != 0)
                    throw new IOException("setns: " + Marshal.GetLastPInvokeError());
                try { return new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp); }
                finally { setns((int)own.DangerousGetHandle(), 0); }
            }
        }

        public void Dispose()
        {
            foreach (int pid in Processes(0).Concat(Processes(1)).ToList())
                try { Process.GetProcessById(pid).Kill(); } catch (Exception) { }
            try { _holder.Kill(); } catch (Exception) { }
            _holder.WaitForExit(10000);
        }
    }

    /// <summary>
    /// Stands in for BrabeMex: a TCP listener that records each command (-AWP_B= blocking, -AWP_NB=
    /// fire and forget) and answers the blocking ones, and the registration with /Json/saveVideowall.
    /// </summary>
    public sealed class FakeDisplayHost : IDisposable
    {
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        readonly LantaTecHost _host;
        readonly List<MM_MESSAGE> _received = new List<MM_MESSAGE>();
        /// <summary>The reply to a blocking command; null answers success.</summary>
        public Func<MM_MESSAGE, MM_MESSAGE> Answer = m => null;
        public uint ActivationCount = 99;
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public FakeDisplayHost(LantaTecHost host)
        {
            _host = host;
            _listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (true)
            {
                TcpClient c;
                try { c = await _listener.AcceptTcpClientAsync(); } catch (Exception) { return; }
                _ = Task.Run(() => Handle(c));
            }
        }

        void Handle(TcpClient c)
        {
            using (c)
            {
                var s = c.GetStream();
                var buf = new byte[1 << 16];
                var text = new StringBuilder();
                s.ReadTimeout = 300;
                try
                {
                    while (true)
                    {
                        int n = s.Read(buf, 0, buf.Length);
                        if (n <= 0) break;
                        text.Append(Encoding.UTF8.GetString(buf, 0, n));
                    }
                }
                catch (IOException) { }
                string t = text.ToString();
                bool blocking = !t.StartsWith("-AWP_NB=");
                int eq = t.IndexOf('=');
                if (eq < 0)
                    return;
                var m = t.StartsWith("-AWP_") ? JsonConvert.DeserializeObject<MM_MESSAGE>(t.Substring(eq + 1))
                                               : new MM_MESSAGE { mmMessage = t.Substring(0, eq), mmResult = t.Substring(eq + 1) };   // -DEVICE=...
                lock (_received) _received.Add(m);
                if (blocking)
                {
                    string reply = JsonConvert.SerializeObject(Answer(m) ?? new MM_MESSAGE { mmStatus = 0, mmMessage = m.mmMessage });
                    byte[] b = Encoding.UTF8.GetBytes(reply);
                    s.Write(b, 0, b.Length);
                }
            }
        }

        /// <summary>The public address the display host reports ("" keeps the LAN broadcast off).</summary>
        public string PublicIP = "";

        public APPLIANCE_REAL Real(string label = "VideoWall")
        {
            var app = new MM_APPLIANCE { mmApplianceID = _host.Guid, mmApplianceLabel = label, mmApplianceSerial = "00000001" };
            app.mmArea = new MM_AREA { mmWidth = 1920, mmHeight = 1080 };
            app.mmRegionList.Add(new MM_REGION { mmRegionID = "R1", mmRegionLabel = "Region 1", mmArea = new MM_AREA { mmWidth = 1920, mmHeight = 1080 } });
            var real = new APPLIANCE_REAL
            {
                mmAppliance = app,
                BrabeMexPort = Port,
                RalvaRioPort = _host.Port.ToString(),
                BrabeMexLocalIPAddr = "127.0.0.1",
                bLocalConnection = true,
                BrabeMexPublicIPAddr = PublicIP,
                mmLoadInfo = new APPLIANCE_LOAD_INFO { VersionMMAPI = "1.0.0", ActivationCount = ActivationCount, DisplayCount = 1, DisplayFHDCount = 1 },
            };
            real.mmLoadInfo.DisplayListScaled.Add(new APPLIANCE_DISPLAY_OUTPUT { Width = 1920, Height = 1080, PercentScaleFactor = 100, DeviceName = "D1" });
            return real;
        }

        /// <summary>Registers as BrabeMex does (status -2, the real appliance as a JSON string).</summary>
        public MM_MESSAGE Register(string label = "VideoWall")
        {
            var msg = new MM_MESSAGE { mmStatus = -2, mmMessage = _host.Guid, mmResult = JsonConvert.SerializeObject(Real(label)) };
            return _host.PostJson("/Json/saveVideoWall", msg);
        }

        /// <summary>Forgets the commands received so far.</summary>
        public void Clear() { lock (_received) _received.Clear(); }

        /// <summary>The oldest command of that name not taken yet (waits up to 10 s).</summary>
        public MM_MESSAGE Next(string name)
        {
            DateTime until = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < until)
            {
                lock (_received)
                {
                    var m = _received.FirstOrDefault(x => x.mmMessage == name);
                    if (m != null)
                    {
                        _received.Remove(m);
                        return m;
                    }
                }
                Thread.Sleep(100);
            }
            return null;
        }

        public void Dispose() => _listener.Stop();
    }
}
