using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using ClassLibrary.GlobalModels;
using DorbeRex;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelteNia;
using Xunit;

namespace Tests
{
    [Collection("StandIns")]
    public class ElbeviaWebTests
    {
        private const string InstallDir = @"C:\Program Files (x86)\Ralvarex Integration";
        private readonly StandIns standIns;
        private readonly string config;

        public ElbeviaWebTests(StandIns standIns)
        {
            this.standIns = standIns;
            // The Windows folders the code names: under Mono each is a folder below the working
            // directory, reached both by its name with backslashes and, mapped by MONO_IOMAP, with slashes.
            string winRar = Directory.GetFiles(Path.Combine(StandIns.Root, "stubs", "WinRar", "bin"), "WinRAR.exe", SearchOption.AllDirectories).OrderBy(File.GetLastWriteTime).Last();
            Shell(@"mkdir -p 'C:/Program Files (x86)/Ralvarex Integration' 'C:/Program Files/WinRAR'
[ -L 'C:\Program Files (x86)\Ralvarex Integration' ] || { rm -rf 'C:\Program Files (x86)\Ralvarex Integration'; ln -s 'C:/Program Files (x86)/Ralvarex Integration' 'C:\Program Files (x86)\Ralvarex Integration'; }
cp '" + winRar + @"' 'C:/Program Files/WinRAR/WinRAR.exe'; chmod +x 'C:/Program Files/WinRAR/WinRAR.exe'
ln -sf 'C:/Program Files/WinRAR/WinRAR.exe' 'C:\Program Files\WinRAR\WinRAR.exe'");
            config = JsonConvert.SerializeObject(new { MaxRequestSize = 2, PointExport = "0", CureentServer = new { TokenBaseAddress = standIns.WebApisUrl + "/", ApiBaseUrl = standIns.WebApisUrl + "/" } });
            File.WriteAllText(Path.Combine(InstallDir, "config.json"), config);
            PelteNiaSync._logger = ElbeviaWebServiceApi._logger = PelteNiaQuery._logger = ImageExporter._logger = NullLogger.Instance;
        }

        private static void Shell(string script)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, script);
            using (var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sh", file) { UseShellExecute = false }))
                process.WaitForExit();
        }

        /// <summary>StoreService.Program (the service's own, internal) holds the token and company name.</summary>
        private static void SetToken(string token, string company = "ElbeviaTest")
        {
            var program = typeof(PelteNiaSync).Assembly.GetType("StoreService.Program");
            program.GetField("Token").SetValue(null, token);
            program.GetField("CompanyName").SetValue(null, company);
        }

        private async Task<JArray> Read(string path)
        {
            using (var client = new HttpClient())
                return JArray.Parse(await client.GetStringAsync(standIns.WebApisUrl + path));
        }

        private static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "elbevia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public async Task UploadNeedsTheSubscribersTokenAndARarArchive()
        {
            SetToken("", "Nobody");
            Assert.Equal("", await PelteNiaSync.GetToken());
            SetToken("");
            string token = await PelteNiaSync.GetToken();
            Assert.NotEqual("", token);

            string dir = NewFolder();
            string text = Path.Combine(dir, "notes.rar");
            File.WriteAllText(text, "not an archive");
            Assert.False((await ElbeviaWebServiceApi.SendRarFile_Api(text, Guid.NewGuid())).Success);

            SetToken(token);
            Assert.False((await ElbeviaWebServiceApi.SendRarFile_Api(text, Guid.NewGuid())).Success);
            string rar = Path.Combine(dir, "export1.rar");
            Rar4.Add(rar, new[] { new KeyValuePair<string, byte[]>("mnrimage.txt", new byte[] { 65 }) });
            Guid subscriber = Guid.NewGuid();
            var response = await ElbeviaWebServiceApi.SendRarFile_Api(rar, subscriber);
            Assert.True(response.Success);
            Assert.Contains(await Read("/api/Data/Uploads"), u => (string)u["name"] == "export1.rar" && (string)u["subsecriberID"] == subscriber.ToString());
        }

        [Fact]
        public async Task PushesAreCutToMaxRequestSizeAndSmallListsGoInOne()
        {
            // These calls read config.json beside the running program (here the test host), so it
            // is there only while they run.
            string programConfig = Path.Combine(System.Windows.Forms.Application.StartupPath, "config.json");
            File.WriteAllText(programConfig, config);
            string tag = Guid.NewGuid().ToString("N");
            var rows = Enumerable.Range(1, 3).Select(i => new MnrCurrency { ID = Guid.NewGuid(), Name = tag + i }).ToList();
            try
            {
                new PelteNiaSync(NullLogger.Instance);
                SetToken("");
                SetToken(await PelteNiaSync.GetToken());
                Assert.True(await PelteNiaSync.SyncChildsOnly(rows, "MnrCurrency"));
                Assert.True(await PelteNiaSync.CheckChunk(rows.Take(1).ToList(), "MnrCurrency", new Dictionary<Guid, int> { { rows[0].ID, 0 } }));
                Assert.False(await PelteNiaSync.SyncParentOnly(rows[0], "NoSuchTable"));
            }
            finally
            {
                File.Delete(programConfig);
            }

            var sent = (await Read("/api/Data/Pushes")).Select(p => p["MnrCurrency"]).OfType<JArray>()
                .Select(list => string.Join(",", list.Select(r => (string)r["Name"]).Where(n => n.StartsWith(tag)))).ToList();
            Assert.Equal(new[] { tag + "1," + tag + "2", tag + "3", tag + "1" }, sent.Where(n => n != ""));
        }

        [Fact]
        public void ImageIdsAreTheFirstColumnOfTheMnrImageEntry()
        {
            string rar = Path.Combine(NewFolder(), "export.rar");
            Rar4.Add(rar, new[]
            {
                new KeyValuePair<string, byte[]>("mnrmaterial.txt", System.Text.Encoding.UTF8.GetBytes("m1\tx\n")),
                new KeyValuePair<string, byte[]>("MnrImage.txt", System.Text.Encoding.UTF8.GetBytes("id1\t5\nid2\t3\n")),
            });
            var archive = new ArchiveService(NullLogger.Instance);
            Assert.Equal(new[] { "id1", "id2" }, archive.ReadFirstColumnFromRar(rar, "mnrmmis", "mnrimage"));
            Assert.Empty(archive.ReadFirstColumnFromRar(rar, "mnrmmis", "mnrbill"));
            Assert.Empty(archive.ReadFirstColumnFromRar(rar + ".missing", "mnrmmis", "mnrimage"));
        }
    }

    public class ListLogger : Microsoft.Extensions.Logging.ILogger
    {
        public static List<string> All = new List<string>();
        public IDisposable BeginScope<TState>(TState state) => null;
        public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel level) => true;
        public void Log<TState>(Microsoft.Extensions.Logging.LogLevel level, Microsoft.Extensions.Logging.EventId id, TState state, Exception e, Func<TState, Exception, string> f) { lock (All) All.Add(level + " " + f(state, e)); }
    }
}
