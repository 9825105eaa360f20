/*
 * Drives the Salla integration end to end against the StandIns fixture's web API and a fresh SQL
 * catalog per test. Each test installs an app through InstallApp, creates and seeds an ERP
 * database through NewErp, then posts orders or invoices to the fixture. It then runs the import
 * and export jobs of SallaIntServiceSync and checks the ERP tables, the history file and the
 * products the export sent back. The URLs, logger, OAuth client, tokens and refresh-token path
 * live in static fields of SallaServiceApi and SallaIntServiceSync, which the constructor,
 * InstallApp and NewErp overwrite before each job runs.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ClassLibrary;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using SallaIntegration.Models;
using SallaIntService;
using SallaIntServiceApi;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, which the static SallaServiceApi and
    /// SallaIntServiceSync settings written below depend on; the constructor receives the StandIns
    /// instance the collection shares.
    /// </summary>
    [Collection("StandIns")]
    public class SallaTests
    {
        private readonly StandIns standIns;

        public SallaTests(StandIns standIns)
        {
            this.standIns = standIns;
            // These endpoints are static, so every SallaServiceApi call made during the tests goes
            // to the fixture's web API, and logging is silenced the same way.
            SallaServiceApi.AccountsURL = standIns.WebApisUrl + "/oauth2/token";
            SallaServiceApi.BaseURL = standIns.WebApisUrl + "/admin/v2/";
            SallaServiceApi._logger = NullLogger.Instance;
        }

        /// <summary>
        /// Serializes body as JSON, posts it to a path on the fixture's web API and parses the
        /// reply; the reply must be a JSON object or Parse throws.
        /// </summary>
        private async Task<JObject> Post(string path, object body)
        {
            using (var client = new HttpClient())
            {
                var response = await client.PostAsync(standIns.WebApisUrl + path, new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json"));
                return JObject.Parse(await response.Content.ReadAsStringAsync());
            }
        }

        /// <summary>
        /// Installs an app in the Salla stand-in and points the client at its token pair.
        /// </summary>
        private async Task<JObject> InstallApp(string clientId, string secret)
        {
            // The reply carries the access_token and refresh_token the fixture issued for this
            // client id and secret.
            JObject tokens = await Post("/salla/apps", new { client_id = clientId, client_secret = secret });
            SallaServiceApi.SallaOAuth2Obj = new SallaOAuth2Client { client_id = clientId, client_secret = secret, redirectUri = "http://localhost:8081/" };
            // A new token object replaces whatever an earlier test left, so API calls and
            // refreshes start from this app's pair only.
            SallaServiceApi.OAuth2TokenDataObj = new OAuth2TokenData();
            SallaServiceApi.OAuth2TokenDataObj.OAuth2Responseobj.access_token = (string)tokens["access_token"];
            SallaServiceApi.OAuth2TokenDataObj.OAuth2Responseobj.refresh_token = (string)tokens["refresh_token"];
            return tokens;
        }

        /// <summary>
        /// Created once per class load and reused by every test; each test seeds them into its own
        /// new catalog, so the same ids never meet in one database, and assertions compare bill
        /// columns against SaleType, ReturnType and CodAccount.
        /// </summary>
        private static readonly Guid Store = Guid.NewGuid(), SaleType = Guid.NewGuid(), ReturnType = Guid.NewGuid(), OpeningType = Guid.NewGuid(),
            Cash = Guid.NewGuid(), CodAccount = Guid.NewGuid(), Sales = Guid.NewGuid(), Extras = Guid.NewGuid(), Vat = Guid.NewGuid(), Customer = Guid.NewGuid();

        private static void Sql(SqlConnection connection, string sql, params object[] values)
        {
            using (var cmd = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query yields no row.
        /// </summary>
        private static object Scalar(SqlConnection connection, string sql)
        {
            using (var cmd = new SqlCommand(sql, connection))
                return cmd.ExecuteScalar();
        }

        /// <summary>
        /// The ERP side: two materials with opening stock, the sale, return and opening bill types,
        /// the import options, a known customer and a payment method.
        /// </summary>
        private static void SeedErp(SqlConnection db, JObject tokens)
        {
            Sql(db, "INSERT INTO mnrCurrency (ID, Name, ISOCode, CurrencyVal) VALUES (NEWID(), 'Riyal', 'SAR', 1)");
            Sql(db, "INSERT INTO mnrStore (ID, Code, Name) VALUES (@p0, '1', 'Main')", Store);
            // The sale and return types share the same default accounts and differ in bIsInput;
            // both have bAutoEntry 1.
            Sql(db, "INSERT INTO mnrBillType (ID, Number, Name, bIsInput, DefAccID, DefMatAccID, DefExtraAccID, DefDiscAccID, DefVATAccID, bAutoPost, bAutoEntry) VALUES (@p0, 1, 'Sale', 0, @p1, @p2, @p3, @p3, @p4, 0, 1)", SaleType, Cash, Sales, Extras, Vat);
            Sql(db, "INSERT INTO mnrBillType (ID, Number, Name, bIsInput, DefAccID, DefMatAccID, DefExtraAccID, DefDiscAccID, DefVATAccID, bAutoPost, bAutoEntry) VALUES (@p0, 2, 'Sale return', 1, @p1, @p2, @p3, @p3, @p4, 0, 1)", ReturnType, Cash, Sales, Extras, Vat);
            // Unlike the sale and return types, the opening type has bAutoEntry 0 and no default
            // accounts.
            Sql(db, "INSERT INTO mnrBillType (ID, Number, Name, bIsInput, bAutoEntry) VALUES (@p0, 3, 'Opening stock', 1, 0)", OpeningType);
            // SKU-1 has default unit 1 and EndUser1 25, the price the first test expects the
            // export to send for it.
            Sql(db, "INSERT INTO mnrMaterial (ID, Code, Name, DefUnit, EndUser1, UpdatedAt) VALUES (@p0, 'SKU-1', 'Pen', 1, 25, '2026-01-01')", Guid.NewGuid());
            // SKU-2 is sold by the box of 12, or by the half box (unit 3, 6 pieces).
            Sql(db, "INSERT INTO mnrMaterial (ID, Code, Name, DefUnit, Unit2Rate, Unit3Rate, EndUser2, UpdatedAt) VALUES (@p0, 'SKU-2', 'Pencil', 2, 12, 6, 100, '2026-01-01')", Guid.NewGuid());
            Guid opening = Guid.NewGuid();
            Sql(db, "INSERT INTO mnrBill (ID, Number, Date, BillTypeID, StoreID) VALUES (@p0, 1, '2026-01-01', @p1, @p2)", opening, OpeningType, Store);
            // One opening line per material read back from mnrMaterial: 50 of SKU-1 and 120 pieces
            // of SKU-2, which is ten boxes of 12.
            Sql(db, "INSERT INTO mnrBillItem (ID, mnrBillID, Number, MatID, StoreID, Qty1) SELECT NEWID(), @p0, Number, ID, @p1, CASE Code WHEN 'SKU-1' THEN 50 ELSE 120 END FROM mnrMaterial", opening, Store);
            // Imports of sales and returns go to the sale and return bill types and the Main
            // store, syncing orders dated from 2026-01-01 on.
            Sql(db, "INSERT INTO mnrVertexImport (ID, UserID, bSellBill, bReturnBill, DateStartSync, DefaultStore, CostjobID, SellmanID, BSellType, BReSellType) VALUES (NEWID(), @p0, 1, 1, '2026-01-01', @p1, @p0, @p0, @p2, @p3)", Guid.Empty, Store, SaleType, ReturnType);
            // The ERP stores the same token pair InstallApp gave the client; MatPrice 1 is the
            // value the no-price test turns to 0.
            Sql(db, "INSERT INTO mnrVertexSetting (ID, TokenAPI, RefreshToken, VrtxMatRef, MnaraMatRef, MatPrice) VALUES (NEWID(), @p0, @p1, 1, 0, 1)", (string)tokens["access_token"], (string)tokens["refresh_token"]);
            // The 'cod' slug equals the payment_method of every Order built below, so imported
            // sales post to CodAccount.
            Sql(db, "INSERT INTO MnrApiPayMethod (ID, Number, AccID, Slug) VALUES (NEWID(), 1, @p0, 'cod')", CodAccount);
            // Same first and last name as the customer inside Order, with an account linked
            // through CustID.
            Sql(db, "INSERT INTO mnrCust (ID, Number, Name, Suffix) VALUES (@p0, 1, 'Ali', 'Saleh')", Customer);
            Sql(db, "INSERT INTO mnrAcc (ID, Number, Code, Name, CustID) VALUES (NEWID(), 1, '1201', 'Ali Saleh', @p0)", Customer);
        }

        /// <summary>
        /// Builds a Salla order body in the shape the fixture accepts, with one item line and 15%
        /// tax on items plus shipping.
        /// </summary>
        private static JObject Order(int id, string status, string sku, int quantity, double price, double shipping)
        {
            // Example: 2 × 20.5 + 10 shipping = 51, tax round(51 × 0.15, 2) = 7.65, total 58.65; a
            // box at 90 with no shipping gives tax 13.5.
            double tax = Math.Round((quantity * price + shipping) * 0.15, 2);
            JObject Amount(double value) => new JObject { ["amount"] = value, ["currency"] = "SAR" };
            // reference_id is 5000 + id, so order 1 becomes a bill with Str6 '5001'; the day of
            // the date is the last digit of id, so id 3 gives 2026-03-03.
            return JObject.FromObject(new
            {
                id, reference_id = 5000 + id, uuid = Guid.NewGuid(), currency = "SAR", payment_method = "cod",
                date = new { date = "2026-03-0" + (id % 10) + " 10:00:00.000000", timezone_type = 3, timezone = "Asia/Riyadh" },
                Status = new { slug = status },
                customer = new { id = 7, first_name = "Ali", last_name = "Saleh", mobile = "500000000", mobile_code = "+966", email = "ali@example.com" },
                shipping = new { company = "Post", shipment_reference = "SH" + id },
                amounts = new { sub_total = Amount(quantity * price), shipping_cost = Amount(shipping), cash_on_delivery = Amount(0), tax = new { percent = 15, amount = Amount(tax) }, total = Amount(quantity * price + shipping + tax) },
                items = new[] { new { name = "item", SKU = sku, quantity, notes = "", product = new { mpn = "", gtin = "" },
                    amounts = new { price_without_tax = new { amount = price, currency = "SAR", currencies = new { SAR = new { amount = price, symbol = "SAR" } } }, tax = new { percent = 15, amount = Amount(0) }, total_discount = Amount(0) } } }
            });
        }

        /// <summary>
        /// A new ERP catalog on the SQL stand-in, seeded, and Setting.json's entry 4 pointing at it,
        /// with the Salla client of an app installed in the Salla stand-in; the token refresh is due.
        /// </summary>
        private async Task<(UserInfoDTO Info, SqlConnection Db, string Dir)> NewErp(string clientId, bool orderStatuses)
        {
            JObject tokens = await InstallApp(clientId, "secret");
            // "Salla" plus the first eight hex digits of a new Guid, so every call gets its own
            // database.
            string catalog = "Salla" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The setting's OAuth client mirrors the one InstallApp put on SallaServiceApi: same
            // id, secret and redirect.
            var info = new UserInfoDTO { SallaOAuth2 = new SallaOAuth2Client { client_id = clientId, client_secret = "secret", redirectUri = "http://localhost:8081/" } };
            // Four blank entries place this catalog's setting at index 4, where the tests read and
            // change it.
            for (int i = 0; i < 4; i++)
                info.SettingInfoList.Add(new JsonSettingInfo());
            info.SettingInfoList.Add(standIns.Setting(catalog));
            // The chained assignment sets both the import and the export interval to 1.
            info.SettingInfoList[4].FormInfo.ImportSyncInterval = info.SettingInfoList[4].FormInfo.ExportSyncInterval = 1;
            // The connection stays open and goes back to the caller, which disposes it through
            // using.
            var db = new SqlConnection(standIns.ConnectionString(catalog));
            db.Open();
            SeedErp(db, tokens);
            // Without rows in mnrBillStatus the import reads invoices instead, as the invoice test
            // shows; with them, orders are picked by these slugs.
            if (orderStatuses)
                Sql(db, "INSERT INTO mnrBillStatus (ID, Number, Slug) VALUES (NEWID(), 1, 'completed'), (NEWID(), 2, 'canceled')");
            // A temp directory named after the catalog holds this test's refresh-token and history
            // files.
            string dir = Path.Combine(Path.GetTempPath(), catalog);
            Directory.CreateDirectory(dir);
            // Static path read and written by every job call that follows; the directory is new,
            // so no refresh file exists yet.
            SallaIntServiceSync.SallaRefreshTokenFilePath = Path.Combine(dir, "SallaRefreshToken.json");
            return (info, db, dir);
        }

        [Fact]
        public async Task ImportsOrdersAsBillsThenExportsQuantitiesAndPrices()
        {
            var (info, db, dir) = await NewErp("job-client", true);
            using (db)
            {
                // A sale of two SKU-1 at 20.5 with shipping, a sale of one box of SKU-2 without tax,
                // the return of one SKU-1, a sale of an unknown SKU (its bill is rolled back) and a
                // pending order (not imported).
                JObject box = Order(2, "completed", "SKU-2", 1, 90, 0);
                // Nulling the item's tax object poses the sale without tax, while the order
                // amounts still carry 13.5 tax on 90.
                box["items"][0]["amounts"]["tax"] = null;
                await Post("/salla/orders", Order(1, "completed", "SKU-1", 2, 20.5, 10));
                await Post("/salla/orders", box);
                // A canceled order comes back as the return bill asserted below.
                await Post("/salla/orders", Order(3, "canceled", "SKU-1", 1, 20, 0));
                await Post("/salla/orders", Order(4, "completed", "SKU-X", 1, 5, 0));
                await Post("/salla/orders", Order(5, "pending", "SKU-1", 9, 20, 0));

                string history = Path.Combine(dir, "SallaHistory.json");
                // Import runs before export, so the exported quantities already reflect the
                // imported bills.
                await SallaIntServiceSync.SallaServiceIntSyncImport(history, NullLogger.Instance, info);
                await SallaIntServiceSync.SallaServiceIntSyncExport(history, NullLogger.Instance, info);

                // Orders 1 to 3 give references 5001 to 5003, each in exactly one bill.
                Assert.Equal(3, Convert.ToInt32(Scalar(db, "SELECT COUNT(*) FROM mnrBill WHERE Str6 IN ('5001', '5002', '5003')")));
                // Orders 1 and 2 are the two cod sales.
                Assert.Equal(2, Convert.ToInt32(Scalar(db, "SELECT COUNT(*) FROM mnrBill WHERE BillTypeID = '" + SaleType + "' AND AccAccountID = '" + CodAccount + "'")));
                Assert.Equal("5003", Scalar(db, "SELECT Str6 FROM mnrBill WHERE BillTypeID = '" + ReturnType + "'"));
                // The box sale is stored as Qty1 12 pieces (1 box × Unit2Rate 12) and, next line,
                // Qty3 2 half boxes (12 ÷ Unit3Rate 6).
                Assert.Equal(12.0, Convert.ToDouble(Scalar(db, "SELECT i.Qty1 FROM mnrBillItem i JOIN mnrBill b ON b.ID = i.mnrBillID WHERE b.Str6 = '5002'")));
                Assert.Equal(2.0, Convert.ToDouble(Scalar(db, "SELECT i.Qty3 FROM mnrBillItem i JOIN mnrBill b ON b.ID = i.mnrBillID WHERE b.Str6 = '5002'")));
                // The 10 shipping of order 1 lands as an extra on its bill.
                Assert.Equal(10.0, Convert.ToDouble(Scalar(db, "SELECT d.Extra FROM mnrBillDisc d JOIN mnrBill b ON b.ID = d.mnrBillID WHERE b.Str6 = '5001'")));
                // Three balanced entries, one for each imported bill.
                Assert.Equal(3, Convert.ToInt32(Scalar(db, "SELECT COUNT(*) FROM mnrEntry WHERE ABS(Debit - Credit) < 0.001")));
                Assert.Equal(3, Convert.ToInt32(Scalar(db, "SELECT COUNT(*) FROM mnrLogFile WHERE DID = 462849")));
                // Refreshed: the old token pair is spent, so the export below ran on the stored new one.
                Assert.True(File.Exists(SallaIntServiceSync.SallaRefreshTokenFilePath));
                JObject times = JObject.Parse(File.ReadAllText(history));
                // A successful import and export each write their run time as a date, and no
                // failure time is written.
                Assert.Equal(JTokenType.Date, times["SuccessImportLastRunTime"].Type);
                Assert.Equal(JTokenType.Date, times["SuccessExportLastRunTime"].Type);
                Assert.Equal(JTokenType.Null, times["FailedLastRunTime"].Type);

                // A second run finds every order already imported.
                await SallaIntServiceSync.Import();
                // Four bills: the opening stock bill plus the three imported ones, so the second
                // run added none.
                Assert.Equal(4, Convert.ToInt32(Scalar(db, "SELECT COUNT(*) FROM mnrBill")));
            }

            using (var client = new HttpClient())
            {
                JObject products = JObject.Parse(await client.GetStringAsync(standIns.WebApisUrl + "/salla/products"));
                // SKU-1: 50 opening − 2 sold + 1 returned = 49; SKU-2: 120 − 12 = 108 pieces, sent
                // as 9 of its default unit, the box of 12.
                Assert.Equal(49.0, (double)products["SKU-1"]["quantity"]);
                Assert.Equal(9.0, (double)products["SKU-2"]["quantity"]);
                // Each price is the EndUser column of the material's default unit: EndUser1 25 for
                // SKU-1 and EndUser2 100 for SKU-2.
                Assert.Equal(25.0, (double)products["SKU-1"]["price"]);
                Assert.Equal(100.0, (double)products["SKU-2"]["price"]);
            }
        }

        [Fact]
        public async Task AnExportBesideAnImportLeavesTheImportItsConnection()
        {
            // No status rows are seeded here; the single 'delivered' slug below is the only status
            // the import picks orders by.
            var (info, db, dir) = await NewErp("beside-client", false);
            using (db)
            {
                Sql(db, "INSERT INTO mnrBillStatus (ID, Number, Slug) VALUES (NEWID(), 1, 'delivered')");
                // Ids 41 to 48 become references 5041 to 5048.
                for (int id = 41; id <= 48; id++)
                    await Post("/salla/orders", Order(id, "delivered", "SKU-1", 1, 20, 0));
                // The token was just refreshed, so neither job refreshes it; the export runs while
                // the import fetches its orders.
                File.WriteAllText(SallaIntServiceSync.SallaRefreshTokenFilePath, DateTime.Now.ToString());
                string history = Path.Combine(dir, "SallaHistory.json");

                // Both jobs start together on the same setting and history file.
                await Task.WhenAll(SallaIntServiceSync.SallaServiceIntSyncImport(history, NullLogger.Instance, info),
                    SallaIntServiceSync.SallaServiceIntSyncExport(history, NullLogger.Instance, info));

                // Str6 IS NOT NULL leaves out the opening bill, so all eight orders must have
                // become bills.
                Assert.Equal(8, Convert.ToInt32(Scalar(db, "SELECT COUNT(*) FROM mnrBill WHERE Str6 IS NOT NULL")));
            }
        }

        [Fact]
        public async Task APageThatCannotBeReadIsSkippedAndTheRunCountsAsFailed()
        {
            var (info, db, dir) = await NewErp("page-client", false);
            using (db)
            {
                Sql(db, "INSERT INTO mnrBillStatus (ID, Number, Slug) VALUES (NEWID(), 1, 'shipped')");
                // Three pages of 15; the second holds an order whose metadata the client can't read.
                for (int id = 101; id <= 131; id++)
                {
                    JObject order = Order(id, "shipped", "SKU-1", 1, 20, 0);
                    // Every order gets the same date, in place of the day Order derives from the
                    // id.
                    order["date"]["date"] = "2026-03-05 10:00:00.000000";
                    if (id == 120)
                        order["metadata"] = new JArray();
                    await Post("/salla/orders", order);
                }
                string history = Path.Combine(dir, "SallaHistory.json");

                await SallaIntServiceSync.SallaServiceIntSyncImport(history, NullLogger.Instance, info);

                // The third page is still read, and no success is recorded, so the next run
                // starts from the same date and reads the second page again.
                Assert.Equal("5131", Scalar(db, "SELECT Str6 FROM mnrBill WHERE Str6 = '5131'"));
                // No history file means no success time was stored for this run.
                Assert.False(File.Exists(history));
            }
        }

        [Fact]
        public async Task ExportSendsNoPriceWhileThePriceSettingIsZero()
        {
            var (info, db, dir) = await NewErp("no-price-client", false);
            using (db)
            {
                // With MatPrice 0 the export must leave prices out.
                Sql(db, "UPDATE mnrVertexSetting SET MatPrice = 0");
                // No other test exports a material under this code, so a missing price on it can't
                // come from an earlier export.
                Sql(db, "UPDATE mnrMaterial SET Code = 'SKU-P0' WHERE Code = 'SKU-1'");

                // Only the export runs; no bills change the opening stock.
                await SallaIntServiceSync.SallaServiceIntSyncExport(Path.Combine(dir, "SallaHistory.json"), NullLogger.Instance, info);
            }

            using (var client = new HttpClient())
            {
                JObject products = JObject.Parse(await client.GetStringAsync(standIns.WebApisUrl + "/salla/products"));
                // 50 is SKU-1's untouched opening stock, now exported under its new code.
                Assert.Equal(50.0, (double)products["SKU-P0"]["quantity"]);
                Assert.Null(products["SKU-P0"]["price"]);
            }
        }

        [Fact]
        public async Task ImportsInvoicesWhileNoOrderStatusIsSet()
        {
            var (info, db, dir) = await NewErp("invoice-client", false);
            using (db)
            {
                // Both invoices have an empty status slug, and this catalog has no order statuses.
                JObject sale = Order(21, "", "SKU-1", 3, 20, 0), credit = Order(22, "", "SKU-1", 1, 20, 0);
                // The Type value decides the bill type: a tax invoice becomes a sale, a credit
                // note a return.
                sale["Type"] = "Tax Invoice";
                credit["Type"] = "Credit Note";
                await Post("/salla/invoices", sale);
                await Post("/salla/invoices", credit);

                await SallaIntServiceSync.SallaServiceIntSyncImport(Path.Combine(dir, "SallaHistory.json"), NullLogger.Instance, info);

                // The bill id is taken from the invoice uuid.
                Assert.Equal((Guid)sale["uuid"], Scalar(db, "SELECT ID FROM mnrBill WHERE BillTypeID = '" + SaleType + "'"));
                Assert.Equal((Guid)credit["uuid"], Scalar(db, "SELECT ID FROM mnrBill WHERE BillTypeID = '" + ReturnType + "'"));
            }
        }

        [Fact]
        public async Task ImportStartsFromTheLastImportOnceItIsLaterThanTheStartDate()
        {
            var (info, db, dir) = await NewErp("since-client", true);
            using (db)
            {
                // Both orders fall after the 2026-01-01 start date seeded in mnrVertexImport.
                JObject before = Order(31, "completed", "SKU-1", 1, 20, 0), after = Order(32, "completed", "SKU-1", 1, 20, 0);
                before["date"]["date"] = "2026-05-01 10:00:00.000000";
                after["date"]["date"] = "2026-07-01 10:00:00.000000";
                await Post("/salla/orders", before);
                await Post("/salla/orders", after);
                string history = Path.Combine(dir, "SallaHistory.json");
                // The last successful import, June 1, is later than the start date, so the import
                // searches from June 1.
                File.WriteAllText(history, "{\"SuccessExportLastRunTime\":null,\"SuccessImportLastRunTime\":\"2026-06-01 00:00\",\"FailedLastRunTime\":null}");
                // Every 60 days: the run is due from July 31, but starts from the last import.
                info.SettingInfoList[4].FormInfo.ImportTime = 2;
                info.SettingInfoList[4].FormInfo.ImportSyncInterval = 60;

                await SallaIntServiceSync.SallaServiceIntSyncImport(history, NullLogger.Instance, info);

                // Only the July 1 order (5032) is imported; the May 1 order is after the start
                // date but before the last import.
                Assert.Equal("5032", Scalar(db, "SELECT Str6 FROM mnrBill WHERE Str6 IS NOT NULL"));
                Assert.Equal(1, Convert.ToInt32(Scalar(db, "SELECT COUNT(*) FROM mnrBill WHERE Str6 IS NOT NULL")));
            }
        }

        [Fact]
        public async Task RefreshTokenNeedsTheClientSecretAndReplacesThePair()
        {
            // The app is installed with right-secret; the client starts with the issued pair.
            JObject tokens = await InstallApp("refresh-client", "right-secret");

            SallaServiceApi.SallaOAuth2Obj.client_secret = "wrong-secret";
            // A refresh with the wrong secret is refused and the stored pair stays as it was.
            Assert.False(await SallaServiceApi.OAuth2RefreshTokenApiAsync());
            Assert.Equal((string)tokens["refresh_token"], SallaServiceApi.OAuth2TokenDataObj.OAuth2Responseobj.refresh_token);

            SallaServiceApi.SallaOAuth2Obj.client_secret = "right-secret";
            // With the right secret the refresh succeeds and a new refresh token replaces the old
            // one.
            Assert.True(await SallaServiceApi.OAuth2RefreshTokenApiAsync());
            Assert.NotEqual((string)tokens["refresh_token"], SallaServiceApi.OAuth2TokenDataObj.OAuth2Responseobj.refresh_token);

            // The old refresh token is spent.
            SallaServiceApi.OAuth2TokenDataObj.OAuth2Responseobj.refresh_token = (string)tokens["refresh_token"];
            Assert.False(await SallaServiceApi.OAuth2RefreshTokenApiAsync());
        }
    }
}
