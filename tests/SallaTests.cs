using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ClassLibrary;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using SallaIntegration.Models;
using SallaIntServiceApi;
using Xunit;

namespace Tests
{
    [Collection("StandIns")]
    public class SallaTests
    {
        private readonly StandIns standIns;

        public SallaTests(StandIns standIns)
        {
            this.standIns = standIns;
            SallaServiceApi.AccountsURL = standIns.WebApisUrl + "/oauth2/token";
            SallaServiceApi.BaseURL = standIns.WebApisUrl + "/admin/v2/";
            SallaServiceApi._logger = NullLogger.Instance;
        }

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
            JObject tokens = await Post("/salla/apps", new { client_id = clientId, client_secret = secret });
            SallaServiceApi.SallaOAuth2Obj = new SallaOAuth2Client { client_id = clientId, client_secret = secret, redirectUri = "http://localhost:8081/" };
            SallaServiceApi.OAuth2TokenDataObj = new OAuth2TokenData();
            SallaServiceApi.OAuth2TokenDataObj.OAuth2Responseobj.access_token = (string)tokens["access_token"];
            SallaServiceApi.OAuth2TokenDataObj.OAuth2Responseobj.refresh_token = (string)tokens["refresh_token"];
            return tokens;
        }

        [Fact]
        public async Task RefreshTokenNeedsTheClientSecretAndReplacesThePair()
        {
            JObject tokens = await InstallApp("refresh-client", "right-secret");

            SallaServiceApi.SallaOAuth2Obj.client_secret = "wrong-secret";
            Assert.False(await SallaServiceApi.OAuth2RefreshTokenApiAsync());
            Assert.Equal((string)tokens["refresh_token"], SallaServiceApi.OAuth2TokenDataObj.OAuth2Responseobj.refresh_token);

            SallaServiceApi.SallaOAuth2Obj.client_secret = "right-secret";
            Assert.True(await SallaServiceApi.OAuth2RefreshTokenApiAsync());
            Assert.NotEqual((string)tokens["refresh_token"], SallaServiceApi.OAuth2TokenDataObj.OAuth2Responseobj.refresh_token);

            // The old refresh token is spent.
            SallaServiceApi.OAuth2TokenDataObj.OAuth2Responseobj.refresh_token = (string)tokens["refresh_token"];
            Assert.False(await SallaServiceApi.OAuth2RefreshTokenApiAsync());
        }
    }
}
