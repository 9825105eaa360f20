/*
 * Runs the Elbevia export and upload path of the service against a SQL Server catalog and the web
 * API that the StandIns collection fixture provides. It then checks what reached the database, the
 * subscriber folders and the web API. The constructor puts an archiver executable where the code
 * looks for it, writes config.json into InstallDir and silences the static loggers. NewCatalog
 * creates a fresh catalog for each test by running the initialization procedures and writing a
 * version row. Pass resets PelteNiaSync's statics, runs one sync pass and returns the history file
 * that pass wrote. SetToken writes the service's internal Program fields by reflection, so each
 * test sets the token before any code that uploads or pushes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using ClassLibrary;
using ClassLibrary.GlobalModels;
using CommonDll;
using System.Data.SqlClient;
using DorbeRex;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelteNia;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Every class in the StandIns collection gets the same fixture instance, and xUnit runs these
    /// tests one after another rather than in parallel; this matters because the tests overwrite
    /// static fields of PelteNiaSync and of the service's Program.
    /// </summary>
    [Collection("StandIns")]
    public class ElbeviaWebTests
    {
        /// <summary>
        /// The constructor writes config.json into this folder, and Pass puts the history file here
        /// as well.
        /// </summary>
        private const string InstallDir = @"C:\Program Files (x86)\Ralvarex Integration";
        private readonly StandIns standIns;
        /// <summary>
        /// Kept as text so the version and push tests can write the same settings beside the test
        /// host as well.
        /// </summary>
        private readonly string config;

        /// <summary>
        /// xUnit builds a new instance for every test, so this setup runs again before each one.
        /// </summary>
        public ElbeviaWebTests(StandIns standIns)
        {
            this.standIns = standIns;
            // WinRAR where the code names it: under Mono a folder below the working directory (the
            // install folder is made by StandIns), reached by its name with backslashes and with slashes.
            string winRar = Directory.GetFiles(Path.Combine(StandIns.Root, "stubs", "WinRar", "bin"), "WinRAR.exe", SearchOption.AllDirectories).OrderBy(File.GetLastWriteTime).Last();
            // The mkdir -p and ln -sf let the script run again for every test without failing on
            // entries left by an earlier test; the link makes the backslash spelling of the path
            // resolve to the copied file.
            Shell(@"mkdir -p 'C:/Program Files/WinRAR'
cp '" + winRar + @"' 'C:/Program Files/WinRAR/WinRAR.exe'; chmod +x 'C:/Program Files/WinRAR/WinRAR.exe'
ln -sf 'C:/Program Files/WinRAR/WinRAR.exe' 'C:\Program Files\WinRAR\WinRAR.exe'");
            // MaxRequestSize 2 is the piece size the push test expects: three rows go out as a
            // pair and then a single row.
            config = JsonConvert.SerializeObject(new { MaxRequestSize = 2, PointExport = "0", CureentServer = new { TokenBaseAddress = standIns.WebApisUrl + "/", ApiBaseUrl = standIns.WebApisUrl + "/" } });
            File.WriteAllText(Path.Combine(InstallDir, "config.json"), config);
            // These classes log through static fields, so the test gives each of them NullLogger
            // before any of their code runs.
            PelteNiaSync._logger = ElbeviaWebServiceApi._logger = PelteNiaQuery._logger = ImageExporter._logger = NullLogger.Instance;
        }

        /// <summary>
        /// Writes the script to a temporary file and runs it with sh, blocking until it exits; the
        /// exit code is not read, so a failed command shows up only later as a missing file.
        /// </summary>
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
            // Reflection is needed because the type is not public; the values are written with a
            // null target, so Token and CompanyName are static fields. The company name matters:
            // the upload test shows that "Nobody" gets an empty token.
            var program = typeof(PelteNiaSync).Assembly.GetType("StoreService.Program");
            program.GetField("Token").SetValue(null, token);
            program.GetField("CompanyName").SetValue(null, company);
        }

        /// <summary>
        /// GETs a path under the web API and parses the body as a JSON array; the tests use it to
        /// list what the API recorded as uploads and pushes.
        /// </summary>
        private async Task<JArray> Read(string path)
        {
            using (var client = new HttpClient())
                return JArray.Parse(await client.GetStringAsync(standIns.WebApisUrl + path));
        }

        /// <summary>
        /// Each call makes a folder named from a new GUID, so archives from different tests never
        /// share a directory; the folder is not removed afterwards.
        /// </summary>
        private static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "elbevia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A new catalog set up as the settings page's Initialize File does, with the version row that
        /// Upgrade SQL Files writes, and the settings entry 7 that points the service at it.
        /// </summary>
        private UserInfoDTO NewCatalog(string version)
        {
            // Seven empty settings come first so that the real one lands at index 7, the slot that
            // ConnectionString reads.
            var info = new UserInfoDTO();
            for (int i = 0; i < 7; i++)
                info.SettingInfoList.Add(new JsonSettingInfo());
            // The GUID in the name gives each test its own catalog.
            info.SettingInfoList.Add(standIns.Setting("Elbevia" + Guid.NewGuid().ToString("N")));
            FormInfo form = info.SettingInfoList[7].FormInfo;
            form.CompanyName = "ElbeviaTest";
            // The export timing fields are set so that the window spans the whole day and the pass
            // does not depend on the time at which the test runs.
            form.ExportTime = 0;
            form.ExportSyncInterval = 1;
            form.ExportStartTime = "00:00:00";
            form.ExportEndTime = "23:59:59";
            string cs = ConnectionString(info);
            using (var connection = new MSQLConnection(cs))
            {
                connection.Open("");
                // The procedures run in this order on one open connection. The last procedure,
                // whose name ends in Subsecriber, is the only one that gets parameters: the form's
                // user name and its stored password decrypted to plain text.
                foreach (string procedure in new[] { "dbo.mnrPrcInitTblMain", "dbo.mnrPrcExtraInitTblMain", "dbo.mnrPrcCreateTmpTblRep", "dbo.mnrPrcCreateTmpTblMain", "dbo.mnrRepInitTblsTrigger", "dbo.mnrPrcAddSubsecriber" })
                    using (var cmd = new MSQLCommand(connection, procedure))
                    {
                        if (procedure.EndsWith("Subsecriber"))
                        {
                            cmd.AddParam("Login", form.Username);
                            cmd.AddParam("Password", Cryptography.DecryptCipherTextToPlainText(form.Password));
                        }
                        cmd.ExecuteProc();
                    }
            }
            // Writes the version row. Tests pass 9.1 to match the AppVersion set in Pass, or 9.0
            // to stay behind it.
            new FileInfoInserter(NullLogger.Instance).InsertFileInfo(cs, version);
            return info;
        }

        /// <summary>
        /// The fixture builds this from setting 7's DbSql, and both MSQLConnection and plain
        /// SqlConnection use it.
        /// </summary>
        private string ConnectionString(UserInfoDTO info) => standIns.ConnectionString(info.SettingInfoList[7].FormInfo.DbSql);

        private void Sql(UserInfoDTO info, string sql, params object[] values)
        {
            using (var connection = new SqlConnection(ConnectionString(info)))
            using (var cmd = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Each row becomes an object array with FieldCount cells, and SQL NULL arrives as
        /// DBNull.Value. An empty result gives an empty list, so a caller's [0] then throws.
        /// </summary>
        private List<object[]> Rows(UserInfoDTO info, string sql)
        {
            var rows = new List<object[]>();
            using (var connection = new SqlConnection(ConnectionString(info)))
            using (var cmd = new SqlCommand(sql, connection))
            {
                connection.Open();
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        /// <summary>One pass as the service's tick for code 1009 starts it.</summary>
        private static async Task<SynchTimeInfo> Pass(UserInfoDTO info)
        {
            // The catalog's version row is compared with this value: a catalog made with 9.1
            // passes, and one made with 9.0 stops at the gate.
            RalvaRex_Integration_Service.Config.AppVersion = 9.1;
            PelteNiaSync.ElbeviaWebHistoryFilePath = InstallDir + "/ElbeviaWebHistory.json";
            // Deleting the history first means the file read at the end is the one this pass
            // wrote; if the pass writes none, ReadAllText throws.
            File.Delete(PelteNiaSync.ElbeviaWebHistoryFilePath);
            PelteNiaSync.UserInfoObj = info;
            PelteNiaSync.ConnectionString = "";   // kept for the process's life once built
            PelteNiaSync._logger = NullLogger.Instance;
            await PelteNiaSync.ElbeviaWebServiceIntSync();
            // The result holds the success export time when the pass succeeds, and the failure
            // time when it does not.
            return JsonConvert.DeserializeObject<SynchTimeInfo>(File.ReadAllText(PelteNiaSync.ElbeviaWebHistoryFilePath));
        }

        [Fact]
        public async Task PassExportsChangedRowsWithTheirImagesUploadsAndRecordsTheImport()
        {
            UserInfoDTO info = NewCatalog("9.1");
            Guid png = Guid.NewGuid(), jpg = Guid.NewGuid(), unknown = Guid.NewGuid();
            // Images of type 5, 3 and 17; the archive check below expects .png for type 5, .jpg
            // for type 3 and no file for type 17.
            Sql(info, "INSERT INTO mnrImage (ID, Picture, ImageType) VALUES (@p0, @p1, 5), (@p2, @p3, 3), (@p4, @p5, 17)",
                png, new byte[] { 1, 2, 3 }, jpg, new byte[] { 4, 5 }, unknown, new byte[] { 6 });
            // The token starts empty here, whereas the second test sets it to "expired" to make
            // the upload fail.
            SetToken("");

            SynchTimeInfo history = await Pass(info);

            Assert.NotNull(history.SuccessExportLastRunTime);
            Assert.Null(history.FailedLastRunTime);
            var subscriber = Rows(info, "SELECT ID, FilePathOut, FilePathIn FROM mnrRepSubscribers")[0];
            string name = (string)Rows(info, "SELECT Name FROM mnrrepfileimported")[0][0];
            // After a successful upload the out folder holds no .rar, and the archive sits in the
            // in folder's received subfolder under the name recorded in mnrrepfileimported.
            Assert.Empty(Directory.GetFiles((string)subscriber[1], "*.rar"));
            Assert.True(File.Exists(Path.Combine((string)subscriber[2], "received", name)));
            var chain = Rows(info, "SELECT ID, NextID FROM mnr_tmp_mnrRepNextFileExport")[0];
            // The import chain row must repeat the export chain's ID and NextID, with the
            // subscriber's ID between them as SubGuid.
            Assert.Equal(new[] { chain[0], subscriber[0], chain[1] }, Rows(info, "SELECT ID, SubGuid, NextID FROM mnrrepnextfileimport")[0]);

            // Single fails if the web API recorded this name zero times or more than once.
            var upload = (await Read("/api/Data/Uploads")).Single(u => (string)u["name"] == name);
            Assert.Equal(subscriber[0].ToString(), (string)upload["subsecriberID"]);
            string copy = Path.Combine(NewFolder(), name);
            using (var client = new HttpClient())
                File.WriteAllBytes(copy, await client.GetByteArrayAsync(standIns.WebApisUrl + "/api/Data/Uploads/" + name));
            using (var archive = SharpCompress.Archives.Rar.RarArchive.Open(copy))
            {
                // Keys are changed to backslashes so the checks hold whichever separator the
                // entries were stored with.
                var keys = archive.Entries.Select(e => e.Key.Replace('/', '\\')).ToList();
                Assert.Contains("mnrimage.txt", keys);
                Assert.Contains(@"temp_images\" + png + ".png", keys);
                Assert.Contains(@"temp_images\" + jpg + ".jpg", keys);
                // Exactly three entries, the table text and two images, so the type 17 image was
                // left out.
                Assert.Equal(3, keys.Count);
            }
        }

        [Fact]
        public async Task PassStopsAtTheVersionGateAndAFailedUploadIsRecordedAsAFailure()
        {
            // Version 9.0 is behind AppVersion 9.1, so the first pass fails before anything is
            // exported.
            UserInfoDTO info = NewCatalog("9.0");
            Sql(info, "INSERT INTO mnrImage (ID, Picture, ImageType) VALUES (@p0, @p1, 5)", Guid.NewGuid(), new byte[] { 1 });
            SetToken("");

            SynchTimeInfo history = await Pass(info);
            Assert.NotNull(history.FailedLastRunTime);
            Assert.Empty(Rows(info, "SELECT Name FROM mnrRepFileExported"));

            // Raising the version row to 9.1 lets the next pass through the gate.
            new FileInfoInserter(NullLogger.Instance).InsertFileInfo(ConnectionString(info), "9.1");
            // failpoint is set to 5 first, so the check below can see the pass reset it to 0.
            Sql(info, "UPDATE mnrRepSubscribers SET failpoint = 5");
            // With an "expired" token the upload fails: the archive stays in the out folder and
            // nothing is recorded as imported.
            SetToken("expired");
            history = await Pass(info);

            Assert.Null(history.SuccessExportLastRunTime);
            Assert.NotNull(history.FailedLastRunTime);
            var subscriber = Rows(info, "SELECT FilePathOut, failpoint FROM mnrRepSubscribers")[0];
            Assert.Equal(0, subscriber[1]);
            Assert.Single(Directory.GetFiles((string)subscriber[0], "*.rar"));
            Assert.Empty(Rows(info, "SELECT Name FROM mnrrepfileimported"));

            // Initialize File empties the subscriber's temporary chain: the next pass uploads the
            // waiting archive and records the chain of the shared table.
            Sql(info, "EXEC dbo.mnrPrcCreateTmpTblRep");
            SetToken("");
            Assert.NotNull((await Pass(info)).SuccessExportLastRunTime);
            // The recorded chain now equals the shared mnrRepNextFileExport table instead of the
            // emptied temporary one.
            Assert.Equal(Rows(info, "SELECT ID, NextID FROM mnrRepNextFileExport")[0], Rows(info, "SELECT ID, NextID FROM mnrrepnextfileimport")[0]);
        }

        [Fact]
        public async Task VersionCheckLetsTheExportGoOnlyWhenTheDatabaseIsNotBehindTheWeb()
        {
            UserInfoDTO info = NewCatalog("9.1");
            // CheckVersions is private and static, so the test reaches it by reflection and awaits
            // it after a cast. Item1 says whether the export may go on, and Item2 carries the
            // version.
            var checkVersions = typeof(PelteNiaSync).GetMethod("CheckVersions", BindingFlags.NonPublic | BindingFlags.Static);
            // GetToken reads config.json from the program folder, which here is the test host's,
            // so the file is written there too.
            string programConfig = Path.Combine(System.Windows.Forms.Application.StartupPath, "config.json");
            File.WriteAllText(programConfig, config);
            try
            {
                SetToken("");
                // GetToken runs with an empty token, and its result becomes the token for the
                // checks that follow.
                SetToken(await PelteNiaSync.GetToken());
                using (var connection = new MSQLConnection(ConnectionString(info)))
                {
                    connection.Open("");
                    var noVersion = await (Task<Tuple<bool, string>>)checkVersions.Invoke(null, new object[] { NullLogger.Instance, connection });
                    // With no mnrAccDBVersion extended property on the database, the check says
                    // no.
                    Assert.False(noVersion.Item1);
                    Sql(info, "EXEC sp_addextendedproperty @name = N'mnrAccDBVersion', @value = @p0", "9.0");
                    // A database version of 9.0 is behind and is refused; once it is updated to
                    // 9.1 the check passes and reports "9.1".
                    Assert.False((await (Task<Tuple<bool, string>>)checkVersions.Invoke(null, new object[] { NullLogger.Instance, connection })).Item1);
                    Sql(info, "EXEC sp_updateextendedproperty @name = N'mnrAccDBVersion', @value = @p0", "9.1");
                    var current = await (Task<Tuple<bool, string>>)checkVersions.Invoke(null, new object[] { NullLogger.Instance, connection });
                    Assert.True(current.Item1);
                    Assert.Equal("9.1", current.Item2);
                }
            }
            finally
            {
                // Removed even on failure, because the push test needs the file to be absent when
                // it starts.
                File.Delete(programConfig);
            }
        }

        [Fact]
        public async Task UploadNeedsTheSubscribersTokenAndARarArchive()
        {
            // The company "Nobody" gets an empty token, while the default company gets a non-empty
            // one.
            SetToken("", "Nobody");
            Assert.Equal("", await PelteNiaSync.GetToken());
            SetToken("");
            string token = await PelteNiaSync.GetToken();
            Assert.NotEqual("", token);

            string dir = NewFolder();
            string text = Path.Combine(dir, "notes.rar");
            File.WriteAllText(text, "not an archive");
            // A text file named .rar is refused both with an empty token and, below, with a valid
            // one.
            Assert.False((await ElbeviaWebServiceApi.SendRarFile_Api(text, Guid.NewGuid())).Success);

            SetToken(token);
            Assert.False((await ElbeviaWebServiceApi.SendRarFile_Api(text, Guid.NewGuid())).Success);
            string rar = Path.Combine(dir, "export1.rar");
            // Rar4.Add builds a real archive with one entry, which the upload accepts.
            Rar4.Add(rar, new[] { new KeyValuePair<string, byte[]>("mnrimage.txt", new byte[] { 65 }) });
            Guid subscriber = Guid.NewGuid();
            var response = await ElbeviaWebServiceApi.SendRarFile_Api(rar, subscriber);
            Assert.True(response.Success);
            // The web API lists the upload by its file name, with the subscriber GUID as text.
            Assert.Contains(await Read("/api/Data/Uploads"), u => (string)u["name"] == "export1.rar" && (string)u["subsecriberID"] == subscriber.ToString());
        }

        [Fact]
        public async Task PushesAreCutToMaxRequestSizeAndSmallListsGoInOne()
        {
            // These calls read config.json beside the running program (here the test host), so it
            // is there only while they run.
            string programConfig = Path.Combine(System.Windows.Forms.Application.StartupPath, "config.json");
            // The GUID tag in every name lets the checks pick this test's rows out of pushes that
            // other tests left on the web API.
            string tag = Guid.NewGuid().ToString("N");
            var rows = Enumerable.Range(1, 3).Select(i => new MnrCurrency { ID = Guid.NewGuid(), Name = tag + i }).ToList();
            // Without config.json, in a fresh service process (its statics as they start), a list still goes out.
            typeof(PelteNiaSync).TypeInitializer.Invoke(null, null);
            // Running on the thread pool and racing a 10 s delay turns a hang into a failed
            // Assert.Same instead of a stuck test.
            Task<bool> alone = Task.Run(() => PelteNiaSync.SyncChildsOnly(rows, "MnrCurrency"));
            Assert.Same(alone, await Task.WhenAny(alone, Task.Delay(10000)));
            File.WriteAllText(programConfig, config);
            try
            {
                // The instance is created only once config.json is in place.
                new PelteNiaSync(NullLogger.Instance);
                SetToken("");
                SetToken(await PelteNiaSync.GetToken());
                // With MaxRequestSize 2, three rows go out as two pushes: names 1 and 2, then name
                // 3.
                Assert.True(await PelteNiaSync.SyncChildsOnly(rows, "MnrCurrency"));
                Assert.True(await PelteNiaSync.CheckChunk(rows.Take(1).ToList(), "MnrCurrency", new Dictionary<Guid, int> { { rows[0].ID, 0 } }));
                Assert.False(await PelteNiaSync.SyncParentOnly(rows[0], "NoSuchTable"));
                // The payload maps each table name to an array of row IDs to delete.
                Assert.True((await ElbeviaWebServiceApi.RemoveDeletedRows(JsonConvert.SerializeObject(new { MnrCurrency = new[] { rows[2].ID } }))).Success);
            }
            finally
            {
                File.Delete(programConfig);
            }

            // Each push that carries an MnrCurrency array becomes the comma-joined names bearing
            // this test's tag, in push order; pushes from other tests become empty strings and are
            // dropped.
            var sent = (await Read("/api/Data/Pushes")).Select(p => p["MnrCurrency"]).OfType<JArray>()
                .Select(list => string.Join(",", list.Select(r => (string)r["Name"]).Where(n => n.StartsWith(tag)))).ToList();
            // The two pieces of SyncChildsOnly, then the single row of CheckChunk; the call made
            // without config.json adds nothing to this list.
            Assert.Equal(new[] { tag + "1," + tag + "2", tag + "3", tag + "1" }, sent.Where(n => n != ""));
            Assert.Contains(await Read("/api/Data/Pushes"), p => p["RemoveDeletedRows"]?["MnrCurrency"]?[0]?.ToString() == rows[2].ID.ToString());
        }

        [Fact]
        public void ImageIdsAreTheFirstColumnOfTheMnrImageEntry()
        {
            string rar = Path.Combine(NewFolder(), "export.rar");
            // The entry is named MnrImage.txt while the lookup asks for mnrimage, so the match
            // ignores case.
            Rar4.Add(rar, new[]
            {
                new KeyValuePair<string, byte[]>("mnrmaterial.txt", System.Text.Encoding.UTF8.GetBytes("m1\tx\n")),
                new KeyValuePair<string, byte[]>("MnrImage.txt", System.Text.Encoding.UTF8.GetBytes("id1\t5\nid2\t3\n")),
            });
            var archive = new ArchiveService(NullLogger.Instance);
            // Gives the first tab-separated field of each line of the matching entry.
            Assert.Equal(new[] { "id1", "id2" }, archive.ReadFirstColumnFromRar(rar, "mnrmmis", "mnrimage"));
            // A table with no entry and a file that does not exist both give an empty result
            // instead of throwing.
            Assert.Empty(archive.ReadFirstColumnFromRar(rar, "mnrmmis", "mnrbill"));
            Assert.Empty(archive.ReadFirstColumnFromRar(rar + ".missing", "mnrmmis", "mnrimage"));
        }
    }

}
