/*
 * Exercises the settings program, loaded under the extern alias settings, against SQL Server
 * instances from the StandIns fixture and from StartServerWithQuotedPassword. Tests drive
 * SettingForm and the integration pages through reflection. They invoke private handlers with a
 * null sender, read private controls with Field, and edit grid cells with Pick and Click.
 * ModalCloser closes the modal dialog that a handler opens, so a test does not block on it.
 * Several pages keep static state (JsonSettingInfo, DatabasesList, Databases_List, DtabasesList,
 * connection fields), so tests set or clear it before use and some clean it up afterwards. The
 * remaining tests run the SQL scripts and check table creation, the version row and script
 * ordering.
 */
extern alias settings;

using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.Logging.Abstractions;
using System.Reflection;
using settings::RentaRa;
using settings::RentaRa.Resources;
using settings::RentaRa.Resources.Services;
using RegKey = settings::ServiceSetting.RegKey;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Shares the fixture and keeps these tests off the service tick tests, since both write
    /// Setting.json in the same folder.
    /// </summary>
    [Collection("StandIns")]
    public class SettingsProgramTests
    {
        private readonly StandIns standIns;

        public SettingsProgramTests(StandIns standIns)
        {
            this.standIns = standIns;
        }

        [Fact]
        public async Task UpgradeSqlFilesCreatesMissingTablesAndWritesTheVersionRow()
        {
            // A new eight-character name on each run keeps this database apart from other runs; it
            // must already hold mnrRepSubscribers, because the table is dropped next.
            string cs = standIns.ConnectionString("Db" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string sqlDir = Path.Combine(StandIns.Root, "003_RentaRa", "SQL");
            string appDir = Path.Combine(sqlDir, "App", "Replica");
            using (var connection = new SqlConnection(cs))
            {
                connection.Open();
                // Dropping the table leaves the upgrade a missing table to create.
                new SqlCommand("DROP TABLE mnrRepSubscribers", connection).ExecuteNonQuery();
            }

            var executor = new SqlProcedureExecutor(NullLogger.Instance, appDir, cs);
            // Tables.sql is processed first, then every script in dependency order for version
            // 9.1.
            executor.ProcessTablesOrTriggersFile(Path.Combine(appDir, "Tables.sql"));
            // The ProgressBar and Label only receive progress and are never shown.
            var progress = new ProgressBar();
            await executor.ExecuteAllSqlFilesWithDependencyOrderAsync(progress, new Label(), sqlDir, appDir, 9.1);

            using (var connection = new SqlConnection(cs))
            {
                connection.Open();
                // COUNT(*) would throw if the table were still missing, so reading 0 shows it was
                // created and left empty.
                Assert.Equal(0, (int)new SqlCommand("SELECT COUNT(*) FROM mnrRepSubscribers", connection).ExecuteScalar());
            }
            // Check_App_Version returning true shows that the run wrote the 9.1 version row.
            Assert.True(new FileInfoInserter(NullLogger.Instance).Check_App_Version(cs, "9.1"));
        }

        [Fact]
        public void SavedSettingsReadBackWithEachFieldEncryptedOnce()
        {
            // This is the same folder the service reads, which is why Authorize.json is removed
            // first.
            const string dir = @"C:\Program Files (x86)\Ralvarex Integration/";
            File.Delete(dir + "Authorize.json");
            var regKey = new RegKey();
            // This RegKey from the settings alias takes no logger, unlike the service's.
            regKey.CreateFile(dir + "Setting.json");
            var stored = regKey.ReadJsonInfo(dir + "Setting.json");
            stored.SettingInfoList[0].FormInfo.CompanyName = "Demo Company";
            // The stored fields are encrypted here as they are on disk, so the form has something
            // to decrypt on load.
            stored.SettingInfoList[0].FormInfo.BaseUrl = ClassLibrary.Cryptography.EncryptPlainTextToCipherText(stored.SettingInfoList[0].FormInfo.BaseUrl);
            stored.Authentication.userName = ClassLibrary.Cryptography.EncryptPlainTextToCipherText("manager-user");
            stored.Authentication.password = ClassLibrary.Cryptography.EncryptPlainTextToCipherText(stored.Authentication.password);
            regKey.SaveUserInfo(stored, dir + "Setting.json");

            using (var form = new SettingForm(NullLogger<SettingForm>.Instance))
            {
                MethodInfo load = typeof(SettingForm).GetMethod("SettingForm_Load", BindingFlags.NonPublic | BindingFlags.Instance);
                // Called as the Load event would call it, with a null sender.
                load.Invoke(form, new object[] { null, EventArgs.Empty });
                // Saving twice checks that a second save does not encrypt the stored values again;
                // after both saves, reading back still gives plain text.
                form.SaveSettings();
                form.SaveSettings();
            }

            var saved = regKey.ReadJsonInfo(dir + "Setting.json");
            // After the form has saved, the file holds 8 entries.
            Assert.Equal(8, saved.SettingInfoList.Count);
            Assert.Equal("Demo Company", saved.SettingInfoList[0].FormInfo.CompanyName);
            // BaseUrl keeps the default written by CreateFile, in plain text after reading.
            Assert.Equal("https://subscriptions.example", saved.SettingInfoList[0].FormInfo.BaseUrl);
            Assert.Equal("manager-user", saved.Authentication.userName);
        }

        [Fact]
        public void AnUnreadableSettingsFileIsReportedAndTheWindowStillLoads()
        {
            const string dir = @"C:\Program Files (x86)\Ralvarex Integration/";
            // An empty file cannot be parsed as JSON; the load handler must report this through a
            // dialog, which ModalCloser closes, and return without throwing, since Invoke would
            // rethrow.
            File.WriteAllText(dir + "Setting.json", "");
            using (var form = new SettingForm(NullLogger<SettingForm>.Instance))
            using (ModalCloser())
                typeof(SettingForm).GetMethod("SettingForm_Load", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            // Rewrites a valid default file so later tests can read it.
            new RegKey().CreateFile(dir + "Setting.json");
        }

        [Fact]
        public void PagesSavedWithABadIntervalKeepTheLastIntervalAndTheOtherValues()
        {
            // The same entry, with every interval set to 5 and a 10:30 start, is loaded into three
            // pages.
            var entry = new ClassLibrary.JsonSettingInfo();
            entry.FormInfo.Servername = standIns.SqlServerName;
            entry.FormInfo.DbSql = "ErpA";
            entry.FormInfo.Password = ClassLibrary.Cryptography.EncryptPlainTextToCipherText("pw");
            entry.FormInfo.ConnectionType = true;
            entry.FormInfo.ExportSyncInterval = entry.FormInfo.ImportSyncInterval = entry.FormInfo.AccDetermined = 5;
            entry.FormInfo.ExportStartTime = entry.FormInfo.ImportStartTime = "10:30:00";
            // A random path in the temp folder that is never created, so the pages find no
            // history.
            string history = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
            var vertex = new VertexService(NullLogger.Instance);
            vertex.LoadVertexPage(NullLogger.Instance, entry, history);
            var dtts = new DTTSService(NullLogger.Instance);
            dtts.UserInfoobj = new ClassLibrary.UserInfoDTO();
            // LoadDTTSPage takes no entry, so the page reads it from UserInfoobj, where it is the
            // third item.
            dtts.UserInfoobj.SettingInfoList.AddRange(new[] { new ClassLibrary.JsonSettingInfo(), new ClassLibrary.JsonSettingInfo(), entry });
            dtts.LoadDTTSPage(NullLogger.Instance, history);
            var elbevia = new ElbeviaWebService(NullLogger.Instance);
            // The Elbevia page is configured through static fields, and these stay set for later
            // tests.
            ElbeviaWebService.JsonSettingInfo = entry;
            ElbeviaWebService.ElbeviaWebHistoryFilePath = history;
            elbevia.LoadElbeviaWebPage();
            // One interval box on each page is blanked; on save, that field must keep the loaded
            // 5.
            Field<TextBox>(vertex, "textSyncImport").Text = Field<TextBox>(dtts, "textAccDetermined").Text = Field<TextBox>(elbevia, "textSyncExport").Text = "";
            foreach (UserControl page in new UserControl[] { vertex, dtts, elbevia })
                Field<DateTimePicker>(page, "ExportStartTime").Value = DateTime.Today.AddHours(11.75);
            var pages = new[] { vertex.SaveVertexPage(), dtts.SaveDTTSPage(), elbevia.SaveElbeviaWebPage() };
            foreach (var saved in pages)
            {
                Assert.Equal(5, saved.FormInfo.ExportSyncInterval);
                Assert.Equal("11:45:00", saved.FormInfo.ExportStartTime);
                Assert.True(saved.FormInfo.ConnectionType);
            }
            Assert.Equal(5, pages[0].FormInfo.ImportSyncInterval);
            Assert.Equal(5, pages[1].FormInfo.AccDetermined);

            // A good save, then the database list (asked of master) and the database picked again,
            // then a bad save.
            Field<TextBox>(vertex, "textSyncImport").Text = Field<TextBox>(dtts, "textAccDetermined").Text = "7";
            // Each tuple holds a page, its save method and the name of its private
            // database-refresh handler; the handler names differ between the two pages.
            foreach (var page in new Tuple<UserControl, Func<ClassLibrary.JsonSettingInfo>, string>[] { Tuple.Create((UserControl)vertex, (Func<ClassLibrary.JsonSettingInfo>)vertex.SaveVertexPage, "Databaserefresh_Click_1"), Tuple.Create((UserControl)dtts, (Func<ClassLibrary.JsonSettingInfo>)dtts.SaveDTTSPage, "Databaserefresh_Click") })
            {
                Field<TextBox>(page.Item1, "textSyncExport").Text = "7";
                // A valid "7" saves as 7 and becomes the last good interval.
                Assert.Equal(7, page.Item2().FormInfo.ExportSyncInterval);
                // The refresh lists databases from master and opens a dialog that the closer
                // dismisses; ErpA is then picked again.
                using (ModalCloser())
                    page.Item1.GetType().GetMethod(page.Item3, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page.Item1, new object[] { null, EventArgs.Empty });
                Field<ComboBox>(page.Item1, "DatabasecomboBox").Text = "ErpA";
                // "seven" does not parse, so the save must fall back to the 7 from the previous
                // good save, not the 5 from loading.
                Field<TextBox>(page.Item1, "textSyncExport").Text = "seven";
                var kept = page.Item2();
                Assert.Equal(7, kept.FormInfo.ExportSyncInterval);
                Assert.Equal("ErpA", kept.FormInfo.DbSql);
            }
        }

        [Fact]
        public void VertexRefreshShowsTheLaterOfTheImportAndExportSuccesses()
        {
            // GetTempFileName creates an empty file, which is then overwritten with the history
            // JSON.
            string history = Path.GetTempFileName();
            var imported = new DateTime(2025, 1, 3, 9, 0, 0);
            // The export success is two days before the import success and the failure one day
            // before it, so the import time is the latest success; the failure time does not count
            // even though it is later than the export.
            File.WriteAllText(history, Newtonsoft.Json.JsonConvert.SerializeObject(new ClassLibrary.SynchTimeInfo { SuccessExportLastRunTime = imported.AddDays(-2), FailedLastRunTime = imported.AddDays(-1), SuccessImportLastRunTime = imported }));
            var vertex = new VertexService(NullLogger.Instance);
            vertex.LoadVertexPage(NullLogger.Instance, new ClassLibrary.JsonSettingInfo(), history);
            vertex.Refreshbutton_Click();
            // Both sides use ToString, so the comparison holds under any culture.
            Assert.Equal(imported.ToString(), Field<Label>(vertex, "ServiceDate").Text);
        }

        [Fact]
        public void ElbeviaWebPageKeepsItsServerAndDatabaseAndReportsEveryFailedTest()
        {
            var entry = new ClassLibrary.JsonSettingInfo();
            entry.FormInfo.Servername = standIns.SqlServerName;
            entry.FormInfo.DbSql = "ErpA";
            entry.FormInfo.Username = StandIns.SqlUser;
            entry.FormInfo.Password = ClassLibrary.Cryptography.EncryptPlainTextToCipherText(StandIns.SqlPassword);
            entry.FormInfo.ConnectionType = true;
            var page = new ElbeviaWebService(NullLogger.Instance);
            ElbeviaWebService.JsonSettingInfo = entry;
            ElbeviaWebService.ElbeviaWebHistoryFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
            page.LoadElbeviaWebPage();
            // Loading must put the entry's server and database into the combos.
            Assert.Equal(standIns.SqlServerName, Field<ComboBox>(page, "ServerComboBox").Text);
            Assert.Equal("ErpA", Field<ComboBox>(page, "DatabasecomboBox").Text);

            // ConnectionType is unchecked, and the test runs first with the real password, then
            // with a wrong one that holds a quote.
            Field<CheckBox>(page, "ConnectionType").Checked = false;
            MethodInfo test = typeof(ElbeviaWebService).GetMethod("TestConnect_Click", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (string password in new[] { StandIns.SqlPassword, "it's" })
            {
                Field<TextBox>(page, "textPassword").Text = password;
                using (ModalCloser())
                    test.Invoke(page, new object[] { null, EventArgs.Empty });
                // After both the passing and the failing test, the stored database stays ErpA and
                // no "Loading data..." window is left showing.
                Assert.Equal("ErpA", ElbeviaWebService.JsonSettingInfo.FormInfo.DbSql);
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Visible && f.Text == "Loading data...");
            }
        }

        /// <summary>
        /// This is the Windows Forms Timer, whose ticks run on the UI thread whenever messages are
        /// pumped, as they are while a modal dialog is open. Every 200 ms it closes one modal form;
        /// the caller disposes it to stop it.
        /// </summary>
        private static Timer ModalCloser()
        {
            var closer = new Timer { Interval = 200 };
            // The loop stops after one close, so it does not keep going over OpenForms after the
            // close has changed it.
            closer.Tick += (s, e) => { foreach (Form open in Application.OpenForms) if (open.Modal) { open.Close(); break; } };
            closer.Start();
            return closer;
        }

        [Fact]
        public void DatabaseListsConnectWithTheLoginOnThePage()
        {
            // Salla's list asks for flag 1's cached connection, ElbeviaWeb's for flag 4's; another
            // page has left each cached with the right password.
            var salla = new SallaService(NullLogger.Instance);
            var elbevia = new ElbeviaWebService(NullLogger.Instance);
            // The Elbevia page reads its server from this static entry.
            ElbeviaWebService.JsonSettingInfo.FormInfo.Servername = standIns.SqlServerName;
            foreach (var page in new Tuple<UserControl, int, string>[] { Tuple.Create((UserControl)salla, 1, "Databaserefresh_Click"), Tuple.Create((UserControl)elbevia, 4, "DatabasecomboBox_Click") })
            {
                // Caches a master connection for the page's flag before the page's own login is
                // tried.
                ClassLibrary.DBConnection.SqlConnection(NullLogger.Instance, page.Item2, standIns.Setting("master"));
                foreach (string password in new[] { "wrong", StandIns.SqlPassword })
                {
                    Field<ComboBox>(page.Item1, "ServerComboBox").Text = standIns.SqlServerName;
                    Field<TextBox>(page.Item1, "textUsername").Text = StandIns.SqlUser;
                    Field<TextBox>(page.Item1, "textPassword").Text = password;
                    var closer = ModalCloser();
                    page.Item1.GetType().GetMethod(page.Item3, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page.Item1, new object[] { null, EventArgs.Empty });
                    closer.Dispose();
                    // master appears only with the right password, so the list is built from the
                    // typed login.
                    Assert.Equal(password != "wrong", Field<ComboBox>(page.Item1, "DatabasecomboBox").Items.Contains("master"));
                }
            }
            // Empties the static list so later tests start without these names.
            ElbeviaWebService.DatabasesList.Clear();
        }

        private static T Field<T>(object page, string name)
        {
            // GetField returns null for an unknown name, so a mistyped control name fails here
            // with a NullReferenceException.
            return (T)page.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
        }

        [Fact]
        public void ScriptsRunAfterTheScriptsWhoseObjectsTheyName()
        {
            string main = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string app = Directory.CreateDirectory(Path.Combine(main, "App")).FullName;
            // a.sql, in the main folder, calls mnrPrcBase without a schema or brackets, and b.sql
            // in App creates it as dbo.mnrPrcBase; the order must still put b.sql first.
            // Tables.sql is expected to be left out of the order.
            File.WriteAllText(Path.Combine(main, "a.sql"), "CREATE PROCEDURE [dbo].[mnrPrcUser] AS EXEC mnrPrcBase");
            File.WriteAllText(Path.Combine(app, "b.sql"), "CREATE PROCEDURE dbo.mnrPrcBase AS SELECT 1");
            File.WriteAllText(Path.Combine(app, "Tables.sql"), "CREATE TABLE t (ID int)");

            var order = SqlProcedureExecutor.OrderByDependency(main, app);

            // Only file names are compared, so the folder paths do not matter.
            Assert.Equal(new[] { "b.sql", "a.sql" }, order.ConvertAll(Path.GetFileName));
        }

        [Fact]
        public void SaudiDatabaseGridEditsTheEntryOfTheRowPicked()
        {
            // SaudiB has no file name, so loading gives it no row.
            int port = StandIns.FreePort();
            var server = StartServerWithQuotedPassword(port);
            var closer = ModalCloser();
            try
            {
                // Every database gets the DBType property, and all but SaudiB also get
                // mnrAccDBName, which names its file.
                foreach (string name in new[] { "SaudiA", "SaudiB", "SaudiC", "SaudiD" })
                    using (var connection = new SqlConnection(new SqlConnectionStringBuilder { DataSource = "127.0.0.1," + port, InitialCatalog = name, UserID = "sa", Password = "Pa;ss'1" }.ConnectionString))
                    {
                        connection.Open();
                        new SqlCommand("EXEC sp_addextendedproperty @name = N'DBType', @value = N'mnraccdb'", connection).ExecuteNonQuery();
                        if (name != "SaudiB")
                            new SqlCommand("EXEC sp_addextendedproperty @name = N'mnrAccDBName', @value = N'File" + name + "'", connection).ExecuteNonQuery();
                    }
                var setting = new ClassLibrary.JsonSettingInfo();
                setting.FormInfo.Servername = "127.0.0.1," + port;
                setting.FormInfo.Username = "sa";
                setting.FormInfo.Password = ClassLibrary.Cryptography.EncryptPlainTextToCipherText("Pa;ss'1");
                // SaudiB comes first in the saved list, and SaudiA has a file name.
                setting.FormInfo.DatabaseList.Add(new ClassLibrary.Database { DatabaseName = "SaudiB", FileName = "" });
                setting.FormInfo.DatabaseList.Add(new ClassLibrary.Database { DatabaseName = "SaudiA", FileName = "FileSaudiA" });
                var page = new SaudiService(NullLogger.Instance);
                using (var form = new Form())
                {
                    // Hosting the page in a shown form gives the grid a window for its editing
                    // controls.
                    form.Controls.Add(page);
                    form.Show();
                    // Loaded again, as a second "check" does.
                    page.LoadSaudiPage(NullLogger.Instance, setting, Path.GetTempFileName());
                    page.LoadSaudiPage(NullLogger.Instance, setting, Path.GetTempFileName());
                    var grid = Field<DataGridView>(page, "dataGridView1");
                    // Loading twice still gives one row, so a second load does not add SaudiA's
                    // row again.
                    Assert.Equal(1, grid.Rows.Count);
                    // Clearing the cached names makes the cell click fetch them again, which lets
                    // the connection timeout be checked.
                    SaudiService.DtabasesList.Clear();
                    Click(page, "dataGridView1_CellClick", 0, 0);
                    Assert.Equal(30, new SqlConnectionStringBuilder((string)typeof(SaudiService).GetField("connectionString", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).ConnectTimeout);

                    // The only row, SaudiA's, is changed: SaudiB stays.
                    Pick(grid, 0, "SaudiC");
                    // Row 0 maps to SaudiA, the second list item, which is replaced in place;
                    // SaudiB keeps first place.
                    Assert.Equal(new[] { "SaudiB", "SaudiC" }, SaudiService.Databases_List.ConvertAll(d => d.DatabaseName));

                    // Two new rows, the lower one picked first.
                    page.GetType().GetMethod("AddNewRow_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, EventArgs.Empty });
                    page.GetType().GetMethod("AddNewRow_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, EventArgs.Empty });
                    Pick(grid, 2, "SaudiA");
                    Pick(grid, 1, "SaudiD");
                    // New rows are added to the list in the order they are picked, not in row
                    // order.
                    Assert.Equal(new[] { "SaudiB", "SaudiC", "SaudiA", "SaudiD" }, SaudiService.Databases_List.ConvertAll(d => d.DatabaseName));

                    // A new row given a database another row has is dropped.
                    page.GetType().GetMethod("AddNewRow_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, EventArgs.Empty });
                    Pick(grid, 3, "SaudiA");
                    // Lets the removal of the duplicate row run before the counts are checked.
                    Application.DoEvents();
                    Assert.Equal(3, grid.Rows.Count);
                    Assert.Equal(4, SaudiService.Databases_List.Count);
                }
            }
            finally
            {
                closer.Dispose();
                server.Kill();
                // Drops the connection strings this page registered in the shared notifier, so
                // other tests do not see them.
                ConnectionStringNotifier.Instance.ConnectionStrings.RemoveAll(cs => cs.ServiceName == "SaudiService");
            }
        }

        [Fact]
        public void SyrianDatabaseGridKeepsTheListInStepWithItsRows()
        {
            int port = StandIns.FreePort();
            var server = StartServerWithQuotedPassword(port);
            var closer = ModalCloser();
            try
            {
                // OnlyOnB exists only on this server, which the check at the end relies on.
                using (var connection = new SqlConnection(new SqlConnectionStringBuilder { DataSource = "127.0.0.1," + port, InitialCatalog = "OnlyOnB", UserID = "sa", Password = "Pa;ss'1" }.ConnectionString))
                    connection.Open();
                var setting = new ClassLibrary.JsonSettingInfo();
                setting.FormInfo.Servername = "127.0.0.1," + port;
                setting.FormInfo.Username = "sa";
                setting.FormInfo.Password = ClassLibrary.Cryptography.EncryptPlainTextToCipherText("Pa;ss'1");
                var page = new SyrianService(NullLogger.Instance);
                using (var form = new Form())
                {
                    form.Controls.Add(page);
                    form.Show();
                    page.LoadSyrianPage(NullLogger.Instance, setting, Path.GetTempFileName());
                    var grid = Field<DataGridView>(page, "dataGridView1");
                    SyrianService.DtabasesList.Clear();
                    page.GetType().GetMethod("AddNewRow_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, EventArgs.Empty });
                    Click(page, "dataGridView1_CellClick", 0, 0);
                    // The connection used to list the names is expected to have a 30-second
                    // timeout.
                    Assert.Equal(30, ((SqlConnection)typeof(SyrianService).GetField("connection", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).ConnectionTimeout);

                    // A changed pick replaces the row's database; the trash removes it.
                    Pick(grid, 0, "OnlyOnB");
                    Pick(grid, 0, "master");
                    // The second pick replaces the first, so the list holds master only.
                    Assert.Equal(new[] { "master" }, SyrianService.Databases_List.ConvertAll(d => d.DatabaseName));
                    // A click on the Action column of row 0 is the trash that removes that row's
                    // database.
                    Click(page, "dataGridView1_CellContentClick", grid.Columns["Action"].Index, 0);
                    Assert.Empty(SyrianService.Databases_List);

                    // Another server's names replace the first server's.
                    Field<ComboBox>(page, "ServerComboBox").Text = standIns.SqlServerName;
                    Field<TextBox>(page, "textPassword").Text = StandIns.SqlPassword;
                    Field<CheckBox>(page, "ConnectionType").Checked = true;
                    Field<CheckBox>(page, "ConnectionType").Checked = false;
                    page.GetType().GetMethod("AddNewRow_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, EventArgs.Empty });
                    // After the server, the password and ConnectionType are changed, a new row's
                    // click must list the fixture server's names: master is present and OnlyOnB is
                    // gone.
                    Click(page, "dataGridView1_CellClick", 0, 0);
                    var names = ((DataGridViewComboBoxColumn)grid.Columns["DataBase"]).Items;
                    Assert.True(names.Contains("master"));
                    Assert.False(names.Contains("OnlyOnB"));
                }
            }
            finally
            {
                closer.Dispose();
                server.Kill();
            }
        }

        [Fact]
        public void SavingWithABadIntervalKeepsThePageSettings()
        {
            var setting = new ClassLibrary.JsonSettingInfo();
            setting.FormInfo.ExportSyncInterval = 15;
            setting.FormInfo.ExportStartTime = "08:30:00";
            setting.FormInfo.ConnectionType = true;
            setting.FormInfo.DatabaseList.Add(new ClassLibrary.Database { DatabaseName = "Shop", FileName = "ShopFile" });
            var saudi = new SaudiService(NullLogger.Instance);
            var syrian = new SyrianService(NullLogger.Instance);
            saudi.LoadSaudiPage(NullLogger.Instance, setting, Path.GetTempFileName());
            syrian.LoadSyrianPage(NullLogger.Instance, setting, Path.GetTempFileName());
            // One page gets a non-numeric interval and the other an empty one; both saves must
            // keep 15, the start time, ConnectionType and the database list.
            Field<TextBox>(saudi, "textSyncExport").Text = "ten";
            Field<TextBox>(syrian, "textSyncExport").Text = "";

            foreach (var saved in new[] { saudi.SaveSaudiPage(), syrian.SaveSyrianPage() })
            {
                Assert.Equal(15, saved.FormInfo.ExportSyncInterval);
                Assert.Equal("08:30:00", saved.FormInfo.ExportStartTime);
                Assert.True(saved.FormInfo.ConnectionType);
                Assert.Equal("Shop", saved.FormInfo.DatabaseList[0].DatabaseName);
            }
        }

        /// <summary>
        /// A second SQL Server stand-in, whose login password holds a quote and a semicolon.
        /// </summary>
        private static System.Diagnostics.Process StartServerWithQuotedPassword(int port)
        {
            // A new data folder each time keeps this server's databases apart; the password's
            // semicolon and quote show whether the connection strings quote it correctly.
            string data = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));
            return StandIns.Start(Path.Combine(StandIns.Root, "stubs", "SqlServer"), "SqlServer.dll", "--port " + port + " --data \"" + data + "\" --user sa --password \"Pa;ss'1\"");
        }

        /// <summary>
        /// Picks a database in a row's DataBase cell as the user does, through the editing combo.
        /// </summary>
        private static void Pick(DataGridView grid, int row, string name)
        {
            // BeginEdit(true) creates the combo editing control, and EndEdit commits the chosen
            // item to the cell.
            grid.CurrentCell = grid.Rows[row].Cells["DataBase"];
            grid.BeginEdit(true);
            ((ComboBox)grid.EditingControl).SelectedItem = name;
            grid.EndEdit();
        }

        private static void Click(UserControl page, string handler, int column, int row)
        {
            // Invokes a private grid handler with a null sender and cell arguments (column, row).
            page.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, new DataGridViewCellEventArgs(column, row) });
        }
    }
}
