/*
 * Runs SyrianIntServiceSync_Stage2.SyrianServiceIntSync end to end against the SQL and web
 * processes that the StandIns fixture starts. Each test instance gets its own random catalog name,
 * tax number and history file path. The constructor seeds the company and e-invoice rows in
 * mnrFileInfo, with the e-invoice URL pointing at the web process, plus one currency, customer and
 * material. Bill then adds bills that have one item and optional tax rows. After a sync pass the
 * tests read mnrBillIntegration and mnrBill through Rows, and read the history file as
 * SynchTimeInfo JSON.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using ClassLibrary;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using SyrianIntService_Stage2;
using Xunit;

namespace Tests
{
    [Collection("StandIns")]
    public class SyrianTests
    {
        private readonly StandIns standIns;
        /// <summary>
        /// xUnit builds one instance per test, so every test writes into a catalog name that no
        /// other test uses.
        /// </summary>
        private readonly string catalog = "Syr" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Goes into EINVOICE_SENDERVKN and is expected again at the start of the stored QR text.
        /// </summary>
        private readonly string taxNumber = "TAX" + Guid.NewGuid().ToString("N").Substring(0, 6);
        /// <summary>
        /// GetTempFileName creates the file; the constructor deletes it so that the first pass
        /// finds no history.
        /// </summary>
        private readonly string history = Path.GetTempFileName();
        private readonly Guid currency = Guid.NewGuid(), customer = Guid.NewGuid(), material = Guid.NewGuid();

        public SyrianTests(StandIns standIns)
        {
            this.standIns = standIns;
            File.Delete(history);
            // The sync start date of 2024-01-01 is why the first test's bill dated 2023 never gets
            // an integration row.
            Exec("INSERT INTO mnrFileInfo (Type, Value, SysType) VALUES ('COMPANY_NAME', 'Shop', 0), ('EINVOICE_ACCOUNT', 'acc', 1), ('EINVOICE_PASSWORD', 'pw', 1), " +
                 "('EINVOICE_URL', @url, 1), ('EINVOICE_SENDERVKN', @tax, 1), ('EINVOICE_DATESTARTSYNC', '2024-01-01', 1)", ("url", standIns.WebApisUrl), ("tax", taxNumber));
            Exec("INSERT INTO mnrCurrency (ID, ISOCode) VALUES (@id, 'SYP')", ("id", currency));
            Exec("INSERT INTO mnrCust (ID, Name, RegistrationNum, CustType) VALUES (@id, 'Buyer', 'R-1', 1)", ("id", customer));
            Exec("INSERT INTO mnrMaterial (ID, NewCode) VALUES (@id, 'M-1')", ("id", material));
        }

        private void Exec(string sql, params (string name, object value)[] args)
        {
            using (var connection = new SqlConnection(standIns.ConnectionString(catalog)))
            using (var command = new SqlCommand(sql, connection))
            {
                foreach (var (name, value) in args)
                    command.Parameters.AddWithValue("@" + name, value ?? DBNull.Value);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        private List<object[]> Rows(string sql)
        {
            var rows = new List<object[]>();
            using (var connection = new SqlConnection(standIns.ConnectionString(catalog)))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        // GetValues fills the array in column order, and NULL columns come back as
                        // DBNull.Value, which the tests compare against directly.
                        reader.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        /// <summary>
        /// type is the BillType, for which the first test uses 1 for a sale, 2 for an expense and 5
        /// for a return; qty is the single item's Qty1, and each entry in taxes becomes one
        /// mnrBillTax row coded T0, T1 and so on.
        /// </summary>
        private Guid Bill(int type, double number, DateTime date, double total, double qty, object linkId = null, string qrCode = "", params double[] taxes)
        {
            Guid id = Guid.NewGuid();
            // Date is written to both Date and TimeIn; PayType, ExpenseType, currency and customer
            // are the same for every bill.
            Exec("INSERT INTO mnrBill (ID, Number, BillType, Date, TimeIn, TotalItem, PayType, ExpenseType, LinkID, QrCode, CurrencyID, CustID) " +
                 "VALUES (@id, @number, @type, @date, @date, @total, 1, 'rent', @link, @qr, @cur, @cust)",
                 ("id", id), ("number", number), ("type", type), ("date", date), ("total", total), ("link", linkId), ("qr", qrCode), ("cur", currency), ("cust", customer));
            Exec("INSERT INTO mnrBillItem (mnrBillID, MatID, Qty1, SourceName, SourceCode) VALUES (@id, @mat, @qty, 'store', 'S1')", ("id", id), ("mat", material), ("qty", qty));
            for (int i = 0; i < taxes.Length; i++)
                Exec("INSERT INTO mnrBillTax (BillID, TaxCode, Value) VALUES (@id, @code, @value)", ("id", id), ("code", "T" + i), ("value", taxes[i]));
            return id;
        }

        /// <summary>The settings entry as the settings page saves it: the database in the list, DbSql unset.</summary>
        private JsonSettingInfo Setting(int interval = 0)
        {
            // DbSql here is master, and the test catalog appears only in DatabaseList; interval
            // sets ExportSyncInterval, and the second test passes 60 so that a pass right after
            // the previous one is not due.
            JsonSettingInfo setting = standIns.Setting("master");
            setting.FormInfo.DatabaseList.Add(new Database { DatabaseName = catalog });
            setting.FormInfo.ExportSyncInterval = interval;
            return setting;
        }

        private object[] Integration(Guid bill)
        {
            // The columns are indexed as the tests use them: 0 Status, 1 Response, 2
            // BillApiResponse, 3 SystemFlag, 4 Number. Assert.Single also checks that a bill never
            // has two integration rows.
            var rows = Rows("SELECT Status, Response, BillApiResponse, SystemFlag, Number FROM mnrBillIntegration WHERE BillID = '" + bill + "'");
            Assert.Single(rows);
            return rows[0];
        }

        [Fact]
        public async System.Threading.Tasks.Task BillsAreSentAndTheirNumbersAndQrTextStored()
        {
            var day = new DateTime(2025, 3, 1, 10, 0, 0);
            // Four taxes make two rows; a QrCode that is no GUID is ignored and the bill ID is the code.
            Guid sale = Bill(1, 101, day, 1000, 2, null, "not-a-guid", 10, 20, 30, 40);
            // An expense sends no taxes, also on its repeated rows (these would exceed its value).
            Guid expense = Bill(2, 102, day.AddHours(1), 50, 1, null, "", 1, 2, 3, 400);
            // Quantity 0 makes the bill the one that gets rejected; its Response is expected to
            // name the material code M-1.
            Guid wrong = Bill(1, 103, day.AddHours(2), 10, 0);
            // The return points at the sale through LinkID, and its stored QR text ends with the
            // sale's ID.
            Guid returned = Bill(5, 104, day.AddHours(3), 100, 1, sale);
            Guid old = Bill(1, 100, new DateTime(2023, 1, 1), 10, 1);

            // A true result marks a successful pass and goes with SuccessExportLastRunTime being
            // written to the history file.
            Assert.True(await SyrianIntServiceSync_Stage2.SyrianServiceIntSync(history, NullLogger.Instance, Setting()));

            Assert.Equal(1, Integration(sale)[0]);
            Assert.Equal(1, Integration(expense)[0]);
            Assert.Equal(1, Integration(returned)[0]);
            object[] rejected = Integration(wrong);
            Assert.Equal(0, rejected[0]);
            Assert.Contains("M-1", (string)rejected[1]);
            Assert.Equal(4, Integration(sale)[3]);
            Assert.Empty(Rows("SELECT ID FROM mnrBillIntegration WHERE BillID = '" + old + "'"));

            // EFaturaNumber holds the QR text, for example "#" + taxNumber +
            // "_Shop_001#101_…_1000_SYP_#" + sale + "#": company name, bill number 101, total
            // 1000, currency code, then the bill ID, because the QrCode value is not a GUID.
            string qr = (string)Rows("SELECT EFaturaNumber FROM mnrBill WHERE ID = '" + sale + "'")[0][0];
            Assert.StartsWith("#" + taxNumber + "_Shop_001#101_", qr);
            Assert.EndsWith("_1000_SYP_#" + sale + "#", qr);
            // The API's answer stored for the sale is exactly ten digits.
            Assert.Matches("^[0-9]{10}$", (string)Integration(sale)[2]);
            Assert.EndsWith("#" + sale + "#", (string)Rows("SELECT EFaturaNumber FROM mnrBill WHERE ID = '" + returned + "'")[0][0]);
            // The rejected bill gets no QR text, so the column stays NULL.
            Assert.Equal(DBNull.Value, Rows("SELECT EFaturaNumber FROM mnrBill WHERE ID = '" + wrong + "'")[0][0]);
            Assert.NotNull(JsonConvert.DeserializeObject<SynchTimeInfo>(File.ReadAllText(history)).SuccessExportLastRunTime);
        }

        [Fact]
        public async System.Threading.Tasks.Task ARejectedBillIsSentAgainOnlyWhenThePassIsDue()
        {
            Guid wrong = Bill(1, 109, new DateTime(2025, 3, 1), 10, 0);
            await SyrianIntServiceSync_Stage2.SyrianServiceIntSync(history, NullLogger.Instance, Setting());
            // Number is remembered so the later resend can be checked against it.
            int number = (int)Integration(wrong)[4];
            // A quantity of 3 makes the bill acceptable on its next send.
            Exec("UPDATE mnrBillItem SET Qty1 = 3 WHERE mnrBillID = @id", ("id", wrong));

            // Within the hour after the last pass nothing is sent.
            await SyrianIntServiceSync_Stage2.SyrianServiceIntSync(history, NullLogger.Instance, Setting(60));
            // With ExportSyncInterval 60 the pass is not due, so the row still has status 0.
            Assert.Equal(0, Integration(wrong)[0]);

            // The next due pass replaces the bill's row and takes the next number.
            await SyrianIntServiceSync_Stage2.SyrianServiceIntSync(history, NullLogger.Instance, Setting());
            Assert.Equal(1, Integration(wrong)[0]);
            // The row is still the only one for this bill (Integration asserts that), and its
            // number has moved on by one, so the row was replaced rather than added.
            Assert.Equal(number + 1, (int)Integration(wrong)[4]);
        }

        [Fact]
        public async System.Threading.Tasks.Task ARefusedLoginSendsNothing()
        {
            // The first pass logs in with the seeded password while there are no bills, so it
            // writes no rows.
            await SyrianIntServiceSync_Stage2.SyrianServiceIntSync(history, NullLogger.Instance, Setting());
            // The web API's password now differs from the seeded one, so the next login is
            // refused.
            Exec("UPDATE mnrFileInfo SET Value = 'other' WHERE Type = 'EINVOICE_PASSWORD'");
            Bill(1, 101, new DateTime(2025, 3, 1), 10, 1);
            await SyrianIntServiceSync_Stage2.SyrianServiceIntSync(history, NullLogger.Instance, Setting());
            // Not even the bill added after the change has a row: nothing was sent on the refused
            // login.
            Assert.Empty(Rows("SELECT ID FROM mnrBillIntegration"));
        }

        [Fact]
        public async System.Threading.Tasks.Task ARefusedDatabaseLoginEndsThePassAsAFailure()
        {
            // The SQL password is wrong, so the pass cannot open the database.
            JsonSettingInfo setting = Setting();
            setting.FormInfo.Password = Cryptography.EncryptPlainTextToCipherText("wrong");

            // The failure is reported both in the result and in the history file, where only
            // FailedLastRunTime is set.
            Assert.False(await SyrianIntServiceSync_Stage2.SyrianServiceIntSync(history, NullLogger.Instance, setting));
            SynchTimeInfo times = JsonConvert.DeserializeObject<SynchTimeInfo>(File.ReadAllText(history));
            Assert.Null(times.SuccessExportLastRunTime);
            Assert.NotNull(times.FailedLastRunTime);
        }
    }
}
