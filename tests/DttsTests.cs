using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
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
        private const string Panadol = "06285074000291", Brufen = "06285074000307";
        private readonly StandIns standIns;

        public DttsTests(StandIns standIns)
        {
            this.standIns = standIns;
            DTTSIntServiceApi._logger = DTTSIntServiceSql._logger = DTTSIntServiceQuery._logger = NullLogger.Instance;
        }

        private async Task<string> Dtts(string path, string json = null)
        {
            using (var client = new HttpClient())
            {
                var response = json == null ? await client.GetAsync(standIns.WebApisUrl + path)
                    : await client.PostAsync(standIns.WebApisUrl + path, new StringContent(json, Encoding.UTF8, "application/json"));
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        private Task Seed() => Dtts("/dtts/seed", "{\"accounts\":{\"main\":\"main-pw\",\"branch1\":\"pw1\",\"branch2\":\"pw2\"},"
            + "\"drugs\":{\"" + Panadol + "\":\"Panadol\",\"" + Brufen + "\":\"Brufen\"}}");

        [Fact]
        public async Task DrugListIsReadWithTheFirstBranchAccountOrTheMainOne()
        {
            await Seed();
            var branches = new DTTSSetting { URL = standIns.WebApisUrl, bBranches = true, Account = "main", Password = "wrong" };
            var drugs = await DTTSIntServiceApi.GetAvailableDrugList(branches, new List<Store> { new Store { userName = "branch1", password = "pw1" } });
            Assert.Equal(new[] { Panadol, Brufen }, drugs.ConvertAll(d => d.GTIN));
            Assert.Equal("Brufen", drugs[1].DrugName);

            // Without branches the main account is used; the service refuses its wrong password.
            branches.bBranches = false;
            Assert.Empty(await DTTSIntServiceApi.GetAvailableDrugList(branches, new List<Store> { new Store { userName = "branch1", password = "pw1" } }));
        }

        [Fact]
        public async Task EachBillTypeIsSentToItsServiceWithItsHeader()
        {
            await Seed();
            var setting = new DTTSSetting { URL = standIns.WebApisUrl, Account = "branch2", Password = "pw2" };
            string product = DTTSIntServiceSql.GetSetting.ProductTemplate(3).Replace("{{GTIN}}", Panadol).Replace("{{SN}}", "SN-T1")
                .Replace("{{BN}}", "B1").Replace("{{XD}}", "2027-05-31");
            var header = new DrugHeader { PrescriptionDate = new DateTime(2026, 12, 1), GLN = "6285000000017", PatientNationalID = "1012345678", PrescriptionID = "RX-1", DR = "3", Explanation = "broken" };
            var sent = new List<string>();
            foreach (var (type, inOut) in new[] { (3, 0), (5, 0), (7, 0), (8, -1), (8, 1) })
            {
                string reply = await DTTSIntServiceSync.SendRequest(product, header, setting, type, inOut);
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

        [Fact]
        public async Task RefusedNotificationGivesAnEmptyReply()
        {
            await Seed();
            var setting = new DTTSSetting { URL = standIns.WebApisUrl, Account = "main", Password = "main-pw" };
            string product = DTTSIntServiceSql.GetSetting.ProductTemplate(3).Replace("{{GTIN}}", Panadol).Replace("{{SN}}", "SN-R1")
                .Replace("{{BN}}", "B1").Replace("{{XD}}", "2027-05-31");
            // A national ID of the wrong length is refused by the service.
            var header = new DrugHeader { PrescriptionDate = new DateTime(2026, 12, 1), GLN = "6285000000017", PatientNationalID = "12", PrescriptionID = "RX-2" };
            Assert.Equal("", await DTTSIntServiceSync.SendRequest(product, header, setting, 3, 0));
        }
    }
}
