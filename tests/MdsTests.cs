/*
 * Runs the MDS integration service's sync against a catalog of its own for each test, and against
 * the web API that the MdsAddresses class fixture serves over HTTPS on the addresses the MDS code
 * calls. Tests seed the catalog with SQL and queue bills on the web API by posting them, then run
 * MdsServiceIntSync once with a history file path and a settings list whose entry 3 names the
 * catalog. Results come back three ways: MnrToMds lists what was exported, Sql reads imported
 * rows, and History reads the timestamps the sync wrote. The last two tests call
 * MdsIntServiceQuery directly through its static connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ClassLibrary;
using CommonDll;
using MDSIntegration.Models;
using MDSIntegration.ViewModels;
using MDSIntServiceApi;
using MdsIntService;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit creates MdsAddresses once for this class and disposes it after the last test, so one
    /// HTTPS server serves all the tests here.
    /// </summary>
    [Collection("StandIns")]
    public class MdsTests : IClassFixture<MdsTests.MdsAddresses>
    {
        /// <summary>
        /// Runs stubs/WebApis/https-setup.sh and serves the web API stand-in on the HTTPS addresses
        /// that the MDS code names.
        /// </summary>
        public class MdsAddresses : IDisposable
        {
            /// <summary>
            /// The server process is kept so Dispose can end it.
            /// </summary>
            private readonly Process webApis;

            public MdsAddresses()
            {
                string dir = Path.Combine(StandIns.Root, "stubs", "WebApis");
                // The setup script is waited for before the server starts, because the server is
                // handed certificate files from bin/https.
                Process.Start("bash", "\"" + Path.Combine(dir, "https-setup.sh") + "\"").WaitForExit();
                string cert = Path.Combine(dir, "bin", "https", "mds");
                // One server listens on all three HTTPS addresses with a single certificate and
                // key.
                webApis = StandIns.Start(dir, "WebApis.dll", "--urls \"https://localhost:56086;https://localhost:44359;https://mds-dev-api.example:443\""
                    + " --Kestrel:Certificates:Default:Path=\"" + cert + ".crt\" --Kestrel:Certificates:Default:KeyPath=\"" + cert + ".key\"");
                var account = new StringContent("{\"accounts\":{\"mds\":\"secret\"}}", Encoding.UTF8, "application/json");
                // Seeds the mds account with the password the success tests store in
                // mnrDistOptions. The constructor cannot await, so .Result blocks, and a failed
                // status throws and fails the fixture.
                new HttpClient().PostAsync("https://localhost:44359/mds/seed", account).Result.EnsureSuccessStatusCode();
            }

            public void Dispose()
            {
                webApis.Kill();
            }
        }

        private readonly StandIns standIns;
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own "Db" name with eight
        /// hex digits.
        /// </summary>
        private readonly string catalog = "Db" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string history = Path.GetTempFileName();

        public MdsTests(StandIns standIns)
        {
            this.standIns = standIns;
            // GetTempFileName creates the file, so deleting it leaves the sync to start with no
            // history; History then reads only what the sync wrote.
            File.Delete(history);
        }

        private UserInfoDTO Settings()
        {
            var info = new UserInfoDTO();
            // Eight empty settings, then index 3 is replaced with the catalog's setting, while
            // index 0 carries the company name.
            for (int i = 0; i < 8; i++)
                info.SettingInfoList.Add(new JsonSettingInfo());
            info.SettingInfoList[0].FormInfo.CompanyName = "TestCompany";
            info.SettingInfoList[3] = standIns.Setting(catalog);
            return info;
        }

        private object Sql(string sql)
        {
            using (var connection = new SqlConnection(standIns.ConnectionString(catalog)))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                // Returns the first column of the first row, or null when there are no rows; the
                // tests use it for counts and single values.
                return command.ExecuteScalar();
            }
        }

        private static async Task SeedBills(object batch)
        {
            // Posts a batch to the web API's MdsToMnr list, which the sync is then expected to
            // import.
            var body = new StringContent(JsonConvert.SerializeObject(batch), Encoding.UTF8, "application/json");
            (await new HttpClient().PostAsync("https://localhost:44359/api/data/MdsToMnr", body)).EnsureSuccessStatusCode();
        }

        private static object Bill(Guid id, int number)
        {
            // Total is 100 times the number, so bill 2 has a Total of 200.0.
            return new { ID = id, Number = number, Date = DateTime.Today, Total = 100.0 * number, Notes = "bill " + number };
        }

        private SynchTimeInfo History()
        {
            return JsonConvert.DeserializeObject<SynchTimeInfo>(File.ReadAllText(history));
        }

        [Fact]
        public async Task SyncExportsChangedTablesAndImportsBills()
        {
            // The flag 2 row holds the login that the sync uses for MDS.
            Sql("INSERT INTO mnrDistOptions (flag, username, password) VALUES (2, 'mds', 'secret')");
            Sql("INSERT INTO mnrUsers (ID, Number, Name) VALUES (NEWID(), 1, 'Sami')");
            Sql("INSERT INTO mnrUsers (ID, Number, Name) VALUES (NEWID(), 2, 'O''Neil')");
            Sql("INSERT INTO mnrStore (ID, Number, Name) VALUES (NEWID(), 1, 'Main')");
            Guid group = Guid.NewGuid();
            Sql("INSERT INTO mnrGrp (ID, Number, Name) VALUES ('" + group + "', 1, 'Top')");
            // The child group's ParentID points at the top group, which is checked after the sync.
            Sql("INSERT INTO mnrGrp (ID, Number, Name, ParentID) VALUES (NEWID(), 2, 'Child', '" + group + "')");
            Guid bill1 = Guid.NewGuid(), bill2 = Guid.NewGuid();
            // BillDiscList null: a batch without discounts, which AddTotalBill skips.
            await SeedBills(new
            {
                BillList = new[] { Bill(bill1, 1), Bill(bill2, 2) },
                BillItemList = new[] { new { ID = Guid.NewGuid(), mnrBillID = bill1, Number = 1, Qty1 = 3.0, Price = 10.0 } },
                BillDiscList = (object)null,
                LogFileList = new[] { new { ID = Guid.NewGuid(), RecID = bill1, LogTime = DateTime.Now, Notes = "from MDS's app" } }
            });

            await MDSIntServiceSync.MdsServiceIntSync(history, NullLogger.Instance, Settings());

            // Last takes the most recent export the web API recorded, since other tests export as
            // well.
            var exported = (await new MDSServiceApi().MnrToMds(NullLogger.Instance)).Last();
            Assert.Equal(new[] { "Sami", "O'Neil" }, exported.UsersList.Select(u => u.Name));
            Assert.Single(exported.StoreList);
            Assert.Equal(group, exported.GrpList.Single(g => g.Name == "Child").ParentID);
            Assert.Empty(exported.AccList);
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM mnrBill")));
            Assert.Equal(3.0, Convert.ToDouble(Sql("SELECT Qty1 FROM mnrBillItem WHERE mnrBillID = '" + bill1 + "'")));
            Assert.Equal("from MDS's app", Sql("SELECT Notes FROM mnrLogFile"));
            SynchTimeInfo stamps = History();
            Assert.NotNull(stamps.SuccessExportLastRunTime);
            Assert.NotNull(stamps.SuccessImportLastRunTime);
            Assert.Null(stamps.FailedLastRunTime);
        }

        [Fact]
        public async Task RefusedLoginAndBrokenBatchAreRecordedAsFailures()
        {
            // A wrong password in the mnrDistOptions row: MDS refuses the login.
            Sql("INSERT INTO mnrDistOptions (flag, username, password) VALUES (2, 'mds', 'wrong')");
            // Counting exports before the sync lets an equal count afterwards show that nothing
            // was exported.
            int sent = (await new MDSServiceApi().MnrToMds(NullLogger.Instance)).Count;
            Guid bill = Guid.NewGuid();
            await SeedBills(new
            {
                BillList = new[] { Bill(Guid.NewGuid(), 1), Bill(bill, 2), Bill(bill, 3) },
                LogFileList = new[] { new { ID = Guid.NewGuid(), RecID = bill } }
            });
            // A batch of log rows only, two of them with the same ID: none of its rows stays.
            Guid log = Guid.NewGuid();
            await SeedBills(new { LogFileList = new[] { new { ID = log }, new { ID = log }, new { ID = Guid.NewGuid() } } });

            await MDSIntServiceSync.MdsServiceIntSync(history, NullLogger.Instance, Settings());

            Assert.Equal(sent, (await new MDSServiceApi().MnrToMds(NullLogger.Instance)).Count);
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM mnrBill")));
            Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM mnrLogFile")));
            SynchTimeInfo stamps = History();
            Assert.Null(stamps.SuccessExportLastRunTime);
            Assert.Null(stamps.SuccessImportLastRunTime);
            Assert.NotNull(stamps.FailedLastRunTime);
        }

        [Fact]
        public async Task ExportSendsRowsChangedSinceTheLastExportAndImportWaitsForItsInterval()
        {
            Sql("INSERT INTO mnrDistOptions (flag, username, password) VALUES (2, 'mds', 'secret')");
            Sql("INSERT INTO mnrUsers (ID, Number, Name, UpdatedAt) VALUES (NEWID(), 1, 'Old', DATEADD(hour, -1, GETDATE()))");
            Sql("INSERT INTO mnrUsers (ID, Number, Name, UpdatedAt) VALUES (NEWID(), 2, 'Between', DATEADD(minute, -7, GETDATE()))");
            Sql("INSERT INTO mnrUsers (ID, Number, Name, UpdatedAt) VALUES (NEWID(), 3, 'New', GETDATE())");
            DateTime imported = DateTime.Now.AddMinutes(-30);
            // The history says the last export ran 10 minutes ago and the last import 30 minutes
            // ago.
            File.WriteAllText(history, JsonConvert.SerializeObject(new SynchTimeInfo { SuccessExportLastRunTime = DateTime.Now.AddMinutes(-10), SuccessImportLastRunTime = imported }));
            UserInfoDTO info = Settings();
            // Export every 5 minutes, so it is due; import every hour, so it is not.
            info.SettingInfoList[3].FormInfo.ExportSyncInterval = 5;
            info.SettingInfoList[3].FormInfo.ImportTime = 1;
            info.SettingInfoList[3].FormInfo.ImportSyncInterval = 1;

            await MDSIntServiceSync.MdsServiceIntSync(history, NullLogger.Instance, info);

            var exported = (await new MDSServiceApi().MnrToMds(NullLogger.Instance)).Last();
            // Old changed an hour ago, before the last export, and is not sent; Between, changed 7
            // minutes ago, and New are sent.
            Assert.Equal(new[] { "Between", "New" }, exported.UsersList.Select(u => u.Name));
            // The import time is unchanged, so the import did not run.
            Assert.Equal(imported, History().SuccessImportLastRunTime);
        }

        [Fact]
        public async Task ExportOfATableThatCannotBeReadIsRecordedAsAFailure()
        {
            // A database without the account items table that the export reads.
            Sql("INSERT INTO mnrDistOptions (flag, username, password) VALUES (2, 'mds', 'secret')");
            // Dropping the table makes the export's read of account items fail.
            Sql("DROP TABLE mnrAccItem");
            int sent = (await new MDSServiceApi().MnrToMds(NullLogger.Instance)).Count;

            await MDSIntServiceSync.MdsServiceIntSync(history, NullLogger.Instance, Settings());

            Assert.Equal(sent, (await new MDSServiceApi().MnrToMds(NullLogger.Instance)).Count);
            Assert.Null(History().SuccessExportLastRunTime);
            // On a catalog without the MDS tables every table's read gives null, not an empty list.
            MdsIntServiceQuery.connection = new MSQLConnection(standIns.ConnectionString("master"));
            var query = new MdsIntServiceQuery();
            Assert.All(new Func<object>[] { query.GetDistMultiAnswer, query.GetAcc, query.GetAccItem, query.GetQuizVisitAnswer,
                query.GetDistUnitQuiz, query.GetRackPortion, query.GetRackPortionItem, query.GetDistContGrp, query.GetDistTerms,
                query.GetFileInfo, query.GetCurHistory, query.GetFileOption, query.GetUserObject, query.GetUsers, query.GetUserDiscSec,
                query.GetImage, query.GetDistSMS, query.GetGrp, query.GetGrpItem, query.GetCheckAcc, query.GetDistUnitLocation,
                query.GetStore, query.GetMdsversion, query.GetDistPaths }, read => Assert.Null(read()));
        }

        [Fact]
        public void EntryPayAndLogWritersKeepAmountsAndDatesUnderACommaCultureAndReportAFailedInsert()
        {
            var connection = new MSQLConnection(standIns.ConnectionString(catalog));
            // MdsIntServiceQuery keeps its connection and logger in static fields, so they are set
            // before the instance is used.
            MdsIntServiceQuery.connection = connection;
            MdsIntServiceQuery._logger = NullLogger.Instance;
            var query = new MdsIntServiceQuery();
            DateTime date = new DateTime(2024, 5, 18);
            var entry = new MnrEntryItem { ID = Guid.NewGuid(), DeBIT = 12.5, Class = "C1", Date = date };
            var pay = new MnrPay { ID = Guid.NewGuid(), CurrencyVal = 1.5, Date = date, UpdatedAt = date };
            var term = new MnrPayTerm { ID = Guid.NewGuid(), Val = 2.5, UpdatedAt = date };
            var inserts = new Func<MSQLTransaction, bool>[] { t => query.AddEntryItem(entry, t, connection), t => query.AddPay(pay, t, connection), t => query.AddPayTerm(term, t, connection) };
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE formats numbers with a decimal comma, so 12.5 prints as 12,5; the checks at
            // the end show the amounts and dates stored unchanged.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // All three inserts share one transaction, which is committed once all of them
                // report true.
                MSQLTransaction transaction = connection.BeginTransaction();
                Assert.All(inserts, insert => Assert.True(insert(transaction)));
                transaction.Commit();
                Assert.True(query.AddLogFile(new MdsToMnrViewModel { LogFileList = new List<MnrLogFile> { new MnrLogFile { ID = Guid.NewGuid(), LogTime = date } } }));
                // The same rows again break the primary key: the insert is rolled back and its failure reaches the caller.
                Assert.All(inserts, insert => Assert.ThrowsAny<SqlException>(() => insert(connection.BeginTransaction())));
            }
            finally
            {
                // The thread's culture is restored even when a check fails, so later tests on this
                // thread are not affected.
                Thread.CurrentThread.CurrentCulture = culture;
                connection.Close();
            }
            // Sql returns the value boxed, so this equality holds only if the column comes back as
            // a double 12.5.
            Assert.Equal(12.5, Sql("SELECT DeBIT FROM mnrEntryItem"));
            Assert.Equal("C1", Sql("SELECT Class FROM mnrEntryItem"));
            Assert.Equal(date, Sql("SELECT Date FROM mnrEntryItem"));
            Assert.Equal(1.5, Sql("SELECT CurrencyVal FROM mnrPay"));
            Assert.Equal(2.5, Sql("SELECT Val FROM mnrPayTerm"));
            Assert.Equal(date, Sql("SELECT LogTime FROM mnrLogFile"));
        }
    }
}
