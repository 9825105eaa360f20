/*
 * Sends JSON requests to a configured service over HTTP and returns the response body as a string.
 * ApiAuth and GetSubscribeFromManager build their URL and body, then call ApiRequest. ApiRequest
 * chooses the Authorization header from AuthorizationType: 1 uses the csidsResponse credentials
 * and 2 uses the ComplianceResponse credentials, both as Basic, while any other value sends the
 * given token as Bearer. Both response objects are static and shared by every instance, so they
 * must be filled before a type 1 or 2 request. Failures are logged and give an empty string or a
 * default object instead of an exception.
 */
using ClassLibrary;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SaudiIntClassLibrary;
using Serilog.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using StringContent = System.Net.Http.StringContent;
namespace SaudiIntegService
{
    public class SaudiApi
    {
        /// <summary>
        /// Each pair is added to every request this instance sends, after the Authorization header.
        /// </summary>
        public List<Tuple<string, string>> Headers = new List<Tuple<string, string>>();
        public static ComplianceResponse ComplianceResponse = new ComplianceResponse();
        public static ComplianceResponse csidsResponse = new ComplianceResponse();
        /// <summary>
        /// Only 1 and 2 switch ApiRequest to Basic credentials; every other value sends a Bearer
        /// token.
        /// </summary>
        public int AuthorizationType = 0;
        public async Task<string> ApiAuth(ILogger _logger, UserInfoDTO UserInfoobj)
        {
            string resualt = "";

            try
            {
                // Only the first settings entry is read. An empty list throws here, the exception
                // is caught and logged, and the method returns an empty string.
                var buildingsUrl = UserInfoobj.SettingInfoList[0].FormInfo.BaseUrl + "/api/User/apiAuth";
                var sublogObj = JsonConvert.SerializeObject(UserInfoobj.Authentication);

                // The token is empty, so in Bearer mode the header is just "Bearer ". The body is
                // never empty here, so the request is a POST.
                resualt = await ApiRequest(_logger, buildingsUrl, "", sublogObj);
            }
            catch (Exception ex)
            {
                _logger.LogError("ApiAuth" + ex.Message);
                
            }
            return resualt;
        }

        public async Task<Subscribe> GetSubscribeFromManager(ILogger _logger, JsonSettingInfo JsonSettingInfo, string Token)
        {
            string ApiRequestResualt = "";
            var Resualt1 = new Subscribe();
           
            try
            {
                var _subscribe = new Subscribe();
                var sublogObj = new SubscribeParams();
               
                sublogObj.AppId = Guid.Parse("00000000-0000-0000-0000-000000000000");
                sublogObj.SubscriptionName = JsonSettingInfo.FormInfo.CompanyName;
                sublogObj.SubscriptionId = Guid.Empty;
                sublogObj.SubscriptionDomainName = "";


                var buildingsUrl = JsonSettingInfo.FormInfo.BaseUrl + "/api/Subscription/GetSubApplication";
                var resualtOBJ = JsonConvert.SerializeObject(sublogObj);


                ApiRequestResualt = await ApiRequest(_logger, buildingsUrl, Token, resualtOBJ);

                // ApiRequest returns an empty string only when the call threw or the body was
                // empty. A non-success reply body is still returned and deserialized here.
                if (ApiRequestResualt != "")
                {
                    Resualt1 = JsonConvert.DeserializeObject<Subscribe>(ApiRequestResualt);
                    if (Resualt1 == null)
                    {
                        Resualt1 = _subscribe;
                    }
                    else if (Resualt1.IsActive.Value)
                    {
                        if (Resualt1.OId == null)
                        {
                            _subscribe.OId = new List<int>() { 1006 };
                        }
                    }
                    else
                    {
                        _subscribe.OId = new List<int>();
                    }
                    
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("GetSubscribeFromManager" + ex.Message);
            }
            return Resualt1;
        }

        public async Task<string> ApiRequest(ILogger _logger, string Domain, string Token, string Body)
        {
            string JsonData = "";
            try
            {
                using (var Client = new HttpClient())
                {
                    Client.BaseAddress = new Uri(Domain);
                    // Long timeout, so a stalled call can hold the caller for up to 30 minutes
                    // before the catch logs it.
                    Client.Timeout = TimeSpan.FromMinutes(30);
                    var content = new StringContent(Body, Encoding.UTF8, "application/json");
                    if (AuthorizationType == 1 || AuthorizationType == 2)
                    {
                        var BinarySecurityToken = "";
                        var Secret = "";
                        if (AuthorizationType == 1)
                        {
                            BinarySecurityToken = csidsResponse.binarySecurityToken;
                            Secret = csidsResponse.secret;
                        }
                        else
                        {
                            BinarySecurityToken = ComplianceResponse.binarySecurityToken;
                            Secret = ComplianceResponse.secret;
                        }

                        // Basic credentials are "token:secret" in base64. For example, "ab" and
                        // "cd" give "ab:cd", which encodes to "YWI6Y2Q=".
                        var x = BinarySecurityToken + ":" + Secret;

                        var Encode = Convert.ToBase64String(Encoding.Default.GetBytes(x));

                        Client.DefaultRequestHeaders.Add("Authorization", "Basic " + Encode);
                    }
                    else
                    {
                        Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + Token);
                    }

                    foreach (var item in Headers)
                    {
                        Client.DefaultRequestHeaders.Add(item.Item1, item.Item2);
                    }

                    Client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue()
                    {
                        NoCache = true
                    };
                    // An empty body selects GET. GetStringAsync throws on a non-success status, so
                    // that case reaches the catch and returns an empty string.
                    if (Body == "")
                    {
                        JsonData = await Client.GetStringAsync(Domain);
                        return JsonData;

                    }
                    else
                    {
                        HttpResponseMessage response = await Client.PostAsync(Domain, content);
                        if (response.IsSuccessStatusCode)
                        {

                            JsonData = await response.Content.ReadAsStringAsync();

                            return JsonData;
                            

                        }

                        // The error body is read and later returned after logging, so callers
                        // receive it just as they would a success body.
                        JsonData = await response.Content.ReadAsStringAsync();
                        _logger.LogError(response.StatusCode.ToString() + "API not OK response    " + response.Content);

                         
                    }

                }

            }
            catch (Exception ex)
            {
                _logger.LogError(Domain + ex.Message);

            }

            // Reached after a non-success POST, which returns the error body, or after an
            // exception, which returns whatever JsonData held (usually empty).
            return JsonData;

        }


    }
}
