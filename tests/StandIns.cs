/*
 * Provides an xUnit collection fixture that launches the WebApis and SqlServer builds from stubs/
 * as child processes on loopback ports picked by FreePort. The constructor blocks until each one
 * prints its listening line, so the tests can use WebApisUrl and SqlServerName as soon as they get
 * the fixture. Tests build connection strings through ConnectionString and settings entries
 * through Setting, both of which use SqlServerName and the fixed SQL login. Dispose kills both
 * processes when the collection ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the stand-ins in stubs/ on free loopback ports for the tests, and stops them after.
    /// </summary>
    public class StandIns : IDisposable
    {
        /// <summary>
        /// Computed once when the class is first used, by walking up from the test binaries'
        /// folder; Start looks for the stub builds under it.
        /// </summary>
        public static readonly string Root = FindRoot();
        public const string SqlUser = "sa";
        public const string SqlPassword = "StandIn-Pass1";
        public string WebApisUrl { get; }
        public string SqlServerName { get; }
        private readonly Process webApis;
        private readonly Process sqlServer;

        public StandIns()
        {
            int port = FreePort();
            WebApisUrl = "http://127.0.0.1:" + port;
            // The install folder the code names: under Mono a folder below the working directory,
            // reached by its name with backslashes (a link) and, mapped by MONO_IOMAP, with slashes.
            Process.Start("sh", "-c \"mkdir -p 'C:/Program Files (x86)/Ralvarex Integration'; [ -L 'C:\\Program Files (x86)\\Ralvarex Integration' ] || { rm -rf 'C:\\Program Files (x86)\\Ralvarex Integration'; ln -s 'C:/Program Files (x86)/Ralvarex Integration' 'C:\\Program Files (x86)\\Ralvarex Integration'; }\"").WaitForExit();
            // The WebApis build gets its listen URL and one configuration key through command-line
            // switches.
            webApis = Start(Path.Combine(Root, "stubs", "WebApis"), "WebApis.dll", "--urls " + WebApisUrl + " --ElbeviaWeb:Subscribers=ElbeviaTest");
            int sqlPort = FreePort();
            SqlServerName = "127.0.0.1," + sqlPort;
            // A temp path with a fresh GUID in its name, so each fixture hands the SQL process a
            // data folder that no earlier run used.
            string data = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));
            sqlServer = Start(Path.Combine(Root, "stubs", "SqlServer"), "SqlServer.dll",
                "--port " + sqlPort + " --data \"" + data + "\" --user " + SqlUser + " --password " + SqlPassword);
        }

        /// <summary>
        /// A settings entry that points at the SQL Server stand-in's catalog, its password stored
        /// encrypted as the settings program stores it.
        /// </summary>
        public ClassLibrary.JsonSettingInfo Setting(string catalog)
        {
            var setting = new ClassLibrary.JsonSettingInfo();
            setting.FormInfo.Servername = SqlServerName;
            setting.FormInfo.DbSql = catalog;
            setting.FormInfo.Username = SqlUser;
            setting.FormInfo.Password = ClassLibrary.Cryptography.EncryptPlainTextToCipherText(SqlPassword);
            return setting;
        }

        public string ConnectionString(string catalog, string password = SqlPassword)
        {
            // The password is wrapped in single quotes so that a value containing ';' stays one
            // key; MultipleActiveResultSets lets several readers stay open on one connection.
            return "Data Source=" + SqlServerName + ";Initial Catalog=" + catalog + ";User ID=" + SqlUser + ";Password='" + password + "';MultipleActiveResultSets=True;";
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs parent folders until one contains stubs; if none does, dir becomes null above
            // the drive root and the next check throws.
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public static int FreePort()
        {
            // Port 0 makes the OS choose a free port; the listener is stopped straight away so
            // that the child process can bind the same number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs a stand-in's newest build with dotnet and waits for its "listening on" line.
        /// </summary>
        public static Process Start(string projectDir, string dll, string arguments)
        {
            string path = null;
            // Keeps the most recently written match anywhere under bin, so whichever configuration
            // was built last is the one that runs.
            foreach (string candidate in Directory.GetFiles(Path.Combine(projectDir, "bin"), dll, SearchOption.AllDirectories))
                if (path == null || File.GetLastWriteTime(candidate) > File.GetLastWriteTime(path))
                    path = candidate;
            var process = new Process
            {
                StartInfo = new ProcessStartInfo("dotnet", "\"" + path + "\" " + arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                }
            };
            var ready = new ManualResetEventSlim();
            // Runs on the output-reading thread and fires on the first stdout line containing the
            // marker; stderr is read but never checked.
            process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("listening on")) ready.Set(); };
            process.Start();
            // Both streams are drained asynchronously so the child never stalls on a full pipe
            // while the test waits on ready.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // On timeout the process is left running and the exception fails the fixture, which
            // fails every test in the collection.
            if (!ready.Wait(TimeSpan.FromSeconds(60)))
                throw new Exception(dll + " did not start");
            return process;
        }

        public void Dispose()
        {
            webApis.Kill();
            sqlServer.Kill();
        }
    }

    /// <summary>
    /// Links the fixture to the collection name used by [Collection("StandIns")]; xUnit builds one
    /// StandIns for all those tests and disposes it after the last one.
    /// </summary>
    [CollectionDefinition("StandIns")]
    public class StandInsCollection : ICollectionFixture<StandIns>
    {
    }
}
