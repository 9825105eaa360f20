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
            // config.json is read both from the install folder and from the program's folder.
            string config = JsonConvert.SerializeObject(new { MaxRequestSize = 2, PointExport = "0", CureentServer = new { TokenBaseAddress = standIns.WebApisUrl + "/", ApiBaseUrl = standIns.WebApisUrl + "/" } });
            File.WriteAllText(Path.Combine(InstallDir, "config.json"), config);
            File.WriteAllText(Path.Combine(System.Windows.Forms.Application.StartupPath, "config.json"), config);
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
    }
}
