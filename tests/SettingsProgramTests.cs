extern alias settings;

using System;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.Logging.Abstractions;
using settings::RentaRa.Resources.Services;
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
