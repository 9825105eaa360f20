/*
 * Runs the ZATCA e-invoicing sync of SaudiIntServiceSync against the StandIns fixture. Seed
 * creates a catalog with a ZATCA settings row whose BASE_URL points at the fixture's /zatca API,
 * plus customers, a material and four bills, and returns its JsonSettingInfo for Sync or CallPack.
 * The tests then read ZATCA_EGS_DETAILS, mnrBillIntegration, mnrBill and the invoice XML written
 * under DataPath to check onboarding, reporting and clearance, the version gate, a refused OTP and
 * a refused hash. AppVersion, CurrentPath and the bill ids are static and shared by all tests in
 * the class.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using ClassLibrary;
using Microsoft.Extensions.Logging.Abstractions;
using SaudiIntClassLibrary;
using SaudiIntService;
using Xunit;

namespace Tests
{
    [Collection("StandIns")]
    public class SaudiTests
    {
        private readonly StandIns standIns;
        /// <summary>
        /// One temp directory per class load, ending in a separator; invoices are read back from
        /// its Invoices folder as &lt;bill id&gt;.xml.
        /// </summary>
        private static readonly string DataPath = Path.Combine(Path.GetTempPath(), "saudi-" + Guid.NewGuid().ToString("N")) + "/";
        /// <summary>
        /// Static so tests can find these bills after Seed; each Seed puts them into a fresh
        /// catalog.
        /// </summary>
        private static readonly Guid SimplifiedBill = Guid.NewGuid(), StandardBill = Guid.NewGuid(), ReturnBill = Guid.NewGuid();

        public SaudiTests(StandIns standIns)
        {
            this.standIns = standIns;
            // 9.1 equals the default version Seed records, so a catalog seeded with "9.0" is older
            // than the app.
            RalvaRex_Integration_Service.Config.AppVersion = 9.1;
            SaudiIntServiceSync.CurrentPath = DataPath;
        }

        /// <summary>
        /// Opens its own connection for each query, so it needs no open connection from the caller.
        /// </summary>
        private object Scalar(string catalog, string sql)
        {
            using (var connection = new SqlConnection(standIns.ConnectionString(catalog)))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// A catalog at the app's version with the ZATCA settings row and four bills: a simplified
        /// sale, a standard sale (its customer has a VAT number), a return of the first sale (LinkID)
        /// and a purchase from a supplier with a VAT number, one price with three decimals that the
        /// sync rounds.
        /// </summary>
        private JsonSettingInfo Seed(string otp, string version = "9.1")
        {
            string catalog = "Db" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // A null version skips recording any version in the catalog.
            if (version != null)
                new FileInfoInserter(NullLogger.Instance).InsertFileInfo(standIns.ConnectionString(catalog), version);
            Guid sale = Guid.NewGuid(), ret = Guid.NewGuid(), purchase = Guid.NewGuid(), walkIn = Guid.NewGuid(), company = Guid.NewGuid(), item = Guid.NewGuid();
            // Worked totals: bill 1 is 3 × 33.333 = 99.999 plus VAT 15, shown as 115.00; bill 2 is
            // 2 × 100 − 10 discount = 190 plus VAT 28.5 = 218.50; bill 3 returns 1 × 50 plus 7.5
            // and links to bill 1.
            string sql = @"INSERT INTO ZATCA_SETTING (ID, GENERATE_CERTIFICATE, ENVIRONMENT, IS_HOTEL, BASE_URL, OTP, COMMON_NAME, SERIAL_NUMBER, ORGANIZATION_IDENTIFIER, ORGANIZATION_UNIT_NAME, ORGANIZATION_NAME, COUNTRY_NAME, INVOICE_TYPE, LOCATION_ADDRESS, INDUSTRY_BUSINESS_CATEGORY, CRN, STREET_NAME, BUILDING_NUMBER, CITY_SUBDIVISION_NAME, CITY_NAME, POSTAL_ZONE)
                VALUES (1, 1, 0, 0, @Url, @Otp, 'EGS1', '1-Ralvarex|2-9.1|3-ed22f1d8', '399999999900003', 'Riyadh Branch', 'Test Trading Co', 'SA', '1100', 'Riyadh', 'Retail', '1010010000', 'King Fahd Road', '1234', 'Olaya', 'Riyadh', '12345');
                INSERT INTO mnrBillType (ID, Name, bIsInput) VALUES (@Sale, 'Sales', 0);
                INSERT INTO mnrBillType (ID, Name, bIsInput) VALUES (@Ret, 'Sales return', 1);
                INSERT INTO mnrBillType (ID, Name, bIsInput) VALUES (@Purchase, 'Purchases', 1);
                INSERT INTO mnrCust (ID, Name) VALUES (@WalkIn, 'Walk-in customer');
                INSERT INTO mnrCust (ID, Name, RegistrationNum) VALUES (@Company, 'Buyer Co', '300000000000003');
                INSERT INTO mnrMaterial (ID, Name) VALUES (@Item, 'Coffee');
                INSERT INTO mnrBill (ID, Number, Date, BillTypeID, CustID, TotalDisc, TotalExtra, VAT) VALUES (@B1, 1, '2026-01-01 10:00:00', @Sale, @WalkIn, 0, 0, 15);
                INSERT INTO mnrBill (ID, Number, Date, BillTypeID, CustID, TotalDisc, TotalExtra, VAT) VALUES (@B2, 2, '2026-01-01 11:00:00', @Sale, @Company, 10, 0, 28.5);
                INSERT INTO mnrBill (ID, Number, Date, BillTypeID, CustID, TotalDisc, TotalExtra, VAT, Notes, LinkID) VALUES (@B3, 3, '2026-01-01 12:00:00', @Ret, @WalkIn, 0, 0, 7.5, 'till 7', @B1);
                INSERT INTO mnrBill (ID, Number, Date, BillTypeID, CustID, TotalDisc, TotalExtra, VAT) VALUES (@B4, 4, '2026-01-01 11:30:00', @Purchase, @Company, 0, 0, 30);
                INSERT INTO mnrBillItem (ID, mnrBillID, Number, MatID, Qty1, Price, Disc, VAT, VATRatio) VALUES (NEWID(), @B1, 1, @Item, 3, 33.333, 0, 15, 15);
                INSERT INTO mnrBillItem (ID, mnrBillID, Number, MatID, Qty1, Price, Disc, VAT, VATRatio) VALUES (NEWID(), @B2, 1, @Item, 2, 100, 0, 28.5, 15);
                INSERT INTO mnrBillItem (ID, mnrBillID, Number, MatID, Qty1, Price, Disc, VAT, VATRatio) VALUES (NEWID(), @B3, 1, @Item, 1, 50, 0, 7.5, 15);
                INSERT INTO mnrBillItem (ID, mnrBillID, Number, MatID, Qty1, Price, Disc, VAT, VATRatio) VALUES (NEWID(), @B4, 1, @Item, 2, 100, 0, 30, 15);";
            using (var connection = new SqlConnection(standIns.ConnectionString(catalog)))
            using (var command = new SqlCommand(sql, connection))
            {
                // The purchase gets a fresh id that no test keeps; it is covered by the count of
                // three integration rows.
                foreach (var (name, value) in new (string, object)[] { ("@Url", standIns.WebApisUrl + "/zatca"), ("@Otp", otp), ("@Sale", sale), ("@Ret", ret), ("@Purchase", purchase), ("@WalkIn", walkIn),
                    ("@Company", company), ("@Item", item), ("@B1", SimplifiedBill), ("@B2", StandardBill), ("@B3", ReturnBill), ("@B4", Guid.NewGuid()) })
                    command.Parameters.AddWithValue(name, value);
                connection.Open();
                command.ExecuteNonQuery();
            }
            // The returned setting's FormInfo.DbSql names this catalog, which the tests use to
            // query it.
            return standIns.Setting(catalog);
        }

        private Task<bool> Sync(JsonSettingInfo setting, Microsoft.Extensions.Logging.ILogger logger = null)
        {
            // Each call gets a new empty temp file as its history path, so runs share no history.
            return SaudiIntServiceSync.SaudiServiceIntSync(Path.GetTempFileName(), logger ?? NullLogger.Instance, setting);
        }

        [Fact]
        public async Task OnboardsThenReportsSimplifiedAndClearsStandardBillsOnce()
        {
            JsonSettingInfo setting = Seed("123345");
            string catalog = setting.FormInfo.DbSql;
            // A settings file without a database list: the entry's own database is synced.
            setting.FormInfo.DatabaseList = null;
            // ListLogger collects every logged line so the log text can be searched.
            var logger = new ServiceTickTests.ListLogger();

            Assert.True(await Sync(setting, logger));

            // Onboarding stored a request id for the unit.
            Assert.NotEqual("", Scalar(catalog, "SELECT REQUEST_ID FROM ZATCA_EGS_DETAILS"));
            // The responses are logged without the compliance and production tokens and secrets.
            string log = string.Join("\n", logger.Lines);
            Assert.Contains("ISSUED", log);
            Assert.DoesNotContain((string)Scalar(catalog, "SELECT SECRET FROM ZATCA_EGS_DETAILS"), log);
            // The pattern matches a binarySecurityToken or secret value whose first character is
            // neither an asterisk nor a quote, so only masked or empty values pass.
            Assert.DoesNotMatch("\"(binarySecurityToken|secret)\":\"[^*\"]|userName : T", log);
            // ICV 3 counts the three bills sent: the simplified sale, the standard sale and the
            // return.
            Assert.Equal(3, Convert.ToInt32(Scalar(catalog, "SELECT LAST_ICV FROM ZATCA_EGS_DETAILS")));
            Assert.Equal(3, Convert.ToInt32(Scalar(catalog, "SELECT COUNT(*) FROM mnrBillIntegration WHERE SystemFlag = 5 AND Status = 1")));
            // The integration response holds the base64 QR text, whose decoded form carries the
            // seller name and the 115.00 total.
            string localQr = (string)Scalar(catalog, "SELECT BillApiResponse FROM mnrBillIntegration WHERE BillID = '" + SimplifiedBill + "'");
            Assert.Contains("Test Trading Co", Encoding.UTF8.GetString(Convert.FromBase64String(localQr)));
            Assert.Contains("115.00", Encoding.UTF8.GetString(Convert.FromBase64String(localQr)));
            string clearedQr = (string)Scalar(catalog, "SELECT EFaturaNumber FROM mnrBill WHERE ID = '" + StandardBill + "'");
            // For the standard bill the cleared QR is written both to EFaturaNumber and to the
            // integration response, with the 218.50 total.
            Assert.Equal(clearedQr, Scalar(catalog, "SELECT BillApiResponse FROM mnrBillIntegration WHERE BillID = '" + StandardBill + "'"));
            Assert.Contains("218.50", Encoding.UTF8.GetString(Convert.FromBase64String(clearedQr)));
            // The return is a credit note referring to the sale it returns; the purchase is not sent.
            var creditNote = XElement.Load(Path.Combine(DataPath, "Invoices", ReturnBill + ".xml"));
            XNamespace cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2", cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
            Assert.Equal("381", creditNote.Element(cbc + "InvoiceTypeCode").Value);
            // The reference ID is "1", the Number of the sale the return links to through LinkID.
            Assert.Equal("1", creditNote.Element(cac + "BillingReference").Descendants(cbc + "ID").Single().Value);

            // A second run finds every bill already sent: no new rows and the ICV unchanged.
            Assert.True(await Sync(setting));
            Assert.Equal(3, Convert.ToInt32(Scalar(catalog, "SELECT COUNT(*) FROM mnrBillIntegration")));
            Assert.Equal(3, Convert.ToInt32(Scalar(catalog, "SELECT LAST_ICV FROM ZATCA_EGS_DETAILS")));
        }

        [Fact]
        public async Task OldDatabaseVersionStopsThePassBeforeOnboarding()
        {
            JsonSettingInfo setting = Seed("123345", "9.0");

            // CallPack on entry 0 returns false for the 9.0 catalog, and the empty tables show it
            // stopped before onboarding.
            Assert.False(await SaudiIntServiceSync.CallPack(NullLogger.Instance, 0, setting));
            Assert.Equal(0, Convert.ToInt32(Scalar(setting.FormInfo.DbSql, "SELECT COUNT(*) FROM ZATCA_EGS_DETAILS")));
            Assert.Equal(0, Convert.ToInt32(Scalar(setting.FormInfo.DbSql, "SELECT COUNT(*) FROM mnrBillIntegration")));
        }

        [Fact]
        public async Task RefusedOtpLeavesTheUnitUnregisteredAndTheBillsUnsent()
        {
            // An empty OTP is refused by the ZATCA API.
            JsonSettingInfo setting = Seed("");

            // The sync still reports true while no unit is registered and no bill is sent.
            Assert.True(await Sync(setting));
            Assert.Equal(0, Convert.ToInt32(Scalar(setting.FormInfo.DbSql, "SELECT COUNT(*) FROM ZATCA_EGS_DETAILS")));
            Assert.Equal(0, Convert.ToInt32(Scalar(setting.FormInfo.DbSql, "SELECT COUNT(*) FROM mnrBillIntegration")));
        }

        [Fact]
        public async Task InvoiceWithAWrongHashIsRecordedAsRefused()
        {
            JsonSettingInfo setting = Seed("123345");
            string catalog = setting.FormInfo.DbSql;
            // The first sync onboards the unit and writes the signed XML this test reads back.
            Assert.True(await Sync(setting));

            using (var connection = new SqlConnection(standIns.ConnectionString(catalog)))
            {
                connection.Open();
                // The query class reads through this static connection.
                SaudiIntServiceQuery.connection = connection;
                ZATCAEGSDETAILSModel details = SaudiIntServiceQuery.Get_ZATCA_EGS_DETAILS();
                string signed = File.ReadAllText(Path.Combine(DataPath, "Invoices", SimplifiedBill + ".xml"));
                // The body carries the simplified bill's signed XML, but its hash field is not
                // computed from that invoice.
                var body = new InvoiceBody { invoiceHash = Convert.ToBase64String(new byte[32]), uuid = SimplifiedBill.ToString(), invoice = SaudiIntUBL.Base64Encode(signed) };

                // "1010010000" is the CRN seeded in ZATCA_SETTING; the call returns true even
                // though the invoice is refused.
                Assert.True(await new SaudiIntServiceApi().ReportingorClearance("local QR", "1010010000", body, "0", setting, connection, details));
            }
            // The refusal is stored as Status 0 with an empty API response and the reason in
            // Response.
            Assert.Equal(0, Convert.ToInt32(Scalar(catalog, "SELECT Status FROM mnrBillIntegration WHERE BillID = '" + SimplifiedBill + "'")));
            Assert.Equal("", Scalar(catalog, "SELECT BillApiResponse FROM mnrBillIntegration WHERE BillID = '" + SimplifiedBill + "'"));
            Assert.Contains("invalidInvoiceHash", (string)Scalar(catalog, "SELECT Response FROM mnrBillIntegration WHERE BillID = '" + SimplifiedBill + "'"));
        }
    }
}
