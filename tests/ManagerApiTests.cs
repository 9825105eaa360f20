/*
 * Checks Apis against the fixture's web API: ApiAuth returns an empty token for TestCompany, and
 * GetSubscriptionsByName returns a Subscribe with an empty OId.
 */
using System.Threading.Tasks;
using ClassLibrary;
using Microsoft.Extensions.Logging.Abstractions;
using WindowsServiceTest;
using Xunit;

namespace Tests
{
    [Collection("StandIns")]
    public class ManagerApiTests
    {
        private readonly StandIns standIns;

        public ManagerApiTests(StandIns standIns)
        {
            this.standIns = standIns;
        }

        [Fact]
        public async Task ManagerGrantsNoTokenAndNoSubscription()
        {
            var info = new UserInfoDTO();
            info.SettingInfoList.Add(new JsonSettingInfo());
            info.SettingInfoList[0].FormInfo.BaseUrl = standIns.WebApisUrl;
            info.SettingInfoList[0].FormInfo.CompanyName = "TestCompany";
            var api = new Apis();

            string token = await api.ApiAuth(NullLogger.Instance, info);
            Assert.Equal("", token);

            // The version 9.1 and a made-up token are passed in; an empty OId means no
            // subscription came back.
            Subscribe subscribe = await api.GetSubscriptionsByName(NullLogger.Instance, info.SettingInfoList[0], 9.1, "any-token");
            Assert.Empty(subscribe.OId);
        }
    }
}
