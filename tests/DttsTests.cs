/*
 * End-to-end tests of the DTTS sync job and its API helpers against the web service at
 * standIns.WebApisUrl. On that service, /dtts/seed registers accounts and drugs, and
 * /dtts/notifications lists every notification received. A typical test seeds the service, builds
 * a catalog with Database, runs the job through Run, then matches each pack's stored Status and
 * NotificationID against what the service received. The assertions use three statuses: 1 for a
 * sent pack with an ID, 2 for a pack held back because its drug is not listed, and 0 for a pack
 * left pending after a refusal or fault. Other tests point the job at a local listener that always
 * faults or at a socket that never answers, or call GetAvailableDrugList and SendRequest directly.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DTTSIntClassLibrary;
using DTTSIntService;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Tests
{
    [Collection("StandIns")]
    public class DttsTests
    {
        /// <summary>
        /// GTINs that Seed registers on the service's drug list, under these drug names.
        /// </summary>
        private const string Panadol = "06285074000291", Brufen = "06285074000307";
        private readonly StandIns standIns;

        public DttsTests(StandIns standIns)
        {
            this.standIns = standIns;
            // The service classes log through static fields, so each test sets them before any
            // call.
            DTTSIntServiceApi._logger = DTTSIntServiceSql._logger = DTTSIntServiceQuery._logger = NullLogger.Instance;
        }

        private async Task<string> Dtts(string path, string json = null)
        {
            using (var client = new HttpClient())
            {
                // GET when no JSON is given, otherwise POST it; EnsureSuccessStatusCode throws on
                // a non-2xx reply, so a failed seed fails the test at once.
                var response = json == null ? await client.GetAsync(standIns.WebApisUrl + path)
                    : await client.PostAsync(standIns.WebApisUrl + path, new StringContent(json, Encoding.UTF8, "application/json"));
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// The account names and passwords must match the rows Database writes into mnrDTTSSetting
        /// and mnrDTTSStore, or the service refuses the job's notifications.
        /// </summary>
        private Task Seed() => Dtts("/dtts/seed", "{\"accounts\":{\"main\":\"main-pw\",\"branch1\":\"pw1\",\"branch2\":\"pw2\"},"
            + "\"drugs\":{\"" + Panadol + "\":\"Panadol\",\"" + Brufen + "\":\"Brufen\"}}");

        /// <summary>
        /// Unknown is never seeded and Later only partway through one test; GlnA and GlnB belong to
        /// the two stores, and GlnC is a party outside them.
        /// </summary>
        private const string Unknown = "06285074999999", Later = "06285074000314", GlnA = "6285000000017", GlnB = "6285000000024", GlnC = "6285000000031";
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test gets its own two store
        /// IDs.
        /// </summary>
        private readonly Guid storeA = Guid.NewGuid(), storeB = Guid.NewGuid();

        private static object Sql(string cs, string sql, params object[] values)
        {
            using (var connection = new SqlConnection(cs))
            using (var command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// A new catalog with the DTTS account (branches on), two branch accounts, and the given packs
        /// as (bill, type, bInOut, store, GTIN, SN, patient ID, GLN of the party the notification names).
        /// </summary>
        private string Database(params (Guid, int, int, Guid, string, string, long, string)[] packs)
        {
            string catalog = "Dtts" + Guid.NewGuid().ToString("N").Substring(0, 8), cs = standIns.ConnectionString(catalog);
            // bBranches = 1 makes each store send under its own account; the main account is kept
            // for stores beyond the allowed count.
            Sql(cs, "INSERT INTO mnrDTTSSetting (URL, bBranches, Account, Password) VALUES (@p0, 1, 'main', 'main-pw')", standIns.WebApisUrl);
            Sql(cs, "INSERT INTO mnrDTTSStore (StoreID, GLN, UserName, Password) VALUES (@p0, @p1, 'branch1', 'pw1')", storeA, GlnA);
            Sql(cs, "INSERT INTO mnrDTTSStore (StoreID, GLN, UserName, Password) VALUES (@p0, @p1, 'branch2', 'pw2')", storeB, GlnB);
            for (int i = 0; i < packs.Length; i++)
            {
                var (bill, type, inOut, store, gtin, sn, patient, gln) = packs[i];
                // Number is the pack's index, so products keep the order given. The GLN column
                // takes @p8 and PatientNationalID takes @p7, matching the tuple order (…, patient,
                // gln). Batch, expiry and bill date are fixed for every pack.
                Sql(cs, "INSERT INTO mnrDTTSBillItem (ID, BillID, Number, BillType, bInOut, BillDate, StoreID, GTIN, SN, BN, XD, GLN, PatientNationalID, PrescriptionID)"
                    + " VALUES (NEWID(), @p0, @p1, @p2, @p3, '2026-12-01', @p4, @p5, @p6, 'B7', '2027-05-31 00:00:00', @p8, @p7, 'RX-9')", bill, i, type, inOut, store, gtin, sn, patient, gln);
            }
            return catalog;
        }

        private async Task<Dictionary<string, (int Status, string NotificationID)>> Run(string catalog, int userCount)
        {
            // userCount is a static the job reads to limit how many branch accounts it uses.
            DTTSIntServiceSync.userCount = userCount;
            // Each catalog gets its own history file in the temp folder; the job must record
            // SuccessExportLastRunTime there after a successful run.
            string history = Path.Combine(Path.GetTempPath(), catalog + "History.json");
            Assert.True(await DTTSIntServiceSync.DTTSServiceIntSync(history, NullLogger.Instance, standIns.Setting(catalog)));
            Assert.NotNull(Newtonsoft.Json.JsonConvert.DeserializeObject<ClassLibrary.SynchTimeInfo>(File.ReadAllText(history)).SuccessExportLastRunTime);
            // Results are keyed by SN, so SNs must be unique within a catalog; a DBNull
            // NotificationID becomes null.
            var packs = new Dictionary<string, (int, string)>();
            using (var connection = new SqlConnection(standIns.ConnectionString(catalog)))
            using (var command = new SqlCommand("SELECT SN, Status, NotificationID FROM mnrDTTSBillItem", connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        packs[reader.GetString(0)] = (reader.GetInt32(1), reader.IsDBNull(2) ? null : reader.GetString(2));
            }
            return packs;
        }

        private async Task<Newtonsoft.Json.Linq.JToken> Notification(string id)
        {
            // Single throws when the ID matches no notification or several, so a pack the job did
            // not send fails the test here.
            return Newtonsoft.Json.Linq.JArray.Parse(await Dtts("/dtts/notifications")).Single(n => (string)n["notificationId"] == id);
        }

        [Fact]
        public async Task JobDownloadsTheDrugListAndNotifiesEachBillUnderItsBranch()
        {
            await Seed();
            // Two packs share the sale bill, and the assertion on their NotificationID requires
            // them to travel in one notification.
            Guid sale = Guid.NewGuid(), transfer = Guid.NewGuid(), accept = Guid.NewGuid();
            // Each pack names the other party: the sale's GLN, branch A receiving B's transfer, B sending what A accepts.
            string catalog = Database((sale, 3, 0, storeA, Panadol, "SN-J1", 1012345678, GlnC), (sale, 3, 0, storeA, Brufen, "SN-J2", 1012345678, GlnC),
                (transfer, 8, -1, storeB, Panadol, "SN-J3", 0, GlnA), (transfer, 8, -1, storeB, Unknown, "SN-J4", 0, GlnA), (accept, 8, 1, storeA, Brufen, "SN-J5", 0, GlnB));

            // With userCount 2 both branches use their own accounts: branch1 for storeA and
            // branch2 for storeB.
            var packs = await Run(catalog, 2);

            string listed = "SELECT COUNT(*) FROM mnrAvailableDrug WHERE GTIN = @p0";
            // The catalog had no drug list, so the job downloaded it into mnrAvailableDrug;
            // Unknown is absent because it was never seeded.
            Assert.Equal(1, Convert.ToInt32(Sql(standIns.ConnectionString(catalog), listed, Brufen)));
            Assert.Equal(0, Convert.ToInt32(Sql(standIns.ConnectionString(catalog), listed, Unknown)));
            Assert.Equal(1, packs["SN-J1"].Status);
            Assert.Equal(packs["SN-J1"].NotificationID, packs["SN-J2"].NotificationID);
            var saleSent = await Notification(packs["SN-J1"].NotificationID);
            Assert.Equal("PharmacySaleService", (string)saleSent["service"]);
            Assert.Equal("branch1", (string)saleSent["account"]);
            Assert.Equal(GlnC, (string)saleSent["fields"]["GLN"]);
            Assert.Equal(new[] { "SN-J1", "SN-J2" }, saleSent["products"].Select(p => (string)p["sn"]));

            // The pack whose drug is not on the drug list is held back; the rest of its bill is sent.
            Assert.Equal((2, (string)null), packs["SN-J4"]);
            var transferSent = await Notification(packs["SN-J3"].NotificationID);
            Assert.Equal("TransferService", (string)transferSent["service"]);
            Assert.Equal("branch2", (string)transferSent["account"]);
            Assert.Equal(GlnA, (string)transferSent["fields"]["TOGLN"]);
            Assert.Single(transferSent["products"]);
            var acceptSent = await Notification(packs["SN-J5"].NotificationID);
            Assert.Equal("AcceptService", (string)acceptSent["service"]);
            Assert.Equal("branch1", (string)acceptSent["account"]);
            Assert.Equal(GlnB, (string)acceptSent["fields"]["FROMGLN"]);
        }

        [Fact]
        public async Task HeldBackPackIsSentOnceItsDrugIsListedAndExtraBranchesUseTheMainAccount()
        {
            await Seed();
            string catalog = Database((Guid.NewGuid(), 5, 0, storeB, Later, "SN-H1", 1012345678, GlnC));
            // A drug list already there is not downloaded again.
            Sql(standIns.ConnectionString(catalog), "INSERT INTO mnrAvailableDrug (ID, GTIN, DrugName) VALUES (NEWID(), @p0, 'Panadol')", Panadol);
            // On this first run Later is neither on the service nor in mnrAvailableDrug, so the
            // pack is held back with status 2 and no ID.
            Assert.Equal((2, (string)null), (await Run(catalog, 1))["SN-H1"]);

            // Later is listed both on the service and locally, because the job does not download
            // again while mnrAvailableDrug has rows.
            await Dtts("/dtts/seed", "{\"drugs\":{\"" + Later + "\":\"New drug\"}}");
            Sql(standIns.ConnectionString(catalog), "INSERT INTO mnrAvailableDrug (ID, GTIN, DrugName) VALUES (NEWID(), @p0, 'New drug')", Later);
            // The second run on the same catalog picks up the held-back pack; its bill type 5 goes
            // to PharmacySaleCancelService.
            var pack = (await Run(catalog, 1))["SN-H1"];
            Assert.Equal(1, pack.Status);
            // The subscription allows one account: the first branch's; the second sends under the main one.
            var sent = await Notification(pack.NotificationID);
            Assert.Equal("PharmacySaleCancelService", (string)sent["service"]);
            Assert.Equal("main", (string)sent["account"]);
        }

        [Fact]
        public async Task RefusedBillStaysPendingWhileTheOthersAreSent()
        {
            await Seed();
            // A national ID of the wrong length makes the service refuse that bill.
            string catalog = Database((Guid.NewGuid(), 3, 0, storeA, Panadol, "SN-R1", 12, GlnC), (Guid.NewGuid(), 3, 0, storeA, Brufen, "SN-R2", 1012345678, GlnC));
            // The bill with the 12 stays at status 0 with no ID, while the other bill from the
            // same store is still sent.
            var packs = await Run(catalog, 2);
            Assert.Equal((0, (string)null), packs["SN-R1"]);
            Assert.Equal(1, packs["SN-R2"].Status);
        }

        [Fact]
        public async Task FaultReplyLeavesItsBillPendingAndTheOtherBillsAreStillSent()
        {
            // A service that answers every notification with a fault and status 200.
            var service = new HttpListener();
            string url = "http://127.0.0.1:" + StandIns.FreePort();
            service.Prefixes.Add(url + "/");
            service.Start();
            int requests = 0;
            // The background loop answers each request with a SOAP fault body and the default
            // status 200, until the listener is stopped.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var context = await service.GetContextAsync();
                    // Interlocked, because the count is written on the loop's thread and read by
                    // the test thread.
                    Interlocked.Increment(ref requests);
                    byte[] fault = Encoding.UTF8.GetBytes("<S:Envelope xmlns:S=\"http://schemas.xmlsoap.org/soap/envelope/\"><S:Body><S:Fault><faultcode>S:Server</faultcode><faultstring>busy</faultstring></S:Fault></S:Body></S:Envelope>");
                    context.Response.OutputStream.Write(fault, 0, fault.Length);
                    context.Response.Close();
                }
            });
            string catalog = Database((Guid.NewGuid(), 3, 0, storeA, Panadol, "SN-F1", 1012345678, GlnC), (Guid.NewGuid(), 8, -1, storeB, Panadol, "SN-F2", 0, GlnA),
                (Guid.NewGuid(), 8, -1, storeB, Unknown, "SN-F3", 0, GlnA));
            // The job is pointed at the faulting listener. Panadol is listed locally so the job
            // skips the drug list download, and every request counted is a notification.
            Sql(standIns.ConnectionString(catalog), "UPDATE mnrDTTSSetting SET URL = @p0", url);
            Sql(standIns.ConnectionString(catalog), "INSERT INTO mnrAvailableDrug (ID, GTIN, DrugName) VALUES (NEWID(), @p0, 'Panadol')", Panadol);

            var packs = await Run(catalog, 2);
            service.Stop();
            // Two requests: one for SN-F1's bill and one for SN-F2's bill. SN-F3's bill holds only
            // the unlisted drug, so it is held back and never sent.
            Assert.Equal(2, requests);
            Assert.Equal((0, (string)null), packs["SN-F1"]);
            Assert.Equal((0, (string)null), packs["SN-F2"]);
            Assert.Equal((2, (string)null), packs["SN-F3"]);
        }

        [Fact]
        public async Task UnansweringDatabaseServerEndsTheRunInsteadOfHanging()
        {
            // The port accepts connections but never answers the login.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            var setting = standIns.Setting("Dtts");
            // "host,port" is SqlClient's syntax for a server on a given port.
            setting.FormInfo.Servername = "127.0.0.1," + ((IPEndPoint)silent.LocalEndpoint).Port;
            var run = Task.Run(() => DTTSIntServiceSync.DTTSServiceIntSync(Path.GetTempFileName(), NullLogger.Instance, setting));
            // WhenAny returns whichever task ends first; if the 90-second delay wins, Assert.Same
            // fails, so the job must give up on its own and return false.
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(90))));
            silent.Stop();
            Assert.False(await run);
        }

        [Fact]
        public async Task DrugListIsReadWithTheFirstBranchAccountOrTheMainOne()
        {
            await Seed();
            // Branches are on, so the first store's account reads the list and the wrong main
            // password does not matter.
            var branches = new DTTSSetting { URL = standIns.WebApisUrl, bBranches = true, Account = "main", Password = "wrong" };
            var drugs = await DTTSIntServiceApi.GetAvailableDrugList(branches, new List<Store> { new Store { userName = "branch1", password = "pw1" } });
            Assert.Equal("Brufen", drugs.Single(d => d.GTIN == Brufen).DrugName);
            Assert.Contains(drugs, d => d.GTIN == Panadol);

            // Without branches the main account is used; the service refuses its wrong password.
            branches.bBranches = false;
            // The refused read is expected to give an empty list, not an exception.
            Assert.Empty(await DTTSIntServiceApi.GetAvailableDrugList(branches, new List<Store> { new Store { userName = "branch1", password = "pw1" } }));
        }

        [Fact]
        public async Task EachBillTypeIsSentToItsServiceWithItsHeader()
        {
            await Seed();
            var setting = new DTTSSetting { URL = standIns.WebApisUrl, Account = "branch2", Password = "pw2" };
            string product = DTTSIntServiceSql.GetSetting.ProductTemplate(3).Replace("{{GTIN}}", Panadol).Replace("{{SN}}", "SN-T1")
                .Replace("{{BN}}", "B1").Replace("{{XD}}", "2027-05-31");
            // One header carries every field any service needs; each service sends only its own,
            // as listed in expected.
            var header = new DrugHeader { PrescriptionDate = new DateTime(2026, 12, 1), GLN = "6285000000017", PatientNationalID = "1012345678", PrescriptionID = "RX-1", DR = "3", Explanation = "broken" };
            var sent = new List<string>();
            // Bill type 8 goes to TransferService when bInOut is -1 and to AcceptService when it
            // is 1.
            foreach (var (type, inOut) in new[] { (3, 0), (5, 0), (7, 0), (8, -1), (8, 1) })
            {
                string reply = await DTTSIntServiceSync.SendRequest(product, header, setting, type, inOut);
                // Each reply is XML with a single NOTIFICATIONID element, collected in send order
                // so it lines up with expected.
                sent.Add(System.Xml.Linq.XElement.Parse(reply).Descendants("NOTIFICATIONID").Single().Value);
            }
            var received = Newtonsoft.Json.Linq.JArray.Parse(await Dtts("/dtts/notifications"));
            var expected = new[] { ("PharmacySaleService", "PRESCRIPTIONDATE", "2026-12-01"), ("PharmacySaleCancelService", "PATIENTNATIONALID", "1012345678"),
                ("DeactivationService", "DR", "3"), ("TransferService", "TOGLN", "6285000000017"), ("AcceptService", "FROMGLN", "6285000000017") };
            for (int i = 0; i < sent.Count; i++)
            {
                var notification = received.Single(n => (string)n["notificationId"] == sent[i]);
                Assert.Equal(expected[i].Item1, (string)notification["service"]);
                Assert.Equal("branch2", (string)notification["account"]);
                Assert.Equal(expected[i].Item3, (string)notification["fields"][expected[i].Item2]);
                Assert.Equal("SN-T1", (string)notification["products"][0]["sn"]);
            }
        }
    }
}
