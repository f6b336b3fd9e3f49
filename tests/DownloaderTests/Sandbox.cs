// Test helper: one run of the program in a home of its own, with the web service's stand-in on
// port 8034 serving Data, the sim stand-in's session file and the flags file, and the program
// itself in a child process (Host) that answers questions about its window.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using WebService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DownloaderTests
{
    /// <summary>
    /// One run of the program in its own temp root, with Dispose killing the program, stopping the
    /// service and deleting the root. Tests run one at a time because every sandbox uses the same
    /// ports, 8034 and 34034.
    /// </summary>
    public sealed class Sandbox : IDisposable
    {
        public static readonly string Bin = Path.GetDirectoryName(typeof(Sandbox).Assembly.Location);
        /// <summary>
        /// Five levels above the test binaries; stubs/flags.txt and the explorer stub are taken
        /// from there, so the tests rely on the build folder sitting at that depth.
        /// </summary>
        public static readonly string Repo = Path.GetFullPath(Path.Combine(Bin, "../../../../.."));
        /// <summary>
        /// A fresh GUID per instance keeps the roots of different tests apart.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "bnx-" + Guid.NewGuid().ToString("N"));
        public string Home { get { return Path.Combine(Root, "home"); } }
        public string Data { get { return Path.Combine(Root, "data"); } }
        public string Paint { get { return Path.Combine(Home, "iRacing", "paint"); } }
        public string Rosters { get { return Path.Combine(Home, "iRacing", "airosters"); } }
        /// <summary>
        /// Matches XDG_CONFIG_HOME as set in Launch; Config writes config.xml into this folder.
        /// </summary>
        public string AppData { get { return Path.Combine(Home, ".config", "BrideNix Downloader"); } }
        public string Session { get { return Path.Combine(Root, "session.yaml"); } }
        public string Flags { get { return Path.Combine(Root, "flags.txt"); } }
        /// <summary>
        /// Mono keeps the registry as folders under HOME; this is the current user's Run key,
        /// created empty in the constructor.
        /// </summary>
        public string RunKey { get { return Path.Combine(Home, ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"); } }
        public Process App;
        private PaintService service;

        /// <summary>
        /// With serve false nothing listens on 8034, so a test can put its own Answer server there.
        /// </summary>
        public Sandbox(bool serve = true)
        {
            // A crashed run's crash reporter may hold the listener's port for a while.
            WaitFor(() =>
            {
                // Binding and releasing the port proves it is free; a SocketException means it is
                // still held, and the check is retried for up to 120 s.
                try { System.Net.Sockets.TcpListener port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 34034); port.Start(); port.Stop(); return true; }
                catch (System.Net.Sockets.SocketException) { return false; }
            }, "port 34034 to be free", 120);
            Directory.CreateDirectory(RunKey);
            Directory.CreateDirectory(Data);
            File.Copy(Path.Combine(Repo, "stubs", "flags.txt"), Flags);
            // The default version.xml has allownum 2150, manual "no" and no extra files; a test
            // can call Version again to overwrite it.
            Version(2150, "no", "");
            if (serve)
            {
                service = new PaintService(Data);
                service.Start(8034);
            }
        }

        public void Version(int allownum, string manual, string files)
        {
            // The values are pasted into the XML unescaped, so files must already be well-formed
            // elements.
            Put("version.xml", "<Versions><TPDownloader><allownum>" + allownum + "</allownum><manual>" + manual + "</manual><url>http://localhost/</url></TPDownloader>" + files + "</Versions>");
        }

        public void Flag(string key, string value)
        {
            // Appends key=value lines to the sandbox's copy of flags.txt, which the program finds
            // through CONFIGCAT_FLAGS_FILE.
            File.AppendAllText(Flags, key + "=" + value + "\n");
        }

        /// <summary>Writes a file under Data (or under Root with a leading "/"); bytes or text.</summary>
        public string Put(string path, object content)
        {
            // A leading "/" is relative to Root, e.g. "/home/iRacing/paint/x.tga" lands in Paint;
            // any other path goes under Data, which the service serves.
            string file = path.StartsWith("/") ? Path.Combine(Root, path.Substring(1)) : Path.Combine(Data, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Content must be a byte array or a string; any other type fails the cast.
            if (content is byte[])
            {
                File.WriteAllBytes(file, (byte[])content);
            }
            else
            {
                File.WriteAllText(file, (string)content);
            }
            return file;
        }

        public static byte[] Bytes(int length, int seed)
        {
            byte[] bytes = new byte[length];
            // A fixed seed gives the same bytes every time, so a test can call Bytes(100, 2) again
            // to know what a file should hold.
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        public void Config(params string[] options)
        {
            // Each option is split at '=', e.g. "User ID=123" becomes configname "User ID" and
            // configvalue 123; only the text up to a second '=' is kept as the value.
            Put("/home/.config/BrideNix Downloader/config.xml", "<Settings>" + string.Concat(options.Select(o => "<Option><configname>" + o.Split('=')[0] + "</configname><configvalue>" + o.Split('=')[1] + "</configvalue></Option>")) + "</Settings>");
        }

        public void Start(params string[] args)
        {
            // Starts the test assembly itself, whose entry point is Host.Main, so the program runs
            // in a process that also answers Do commands.
            App = Launch("mono", Path.Combine(Bin, "DownloaderTests.exe"), args);
        }

        /// <summary>Runs a program under Mono as the start command does, in this home.</summary>
        public Process Launch(string runtime, string exe, params string[] args)
        {
            // Only the executable path is quoted; the arguments are joined unquoted.
            ProcessStartInfo info = new ProcessStartInfo(runtime, "\"" + exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Root,
            };
            // HOME and XDG_CONFIG_HOME put the program's config and iRacing folders inside this
            // sandbox.
            info.EnvironmentVariables["HOME"] = Home;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Home, ".config");
            // MONO_IOMAP=all makes Mono ignore case and backslash differences in paths.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The program reads the session from the file that Join writes.
            info.EnvironmentVariables["IRSDK_SESSION_FILE"] = Session;
            info.EnvironmentVariables["CONFIGCAT_FLAGS_FILE"] = Flags;
            info.EnvironmentVariables["EXPLORER_LOG"] = Path.Combine(Root, "explorer.log");
            // Puts the explorer stub first on PATH, so it runs instead of any system program of
            // that name; its log goes to EXPLORER_LOG.
            info.EnvironmentVariables["PATH"] = Path.Combine(Repo, "stubs", "explorer") + ":" + info.EnvironmentVariables["PATH"];
            Process process = Process.Start(info);
            // Standard error is drained so a full pipe cannot block the child; standard output is
            // left for Do to read line by line.
            process.ErrorDataReceived += (sender, e) => { };
            process.BeginErrorReadLine();
            return process;
        }

        public void Stop()
        {
            // Does nothing when the program has already exited, so Dispose also works after
            // WaitExit.
            if (App != null && !App.HasExited)
            {
                App.Kill();
                App.WaitForExit();
            }
        }

        /// <summary>
        /// One line out and one line back; since Host answers each line exactly once, calls must
        /// not overlap from different threads.
        /// </summary>
        public string Do(string command)
        {
            App.StandardInput.WriteLine(command);
            return App.StandardOutput.ReadLine();
        }

        public string Get(string path)
        {
            return Do("get " + path);
        }

        public static void WaitFor(Func<bool> condition, string what, int seconds = 40)
        {
            // The condition is tried before any wait, so a true condition returns at once; it is
            // then checked every 250 ms, and the test fails with the description once the time is
            // up.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(250);
            }
        }

        public void WaitGet(string path, string expected, int seconds = 40)
        {
            WaitFor(() => Get(path) == expected, path + " = " + expected, seconds);
        }

        public void WaitOutput(string text, int seconds = 40)
        {
            // Reads the output box over Do, so this needs the program's window to be open.
            WaitFor(() => Get("tbOutput.Text").Contains(text), "output " + text, seconds);
        }

        public void WaitExit(int seconds = 30)
        {
            Assert.True(App.WaitForExit(seconds * 1000), "the program did not end");
        }

        public string[] Broadcasts()
        {
            string log = Path.Combine(Root, "broadcast.log");
            // Gives an empty list until something has been broadcast.
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        public static string Car(int idx, int user, string name, string path, int ai = 0, int team = 0, string ext = "")
        {
            // Builds one Drivers entry of the session YAML; CarNumber is the index plus 7, in
            // quotes, so Car(1, 900, ...) gets CarIdx 1 and CarNumber "8".
            return " - CarIdx: " + idx + "\n   UserName: " + name + "\n   UserID: " + user + "\n   TeamID: " + team + "\n   CarNumber: \"" + (idx + 7) + "\"\n   CarPath: " + path + "\n   CarIsAI: " + ai + "\n   CarCfgCustomPaintExt: " + ext + "\n";
        }

        /// <summary>Writes the session file as the sim lays out its session info.</summary>
        public void Join(int user, string weekend, params string[] cars)
        {
            // The weekend text goes inside WeekendInfo just before WeekendOptions, so each of its
            // lines must start with one space, as " AIRosterName: ..." does.
            File.WriteAllText(Session, "---\nWeekendInfo:\n SeriesID: 5\n LeagueID: 0\n LeagueSeasonID: 0\n" + weekend + " WeekendOptions:\n  NumStarters: 0\n  TimeOfDay: 2:00 pm\nDriverInfo:\n DriverCarIdx: 0\n DriverUserID: " + user + "\n Drivers:\n" + string.Concat(cars) + "...\n");
        }

        public static string Call(string query, string origin = "http://localhost", HttpContent body = null)
        {
            using (HttpClient client = new HttpClient())
            {
                HttpRequestMessage request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, "http://localhost:34034/" + query) { Content = body };
                request.Headers.Add("Origin", origin);
                // Blocks on Result, so a refused connection surfaces as an exception, which
                // WaitListening counts as not yet listening.
                return client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>A server of the test's own on port that gives every request the same reply, after delay ms.</summary>
        public static System.Net.HttpListener Answer(int port, string reply, int delay = 0)
        {
            System.Net.HttpListener server = new System.Net.HttpListener();
            server.Prefixes.Add("http://localhost:" + port + "/");
            server.Start();
            new Thread(() =>
            {
                while (server.IsListening)
                {
                    try
                    {
                        System.Net.HttpListenerResponse response = server.GetContext().Response;
                        // The delay comes before any byte is written, so a test can make the
                        // server look slow.
                        Thread.Sleep(delay);
                        byte[] body = Encoding.UTF8.GetBytes(reply);
                        response.OutputStream.Write(body, 0, body.Length);
                        response.Close();
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
            return server;
        }

        public void WaitListening()
        {
            // Any reply, even an error status, counts as listening; only a thrown exception means
            // the listener is not up yet.
            WaitFor(() => { try { Call(""); return true; } catch (Exception) { return false; } }, "the local listener");
        }

        public void Dispose()
        {
            Stop();
            if (service != null)
            {
                service.Stop();
            }
            // An IOException from files still held open is swallowed, so cleanup cannot fail the
            // test.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
