/*
 * Tests VertexIntServiceSync and VertexIntServiceQuery against the processes from the StandIns
 * fixture. The web process plays the shop: Send seeds it and reads it back over HTTP on the
 * /vertex paths. Most tests get a fresh SQL catalog from Seed, holding the import and export
 * settings, accounts, a store, a group, materials and a picture. The integration tests run full
 * sync passes, or Import and Export alone, then check the rows written to mnrCust, mnrAcc, mnrBill
 * and related tables and the shop state the export left. The last two tests call
 * VertexIntServiceQuery helpers directly, after setting the static fields those helpers read.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ClassLibrary;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VertexIntClassLibrary;
using VertexIntService;
using Xunit;

namespace Tests
{
    [Collection("StandIns")]
    public class VertexTests
    {
        private readonly StandIns standIns;

        public VertexTests(StandIns standIns)
        {
            this.standIns = standIns;
            // _logger is a static field shared by all tests, so it is set again before each one.
            VertexIntServiceSync._logger = NullLogger.Instance;
        }

        /// <summary>
        /// Created once and shared by every test in the class; shop-side IDs (languages, shop
        /// store) and ERP-side IDs (store, accounts, group, materials) are reused by the seeding
        /// and the assertions.
        /// </summary>
        private static readonly Guid Arabic = Guid.NewGuid(), English = Guid.NewGuid(), ShopStore = Guid.NewGuid(), Store = Guid.NewGuid(), SaleType = Guid.NewGuid(),
            CustAcc = Guid.NewGuid(), Cash = Guid.NewGuid(), Extras = Guid.NewGuid(), Group = Guid.NewGuid(), Pen = Guid.NewGuid(), Unknown = Guid.NewGuid();

        private async Task<string> Send(string path, object body = null)
        {
            using (var client = new HttpClient())
            {
                // A body turns the call into a JSON POST and no body into a GET; the response text
                // is returned whatever the status code.
                var response = body == null ? await client.GetAsync(standIns.WebApisUrl + path)
                    : await client.PostAsync(standIns.WebApisUrl + path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
                return await response.Content.ReadAsStringAsync();
            }
        }

        private static void Sql(SqlConnection db, string sql, params object[] values)
        {
            using (var cmd = new SqlCommand(sql, db))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                cmd.ExecuteNonQuery();
            }
        }

        private static object Scalar(SqlConnection db, string sql)
        {
            using (var cmd = new SqlCommand(sql, db))
                return cmd.ExecuteScalar();
        }

        /// <summary>
        /// The shop (two languages, one store, two customers, two orders: one for a known pen with
        /// shipping, one for a product the ERP does not know) and the ERP (its settings pointing at
        /// the shop with the given token, a known customer, a group with the pen, which has no sizes
        /// set, and its picture).
        /// </summary>
        private async Task<(SqlConnection Db, JsonSettingInfo Setting)> Seed(string token)
        {
            // The shop's own token is "shop-token", so Seed("wrong-token") gives the ERP settings
            // a token the shop refuses.
            await Send("/vertex/shop", new
            {
                Token = "shop-token",
                Languages = new[] { new { ID = Arabic, Code = "ar" }, new { ID = English, Code = "en" } },
                Stores = new[] { new { ID = ShopStore, Name = "Main" } },
                Brands = new object[0],
                VatClasses = new object[0]
            });
            // The second shop customer matches the ERP customer seeded below by first and last
            // name, so an import adds only the first customer.
            await Send("/vertex/customers", new { FirstName = "Sara", LastName = "Ali", Email = "sara@example.com", City = "Riyadh", Number = 7 });
            await Send("/vertex/customers", new { FirstName = "Omar", LastName = "Hadi", Number = 8 });
            // Order 1001 traced: 3 pens at 10 make 30 of items, 3 × 0.5 makes 1.5 of VAT, and 5 of
            // shipping brings the total to 36.5.
            await Send("/vertex/orders", new
            {
                ID = Guid.NewGuid(), Number = "1001", cDate = "2026-03-01T10:00:00", StoreName = "Main", FirstName = "Sara", LastName = "Ali", CurrencySymbole = "SAR",
                TotalShp = 5.0, TotalVat = 1.5, Total = 36.5,
                ListProduct = new[] { new { Name = "Pen", Sku = "P-1", Qty = 3.0, Price = 10.0, VAT = 0.5 } }
            });
            // Order 1002 names a store with no row in mnrVertexStore and a SKU that no material
            // has, so it exercises the default store and the unknown material.
            await Send("/vertex/orders", new
            {
                ID = Guid.NewGuid(), Number = "1002", cDate = "2026-03-02T10:00:00", StoreName = "Elsewhere", FirstName = "Nour", LastName = "Saad", CurrencySymbole = "XXX",
                TotalShp = 0.0, TotalVat = 0.0, Total = 4.0,
                ListProduct = new[] { new { Name = "Mystery box", Sku = "NOPE", Qty = 1.0, Price = 4.0, VAT = 0.0 } }
            });

            string catalog = "Vertex" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var db = new SqlConnection(standIns.ConnectionString(catalog));
            db.Open();
            // BaseDomain points the ERP at the web process and TokenAPI carries the token passed
            // to Seed; the numeric options are left as given.
            Sql(db, "INSERT INTO mnrVertexSetting (ID, BaseDomain, TokenAPI, VrtxMatRef, MnaraMatRef, MatPrice, SpecialPrice, VatType) VALUES (NEWID(), @p0, @p1, 3, 0, 1, 0, '')", standIns.WebApisUrl, token);
            // New customer accounts go under CustAcc, and unmatched lines fall back to Store and
            // the Unknown material; the start date lies before both March 2026 orders.
            Sql(db, "INSERT INTO mnrVertexImport (ID, UserID, CustAcc, bCustomers, bSellBill, DateStartSync, DefaultStore, UnKnownMatID, UnKnownMtName, BSellType) " +
                    "VALUES (NEWID(), @p0, @p1, 1, 1, '2026-01-01', @p2, @p3, 'Unknown', @p4)", Guid.NewGuid(), CustAcc, Store, Unknown, SaleType);
            // Maps the shop store named Main to the ERP Store; the other order's store has no
            // mapping.
            Sql(db, "INSERT INTO mnrVertexStore (ID, Name, mnrStorID) VALUES (NEWID(), 'Main', @p0)", Store);
            // Groups, new products, images and empty materials are exported; quantities stay off
            // until the first test sets bExpQty to 1.
            Sql(db, "INSERT INTO mnrVertexExport (ID, bGrpMat, bExpQty, bNewGrp, bNew, bUpdate, bExpImage, bEmptyMat, StoreName) VALUES (NEWID(), 1, 0, 1, 1, 0, 1, 1, 'Main')");
            Sql(db, "INSERT INTO mnrVertexCustmLang (ID, Lang, VertexLang, LangNumber, Type) VALUES (NEWID(), 'Arabic', 'ar', 1, 0), (NEWID(), 'English', 'en', 2, 1)");
            Sql(db, "INSERT INTO mnrFileOption (ID, Number, StrValue1) VALUES (NEWID(), 65648, '0,1,1,1')");
            Sql(db, "INSERT INTO mnrCurrency (ID, Name, ISOCode, CurrencyVal) VALUES (NEWID(), 'Riyal', 'SAR', 1)");
            Sql(db, "INSERT INTO mnrStore (ID, Code, Name) VALUES (@p0, '1', 'Main')", Store);
            // The sale bill type's default account is Cash, and its material, extra, discount and
            // VAT accounts are all Extras.
            Sql(db, "INSERT INTO mnrBillType (ID, Number, Name, bIsInput, DefAccID, DefMatAccID, DefExtraAccID, DefDiscAccID, DefVATAccID, bAutoPost) VALUES (@p0, 1, 'Sale', 0, @p1, @p2, @p2, @p2, @p2, 0)", SaleType, Cash, Extras);
            // Parent account with code 12; a new customer's account gets the next code under it,
            // 1201 in the first test.
            Sql(db, "INSERT INTO mnrAcc (ID, Number, Code, Name, FinalAccID, ActivityID) VALUES (@p0, 1, '12', 'Customers', @p1, @p2)", CustAcc, Guid.NewGuid(), Guid.NewGuid());
            Guid omar = Guid.NewGuid();
            // Already-known customer whose account has no parent; after a pass its ParentID is
            // expected to be CustAcc.
            Sql(db, "INSERT INTO mnrCust (ID, Number, Name, Suffix) VALUES (@p0, 1, 'Omar', 'Hadi')", omar);
            Sql(db, "INSERT INTO mnrAcc (ID, Number, Code, Name, CustID) VALUES (NEWID(), 2, '99', 'Omar', @p0)", omar);
            // The Arabic Name and the LatinName become the category's two items, in the order of
            // the language rows.
            Sql(db, "INSERT INTO mnrGrp (ID, Number, Name, LatinName, Code) VALUES (@p0, 1, 'أقلام', 'Pens', 'G1')", Group);
            // The pen's code P-1 equals the shop SKU, which is how order lines find it.
            Sql(db, "INSERT INTO mnrMaterial (ID, Number, Code, Name, GrpID, DefUnit, EndUser1) VALUES (@p0, 1, 'P-1', 'Pen', @p1, 1, 10), (@p2, 2, 'U-0', 'Unknown', @p1, 1, 0)", Pen, Group, Unknown);
            // The export is expected to name this picture "pen.Png", from Notes plus an extension.
            Sql(db, "INSERT INTO mnrMatPicture (ID, ParentID, Picture, ImageType, Notes) VALUES (NEWID(), @p0, @p1, 4, 'pen')", Pen, new byte[] { 1, 2, 3 });

            var setting = standIns.Setting(catalog);
            return (db, setting);
        }

        [Fact]
        public async Task SyncImportsCustomersAndOrdersAndExportsGroupsProductsAndImages()
        {
            var (db, setting) = await Seed("shop-token");
            string history = Path.GetTempFileName();
            File.Delete(history);
            using (db)
            {
                // Two passes in a row check that the second finds nothing new: there are still two
                // customers and two bills afterwards.
                await VertexIntServiceSync.VertexServiceIntSync(history, setting);
                await VertexIntServiceSync.VertexServiceIntSync(history, setting);

                // Sara is new (customer and account under the customers' account); Omar was known.
                Assert.Equal(2L, Convert.ToInt64(Scalar(db, "SELECT COUNT(*) FROM mnrCust")));
                // The first child under account 12 gets code "12" + "01".
                Assert.Equal("1201", Scalar(db, "SELECT a.Code FROM mnrAcc a JOIN mnrCust c ON c.ID = a.CustID WHERE c.Name = 'Sara'"));
                Assert.Equal(CustAcc, Scalar(db, "SELECT ParentID FROM mnrAcc WHERE Name = 'Omar'"));
                // Each order is one bill, even after the second pass.
                Assert.Equal(2L, Convert.ToInt64(Scalar(db, "SELECT COUNT(*) FROM mnrBill")));
                // TotalItem is 30, quantity times price only, without the 5 of shipping or the 1.5
                // of VAT.
                Assert.Equal(30.0, Convert.ToDouble(Scalar(db, "SELECT TotalItem FROM mnrBill WHERE Notes LIKE '%1001%'")));
                Assert.Equal(Scalar(db, "SELECT a.ID FROM mnrAcc a JOIN mnrCust c ON c.ID = a.CustID WHERE c.Name = 'Sara'"), Scalar(db, "SELECT AccCustID FROM mnrBill WHERE Notes LIKE '%1001%'"));
                Assert.Equal(3.0, Convert.ToDouble(Scalar(db, "SELECT Qty1 FROM mnrBillItem WHERE MatID = '" + Pen + "'")));
                // The unknown product goes to the unknown material under the default store, its name in the notes.
                Assert.Contains("Mystery box", (string)Scalar(db, "SELECT Notes FROM mnrBillItem WHERE MatID = '" + Unknown + "'"));
                Assert.Equal(Store, Scalar(db, "SELECT StoreID FROM mnrBill WHERE Notes LIKE '%1002%'"));
                // The shipping of order 1001 is stored as Extra on discount row number 1.
                Assert.Equal(5.0, Convert.ToDouble(Scalar(db, "SELECT Extra FROM mnrBillDisc WHERE Number = 1")));
                Assert.Equal(2L, Convert.ToInt64(Scalar(db, "SELECT COUNT(*) FROM mnrEntry")));
                Assert.NotNull(Scalar(db, "SELECT GrpSyncDate FROM mnrVertexSetting"));

                // A quantity run sends the stock in the shop's store: 10 pens bought, 3 sold.
                Guid buy = Guid.NewGuid(), bill = Guid.NewGuid();
                Sql(db, "INSERT INTO mnrBillType (ID, Number, Name, bIsInput) VALUES (@p0, 2, 'Purchase', 1)", buy);
                Sql(db, "INSERT INTO mnrBill (ID, Number, BillTypeID) VALUES (@p0, 1, @p1)", bill, buy);
                Sql(db, "INSERT INTO mnrBillItem (ID, mnrBillID, MatID, StoreID, Qty1) VALUES (NEWID(), @p0, @p1, @p2, 10)", bill, Pen, Store);
                Sql(db, "UPDATE mnrVertexExport SET bExpQty = 1");
                // Export alone, now with bExpQty set, sends the stock under the shop store mapped
                // to Store.
                Assert.True(await VertexIntServiceSync.Export(setting));
            }

            // Read after the connection is closed; the state reflects both full passes and the
            // quantity export.
            var state = JObject.Parse(await Send("/vertex/state"));
            var category = (JObject)Assert.Single(state["Categories"]);
            Assert.Equal(new[] { "أقلام", "Pens" }, new[] { (string)category["Items"][0]["Name"], (string)category["Items"][1]["Name"] });
            // Two products: the pen and the Unknown material, since empty materials are exported
            // too.
            Assert.Equal(2, ((JArray)state["Products"]).Count);
            Assert.Equal("pen.Png", (string)state["Images"][0]["Files"][0]["FileName"]);
            var pen = (JObject)Assert.Single(state["Products"], p => (string)p["Sku"] == "P-1");
            // 10 bought minus 3 sold.
            Assert.Equal(7.0, (double)pen["ListStore"][0]["Qty"]);
            Assert.Equal(ShopStore, (Guid)pen["ListStore"][0]["ID"]);
            var times = JsonConvert.DeserializeObject<SynchTimeInfo>(File.ReadAllText(history));
            // The full passes record both the import and the export success times.
            Assert.NotNull(times.SuccessImportLastRunTime);
            Assert.NotNull(times.SuccessExportLastRunTime);
        }

        [Fact]
        public async Task ShopThatRefusesTheTokenOrSqlThatRefusesTheLoginRecordsNoImportRun()
        {
            // The ERP holds a token the shop refuses, so the import gets nothing.
            var (db, setting) = await Seed("wrong-token");
            string history = Path.GetTempFileName();
            File.Delete(history);
            using (db)
            {
                await VertexIntServiceSync.VertexServiceIntSync(history, setting);
                // Only the seeded customer remains, and no bill was written.
                Assert.Equal(1L, Convert.ToInt64(Scalar(db, "SELECT COUNT(*) FROM mnrCust")));
                Assert.Equal(0L, Convert.ToInt64(Scalar(db, "SELECT COUNT(*) FROM mnrBill")));
            }
            var times = JsonConvert.DeserializeObject<SynchTimeInfo>(File.ReadAllText(history));
            Assert.NotNull(times.FailedLastRunTime);
            Assert.Null(times.SuccessImportLastRunTime);

            // The history is cleared, then the SQL password is changed so that the database login
            // fails as well.
            File.Delete(history);
            setting.FormInfo.Password = Cryptography.EncryptPlainTextToCipherText("wrong-password");
            await VertexIntServiceSync.VertexServiceIntSync(history, setting);
            Assert.Null(JsonConvert.DeserializeObject<SynchTimeInfo>(File.ReadAllText(history)).SuccessImportLastRunTime);
        }

        [Fact]
        public async Task UnderACommaDecimalCultureAnOrderLineInTheSecondUnitGetsEachUnitsQuantityAndTheExportItsSyncDate()
        {
            var (db, setting) = await Seed("shop-token");
            await Send("/vertex/orders", new
            {
                ID = Guid.NewGuid(), Number = "1003", cDate = "2026-03-03T10:00:00", StoreName = "Main", FirstName = "Sara", LastName = "Ali", CurrencySymbole = "SAR",
                TotalShp = 0.0, TotalVat = 0.0, Total = 90.75,
                ListProduct = new[] { new { Name = "Box", Sku = "B-1", Qty = 1.5, Price = 60.5, VAT = 0.0 } }
            });
            var culture = Thread.CurrentThread.CurrentCulture;
            using (db)
            {
                Sql(db, "INSERT INTO mnrMaterial (ID, Number, Code, Name, GrpID, DefUnit, Unit2Rate, Unit3Rate) VALUES (NEWID(), 3, 'B-1', 'Box', @p0, 2, 12, 4)", Group);
                // de-DE writes 1.5 as "1,5"; Import and Export run under it, and finally restores
                // the thread's culture so later tests are not affected.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    Assert.True(await VertexIntServiceSync.Import(setting));
                    Assert.True(await VertexIntServiceSync.Export(setting));
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }
                // 1.5 boxes of 12 pieces are 18 pieces, which are 4.5 packs of 4.
                using (var cmd = new SqlCommand("SELECT i.Qty1, i.Qty2, i.Qty3, i.Price FROM mnrBillItem i JOIN mnrMaterial m ON m.ID = i.MatID WHERE m.Code = 'B-1'", db))
                using (var reader = cmd.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(new[] { 18.0, 1.5, 4.5, 60.5 }, new[] { Convert.ToDouble(reader[0]), Convert.ToDouble(reader[1]), Convert.ToDouble(reader[2]), Convert.ToDouble(reader[3]) });
                }
                // Export stamps MatSyncDate with today's date.
                Assert.Equal(DateTime.Now.Date, ((DateTime)Scalar(db, "SELECT MatSyncDate FROM mnrVertexSetting")).Date);
            }
        }

        [Fact]
        public void BasicLanguageIsTheFirstOptionFlaggedZeroThatTheShopHas()
        {
            using (var db = new SqlConnection(standIns.ConnectionString("Vertex" + Guid.NewGuid().ToString("N").Substring(0, 8))))
            {
                db.Open();
                Sql(db, "INSERT INTO mnrFileOption (ID, Number, StrValue1) VALUES (NEWID(), 65648, '1,1,0,0')");
                // GetBasicLang reads its connection and logger from static fields, so both must be
                // set before the call.
                VertexIntServiceQuery.connection = db;
                VertexIntServiceQuery._logger = NullLogger.Instance;
                Guid turkish = Guid.NewGuid();
                var shop = new List<Lang> { new Lang { ID = Arabic, Code = "ar" }, new Lang { ID = turkish, Code = "tr" } };
                // The shop also has Arabic, but the expected answer is the Turkish language's ID
                // as a string, the first zero-flagged option the shop has.
                Assert.Equal(turkish.ToString(), VertexIntServiceQuery.GetBasicLang(shop));
            }
        }

        [Fact]
        public void VariantLinesOfOneSkuBecomeOneLineWithTheQuantitiesAdded()
        {
            // Builds one variant line of the SHIRT SKU, with its size as the variant name; price
            // 20 and VAT 3 are the same for every size.
            Product Line(string size, double qty) => new Product
            {
                Sku = "SHIRT", Qty = qty, Price = 20, VAT = 3, ProductVarId = Guid.NewGuid(),
                ProductVar = new ProductVar { Sku = "SHIRT-RED", Name = size, Var1 = new VarItem { ItemName = size } }
            };
            // The hat is a variant line that came without its variant data: it stays as it is.
            var lines = new List<Product> { Line("S", 1), Line("M", 2), new Product { Sku = "CAP", Qty = 1, Price = 5 }, new Product { Sku = "HAT", Qty = 1, ProductVarId = Guid.NewGuid() } };

            // Passed by ref because the method can hand back a different list.
            VertexIntServiceQuery.ReGenerateProductList(ref lines);

            // The S and M lines merge into one, and the CAP and HAT lines are kept, which makes
            // three.
            Assert.Equal(3, lines.Count);
            // 1 + 2 = 3; price and VAT stay per unit (20 and 3) rather than being added, and the
            // size names are joined with " , ".
            Assert.Equal(3, lines[0].Qty);
            Assert.Equal(20, lines[0].Price);
            Assert.Equal(3, lines[0].VAT);
            Assert.Equal("S , M", lines[0].ProductVar.Name);
        }
    }
}
