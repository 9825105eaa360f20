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
            string cs = standIns.ConnectionString("Db" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string sqlDir = Path.Combine(StandIns.Root, "003_RentaRa", "SQL");
            string appDir = Path.Combine(sqlDir, "App", "Replica");
            using (var connection = new SqlConnection(cs))
            {
                connection.Open();
                new SqlCommand("DROP TABLE mnrRepSubscribers", connection).ExecuteNonQuery();
            }

            var executor = new SqlProcedureExecutor(NullLogger.Instance, appDir, cs);
            executor.ProcessTablesOrTriggersFile(Path.Combine(appDir, "Tables.sql"));
            var progress = new ProgressBar();
            await executor.ExecuteAllSqlFilesWithDependencyOrderAsync(progress, new Label(), sqlDir, appDir, 9.1);

            using (var connection = new SqlConnection(cs))
            {
                connection.Open();
                Assert.Equal(0, (int)new SqlCommand("SELECT COUNT(*) FROM mnrRepSubscribers", connection).ExecuteScalar());
            }
            Assert.True(new FileInfoInserter(NullLogger.Instance).Check_App_Version(cs, "9.1"));
        }

        [Fact]
        public void SavedSettingsReadBackWithEachFieldEncryptedOnce()
        {
            const string dir = @"C:\Program Files (x86)\Ralvarex Integration/";
            File.Delete(dir + "Authorize.json");
            var regKey = new RegKey();
            regKey.CreateFile(dir + "Setting.json");
            var stored = regKey.ReadJsonInfo(dir + "Setting.json");
            stored.SettingInfoList[0].FormInfo.CompanyName = "Demo Company";
            stored.SettingInfoList[0].FormInfo.BaseUrl = ClassLibrary.Cryptography.EncryptPlainTextToCipherText(stored.SettingInfoList[0].FormInfo.BaseUrl);
            stored.Authentication.userName = ClassLibrary.Cryptography.EncryptPlainTextToCipherText("manager-user");
            stored.Authentication.password = ClassLibrary.Cryptography.EncryptPlainTextToCipherText(stored.Authentication.password);
            regKey.SaveUserInfo(stored, dir + "Setting.json");

            using (var form = new SettingForm(NullLogger<SettingForm>.Instance))
            {
                MethodInfo load = typeof(SettingForm).GetMethod("SettingForm_Load", BindingFlags.NonPublic | BindingFlags.Instance);
                load.Invoke(form, new object[] { null, EventArgs.Empty });
                form.SaveSettings();
                form.SaveSettings();
            }

            var saved = regKey.ReadJsonInfo(dir + "Setting.json");
            Assert.Equal(8, saved.SettingInfoList.Count);
            Assert.Equal("Demo Company", saved.SettingInfoList[0].FormInfo.CompanyName);
            Assert.Equal("https://subscriptions.example", saved.SettingInfoList[0].FormInfo.BaseUrl);
            Assert.Equal("manager-user", saved.Authentication.userName);
        }

        [Fact]
        public void AnUnreadableSettingsFileIsReportedAndTheWindowStillLoads()
        {
            const string dir = @"C:\Program Files (x86)\Ralvarex Integration/";
            File.WriteAllText(dir + "Setting.json", "");
            using (var form = new SettingForm(NullLogger<SettingForm>.Instance))
            using (ModalCloser())
                typeof(SettingForm).GetMethod("SettingForm_Load", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            new RegKey().CreateFile(dir + "Setting.json");
        }

        private static Timer ModalCloser()
        {
            var closer = new Timer { Interval = 200 };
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
            ElbeviaWebService.JsonSettingInfo.FormInfo.Servername = standIns.SqlServerName;
            foreach (var page in new Tuple<UserControl, int, string>[] { Tuple.Create((UserControl)salla, 1, "Databaserefresh_Click"), Tuple.Create((UserControl)elbevia, 4, "DatabasecomboBox_Click") })
            {
                ClassLibrary.DBConnection.SqlConnection(NullLogger.Instance, page.Item2, standIns.Setting("master"));
                foreach (string password in new[] { "wrong", StandIns.SqlPassword })
                {
                    Field<ComboBox>(page.Item1, "ServerComboBox").Text = standIns.SqlServerName;
                    Field<TextBox>(page.Item1, "textUsername").Text = StandIns.SqlUser;
                    Field<TextBox>(page.Item1, "textPassword").Text = password;
                    var closer = new Timer { Interval = 200 };
                    closer.Tick += (s, e) => { foreach (Form open in Application.OpenForms) if (open.Modal) { open.Close(); break; } };
                    closer.Start();
                    page.Item1.GetType().GetMethod(page.Item3, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page.Item1, new object[] { null, EventArgs.Empty });
                    closer.Dispose();
                    Assert.Equal(password != "wrong", Field<ComboBox>(page.Item1, "DatabasecomboBox").Items.Contains("master"));
                }
            }
            ElbeviaWebService.DatabasesList.Clear();
        }

        private static T Field<T>(object page, string name)
        {
            return (T)page.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
        }

        [Fact]
        public void ScriptsRunAfterTheScriptsWhoseObjectsTheyName()
        {
            string main = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string app = Directory.CreateDirectory(Path.Combine(main, "App")).FullName;
            File.WriteAllText(Path.Combine(main, "a.sql"), "CREATE PROCEDURE [dbo].[mnrPrcUser] AS EXEC mnrPrcBase");
            File.WriteAllText(Path.Combine(app, "b.sql"), "CREATE PROCEDURE dbo.mnrPrcBase AS SELECT 1");
            File.WriteAllText(Path.Combine(app, "Tables.sql"), "CREATE TABLE t (ID int)");

            var order = SqlProcedureExecutor.OrderByDependency(main, app);

            Assert.Equal(new[] { "b.sql", "a.sql" }, order.ConvertAll(Path.GetFileName));
        }
    }
}
