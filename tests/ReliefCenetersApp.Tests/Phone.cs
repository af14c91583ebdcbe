/*
 * Test harness that runs the relief app as a child process against real local servers. Servers
 * starts a relief web service and an FTP server on free loopback ports and keeps every line the
 * service prints in a shared, locked log. Tests read LogCount as a mark before a run and later
 * pass it to Received, so they see only the request bodies logged after that point. Phone runs the
 * Launcher with its own HOME and server URLs in its environment, feeds it commands on stdin and
 * returns what it printed; it also seeds and reads the app's SQLite file in that home. StubService
 * is a small in-process HTTP service whose replies each test chooses, and a phone reaches it by
 * overriding RELIEF_SERVICE_URL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using ReliefCenetersApp.Model;
using SkiaSharp;
using SQLite;
using Xunit;

namespace ReliefCenetersApp.Tests
{
    /// <summary>
    /// Every test class marked with the "phone" collection gets the same Servers instance, built
    /// once before the first such test and disposed after the last, and xUnit does not run tests of
    /// one collection in parallel.
    /// </summary>
    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<Servers>
    {
    }

    /// <summary>The stand-in relief service and the FTP server on free ports of this machine.</summary>
    public sealed class Servers : IDisposable
    {
        /// <summary>
        /// Five levels up from the test output folder is the repository root: from
        /// X/tests/P/bin/Debug/net10.0/ the steps reach bin/Debug, bin, P, tests and then X.
        /// </summary>
        static readonly string top = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", ".."));
        /// <summary>
        /// The output folder's parent is the build configuration, such as Debug, so the helper
        /// programs are loaded from the same configuration as the tests.
        /// </summary>
        static readonly string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        /// <summary>
        /// Output events arrive on another thread, so every read and write of the log locks on the
        /// list itself; the null Data of the end-of-stream event is stored too.
        /// </summary>
        readonly List<string> log = new List<string>();
        readonly Process service, ftp;
        public readonly string ServiceUrl, FtpUrl, FtpRoot = Directory.CreateTempSubdirectory().FullName;

        public Servers()
        {
            int servicePort = FreePort(), ftpPort = FreePort();
            ServiceUrl = "http://127.0.0.1:" + servicePort + "/api/ReliefCenter/";
            // The FTP path names the same folders created under FtpRoot below, so anything the app
            // uploads ends up where Uploaded looks.
            FtpUrl = "ftp://127.0.0.1:" + ftpPort + "/uploads.example/wwwroot/";
            foreach (string folder in new[] { "center", "help", "safe" })
            {
                Directory.CreateDirectory(Path.Combine(FtpRoot, "uploads.example", "wwwroot", folder));
            }
            service = Start("dotnet", Built("ReliefService") + " --urls http://127.0.0.1:" + servicePort);
            service.OutputDataReceived += (sender, e) =>
            {
                lock (log)
                {
                    log.Add(e.Data);
                }
            };
            // Reading starts only after the handler is attached, so no early lines are lost.
            service.BeginOutputReadLine();
            // -w gives write access, -d sets FtpRoot as the served root, and -u/-P set the login.
            ftp = Start("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + ftpPort + " -w -d " + FtpRoot + " -u <FTP_USERNAME> -P <FTP_PASSWORD>");
            // The constructor does not return until both servers accept TCP connections, so no
            // test can reach them early.
            WaitFor(servicePort);
            WaitFor(ftpPort);
        }

        public static string Built(string project)
        {
            return Path.Combine(top, "stubs", project, "bin", configuration, "net10.0", project + ".dll");
        }

        /// <summary>
        /// Binding to port 0 makes the OS choose an unused loopback port; the listener is stopped
        /// so that a child process can bind the port itself.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static Process Start(string file, string arguments)
        {
            var info = new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
            return Process.Start(info);
        }

        /// <summary>
        /// Retries every 100 ms for up to 300 attempts, about 30 seconds, and then returns without
        /// an error even if the port never opened.
        /// </summary>
        static void WaitFor(int port)
        {
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public int LogCount
        {
            get
            {
                lock (log)
                {
                    return log.Count;
                }
            }
        }

        /// <summary>The bodies of the requests to that call since the mark, as the service logged them.</summary>
        public List<JObject> Received(int mark, string call)
        {
            // Polls every 100 ms until at least one matching line exists or 3000 ms have passed;
            // after that it returns whatever matched, possibly an empty list.
            for (int wait = 0; ; wait += 100)
            {
                lock (log)
                {
                    // The trailing space keeps a name from matching a longer call that starts with
                    // it, so "/SaveUserDetails " does not match "/SaveUserDetailsX ".
                    var lines = log.Skip(mark).Where(l => l != null && l.Contains("/" + call + " ")).ToList();
                    if (lines.Count > 0 || wait >= 3000)
                    {
                        // The JSON body is taken from after the line's second space: for a line of
                        // the form "A /x/Call {...}" it parses "{...}".
                        return lines.Select(l => JObject.Parse(l.Substring(l.IndexOf(' ', l.IndexOf(' ') + 1) + 1))).ToList();
                    }
                }
                Thread.Sleep(100);
            }
        }

        public string Uploaded(string folder, string name)
        {
            return Path.Combine(FtpRoot, "uploads.example", "wwwroot", folder, name);
        }

        public void Dispose()
        {
            service.Kill();
            ftp.Kill();
        }
    }

    /// <summary>A fresh phone (its own home folder) that runs the app from its launcher activity.</summary>
    public class Phone
    {
        /// <summary>
        /// A new temp folder per Phone, so each phone starts with its own empty database.
        /// </summary>
        public readonly string Home = Directory.CreateTempSubdirectory().FullName;
        readonly Servers servers;
        readonly Dictionary<string, string> settings = new Dictionary<string, string>();

        public Phone(Servers servers, params string[] settings)
        {
            this.servers = servers;
            // Settings come as alternating name, value pairs, and an odd count throws when the
            // last name has no value.
            for (int i = 0; i < settings.Length; i += 2)
            {
                this.settings[settings[i]] = settings[i + 1];
            }
        }

        /// <summary>Asserts that the screen printed the parts in this order.</summary>
        public static void Ordered(string output, params string[] parts)
        {
            // Each part is searched from the end of the previous match, so parts must appear in
            // order and without overlap; a part listed twice must occur twice.
            int at = 0;
            foreach (string part in parts)
            {
                int found = output.IndexOf(part, at);
                Assert.True(found >= 0, "missing, in order: " + part + "\n" + output);
                at = found + part.Length;
            }
        }

        /// <summary>Types the commands on the screen, one a line, and gives what it printed; fails when the app does not end normally.</summary>
        public string Run(params string[] commands)
        {
            var info = new ProcessStartInfo("dotnet", Servers.Built("Launcher")) { RedirectStandardOutput = true, RedirectStandardInput = true };
            info.Environment["HOME"] = Home;
            info.Environment["RELIEF_SERVICE_URL"] = servers.ServiceUrl;
            info.Environment["RELIEF_FTP_URL"] = servers.FtpUrl;
            // Settings are applied after the defaults, so a test can override RELIEF_SERVICE_URL
            // or RELIEF_FTP_URL.
            foreach (var setting in settings)
            {
                info.Environment[setting.Key] = setting.Value;
            }
            using (Process app = Process.Start(info))
            {
                // All commands are written at once and stdin is then closed, so the app reads
                // end-of-input after the last command.
                app.StandardInput.Write(string.Join("\n", commands) + "\n");
                app.StandardInput.Close();
                // Output is read to the end before WaitForExit, so a full output pipe cannot block
                // the app while the test waits.
                string output = app.StandardOutput.ReadToEnd();
                app.WaitForExit();
                Assert.True(app.ExitCode == 0, "exit code " + app.ExitCode + "\n" + output);
                return output;
            }
        }

        SQLiteConnection Database()
        {
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            // The file sits at HOME/Documents/reliefcenters.db; the second argument makes
            // sqlite-net store DateTime values as ticks.
            var db = new SQLiteConnection(Path.Combine(Home, "Documents", "reliefcenters.db"), true);
            // Creates the user table if it is missing, so Store and Users work on a phone whose
            // app has never run.
            db.CreateTable<UserInfoModel>();
            return db;
        }

        public void Store(UserInfoModel user)
        {
            using (var db = Database())
            {
                db.Insert(user);
            }
        }

        public List<UserInfoModel> Users()
        {
            using (var db = Database())
            {
                return db.Table<UserInfoModel>().ToList();
            }
        }

        /// <summary>A logged-in user who has seen the relief-centre prompt, as registration leaves one.</summary>
        public Phone WithUser(int id, int rcid = 0)
        {
            // Returns this phone so a test can chain Run straight after it.
            Store(new UserInfoModel { m_userId = id, m_Name = "Anu", m_userMobileNumber = "9847011111", deviceIMEI = "358240051111110", loginStatus = 1, RCAlert = 1, RCID = rcid });
            return this;
        }

        /// <summary>A photo file of that size for the gallery or the camera to take.</summary>
        public string Photo(int width, int height)
        {
            // The file is a solid teal PNG named after its size inside the phone's home; tests
            // type this path when the app asks for a camera or gallery photo.
            string path = Path.Combine(Home, "photo" + width + "x" + height + ".png");
            using (var bitmap = new SKBitmap(width, height))
            using (var file = File.Create(path))
            {
                bitmap.Erase(SKColors.Teal);
                bitmap.Encode(file, SKEncodedImageFormat.Png, 100);
            }
            return path;
        }
    }

    /// <summary>
    /// A web service that answers each call with the body the test gives for it ("[]": no records,
    /// and no id), with an error status for null, or drops the connection for Drop.
    /// </summary>
    public sealed class StubService : IDisposable
    {
        public const string Drop = "(drop)";
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// The URL ends in the same /api/ReliefCenter/ path as the main service, so a phone only
        /// needs RELIEF_SERVICE_URL replaced.
        /// </summary>
        public readonly string Url = "http://127.0.0.1:" + Servers.FreePort() + "/api/ReliefCenter/";

        public StubService(Func<string, string> answer)
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            // A background thread, so a listener that was never disposed does not keep the test
            // process alive.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // GetContext throws once Dispose stops the listener, which ends the
                        // thread.
                        context = listener.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                    // Replies are chosen by the last URL segment, such as "SaveUserDetails" for
                    // .../api/ReliefCenter/SaveUserDetails.
                    string text = answer(context.Request.Url.Segments.Last());
                    if (text == Drop)
                    {
                        // A body cut short: the client's read fails.
                        context.Response.ContentLength64 = 10;
                        context.Response.OutputStream.Write(new byte[1], 0, 1);
                        context.Response.Abort();
                        continue;
                    }
                    // A null answer gives status 500 with an empty body.
                    context.Response.StatusCode = text == null ? 500 : 200;
                    byte[] body = Encoding.UTF8.GetBytes(text ?? "");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
