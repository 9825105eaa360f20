/*
 * xUnit tests that run FileInfoInserter, DBConnection and the MSQL wrapper classes against the
 * database server reached through the shared StandIns fixture. Each test works in its own catalog,
 * named by NewCatalog, so rows from one test never show in another. The tests cover four
 * behaviours: the version row is replaced, not added; settings-based connections open, time out or
 * throw depending on the flag passed; transactions keep only committed rows; and a wrong password
 * fails both in plain SqlClient and in MSQLConnection.Open.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using ClassLibrary;
using CommonDll;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Classes in the same xUnit collection run one after another and get the same StandIns
    /// instance through the constructor.
    /// </summary>
    [Collection("StandIns")]
    public class DataAccessTests
    {
        private readonly StandIns standIns;

        public DataAccessTests(StandIns standIns)
        {
            this.standIns = standIns;
        }

        private static string NewCatalog()
        {
            // The "N" format gives 32 hex digits without hyphens, so names are "Db" plus eight hex
            // digits, short and valid as identifiers.
            return "Db" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        [Fact]
        public void VersionRowIsReplacedAndChecked()
        {
            string cs = standIns.ConnectionString(NewCatalog());
            var inserter = new FileInfoInserter(NullLogger.Instance);
            // A fresh catalog has no version row yet, so the check is false before the first
            // InsertFileInfo.
            Assert.False(inserter.Check_App_Version(cs, "9.1"));

            // Two inserts in a row; the count below proves the second replaced the first, since
            // only one ELBEVIA_SYNCH row is left.
            inserter.InsertFileInfo(cs, "9.0");
            inserter.InsertFileInfo(cs, "9.1");

            Assert.Equal("9.1", inserter.GetFileInfoVersion(cs));
            Assert.True(inserter.Check_App_Version(cs, "9.1"));
            Assert.False(inserter.Check_App_Version(cs, "9.2"));
            using (var connection = new SqlConnection(cs))
            using (var command = new SqlCommand("SELECT COUNT(*) FROM mnrFileInfo WHERE Type = 'ELBEVIA_SYNCH'", connection))
            {
                connection.Open();
                Assert.Equal(1, (int)command.ExecuteScalar());
            }
        }

        [Fact]
        public void SettingsConnectionOpensAndListsTheCatalogs()
        {
            string catalog = NewCatalog();
            new FileInfoInserter(NullLogger.Instance).InsertFileInfo(standIns.ConnectionString(catalog), "9.1");

            // The catalog is expected to exist on the server once InsertFileInfo has written to
            // it, so it must appear in sys.databases over the flag 3 connection.
            SqlConnection connection = DBConnection.SqlConnection(NullLogger.Instance, 3, standIns.Setting(catalog));
            connection.Open();
            var names = new List<string>();
            using (var reader = new SqlCommand("SELECT Name from sys.databases", connection).ExecuteReader())
            {
                while (reader.Read())
                    names.Add(reader.GetString(0));
            }
            connection.Close();
            Assert.Contains(catalog, names);
        }

        [Fact]
        public void SettingsConnectionFailsRatherThanHandOnAnotherFlags()
        {
            DBConnection.Vertexinstance = null;
            SqlConnection vertex = DBConnection.SqlConnection(NullLogger.Instance, 1, standIns.Setting(NewCatalog()));
            // Flag 1 is expected to give a connection with a 30-second timeout.
            Assert.Equal(30, vertex.ConnectionTimeout);

            var setting = standIns.Setting(NewCatalog());
            // Setting passwords are read as cipher text, as the last test shows with
            // EncryptPlainTextToCipherText; plain "secret" cannot be decoded, so flag 2 must throw
            // FormatException instead of waiting on a login.
            setting.FormInfo.Password = "secret";
            DBConnection.Dttsinstance = null;
            Assert.Throws<FormatException>(() => DBConnection.SqlConnection(NullLogger.Instance, 2, setting));
        }

        [Fact]
        public void TransactionCommitsOrRollsBack()
        {
            string catalog = NewCatalog();
            using (var connection = DBConnection.MSQLConnection(NullLogger.Instance, standIns.Setting(catalog)))
            {
                // Open reports success as a bool; an empty argument is enough here.
                Assert.True(connection.Open(""));
                // First pass inserts "dropped" and rolls back, second inserts "kept" and commits,
                // so exactly one TEST row, "kept", may remain.
                foreach (var commit in new[] { false, true })
                {
                    MSQLTransaction transaction = connection.BeginTransaction();
                    using (var command = new MSQLCommand(connection, "INSERT INTO mnrFileInfo (ID, Value, Type, SysType) VALUES (NEWID(), @Value, 'TEST', 1)", transaction))
                    {
                        command.AddParam("Value", commit ? "kept" : "dropped");
                        Assert.True(command.ExecuteNonQuery());
                    }
                    if (commit)
                        transaction.Commit();
                    else
                        transaction.Rollback();
                }

                using (var command = new MSQLCommand(connection, "SELECT Value FROM mnrFileInfo WHERE Type = 'TEST'"))
                {
                    command.Execute();
                    using (MSQLRecSet rs = command.GetResult())
                    {
                        Assert.True(rs.Read());
                        Assert.Equal("kept", rs.FldAsStr("Value"));
                        Assert.False(rs.Read());
                    }
                }
                connection.Close();
            }
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            // Plain SqlClient throws on a bad login; the MSQLConnection below must report the same
            // failure as false instead.
            var error = Assert.Throws<SqlException>(() => new SqlConnection(standIns.ConnectionString(NewCatalog(), "wrong")).Open());
            Assert.Contains("Login failed", error.Message);

            var setting = standIns.Setting(NewCatalog());
            setting.FormInfo.Password = Cryptography.EncryptPlainTextToCipherText("wrong");
            Assert.False(DBConnection.MSQLConnection(NullLogger.Instance, setting).Open(""));
        }
    }
}
