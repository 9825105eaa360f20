/*
 * Calls a remote management API over HTTP to get an auth token and to find out which applications
 * a company subscribes to, turning subscription records into a Subscribe that holds numeric OId
 * codes. ApiAuth posts fixed credentials to the BaseUrl of the first settings entry. ApiRequest is
 * a general bearer-token GET or POST, which GetSubscribeFromManager uses, while
 * GetSubscriptionsByName sends its own GET. Each method creates and disposes its own HttpClient
 * and catches errors, returning an empty string or an empty Subscribe instead of throwing.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Data.SqlClient;
using Newtonsoft.Json;
using ClassLibrary;
using CommonDll;
using System.Windows.Forms;
using System.Net.Http.Headers;

namespace WindowsServiceTest
{
    public class Apis
    {
        /// <summary>
        /// Returns the raw response body when the post succeeds and an empty string otherwise; a
        /// null UserInfoobj means no request is sent. Errors from the post go to the console, while
        /// earlier errors, such as an empty SettingInfoList, go to the logger.
        /// </summary>
        public async Task<string> ApiAuth(ILogger _logger,UserInfoDTO UserInfoobj)
        {
            string content1 = "";
            try
            {
                Authentication objauth = new Authentication();
                objauth.userName = "api_user";
                objauth.password = "<password>";
                objauth.periodType = 2;
                objauth.period = 5;

                if (UserInfoobj != null)
                {
                    // BaseUrl is used as stored, so a trailing slash on it would produce a double
                    // slash before "api".
                    string uri = (UserInfoobj.SettingInfoList[0].FormInfo.BaseUrl + "/api/User/apiAuth");
                    using (HttpClient clientManager = new HttpClient())
                    {
                    // ConnectionClose asks the server to close the connection after this response;
                    // the 90-minute timeout covers the whole request.
                    clientManager.DefaultRequestHeaders.ConnectionClose = true;
                    clientManager.Timeout = TimeSpan.FromMinutes(90);
                    
                    var content = new StringContent(JsonConvert.SerializeObject(objauth).ToString(), Encoding.UTF8, "application/json");
                        try
                        {
                            HttpResponseMessage response = await clientManager.PostAsync(uri, content);
                            // The body is read for every status so it can be logged on failure; on
                            // success it is read a second time into content1, which works because
                            // HttpClient buffers response content by default.
                            var content2 = await response.Content.ReadAsStringAsync();

                            if (response.IsSuccessStatusCode) // Check if the request was successful (status code 200)
                            {
                                content1 = await response.Content.ReadAsStringAsync(); // Read the response content
                            }
                            else
                            {
                                _logger.LogError("ApiAuth  Content  " + content2);
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("ApiAuth PostAsync An error occurred: " + ex.Message);
                            Console.WriteLine(ex.StackTrace);
                        }
                    
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("ApiAuth ERROR" + ex.Message);
            }
            return content1;
        }
        /// <summary>
        /// Sends a GET when Body is empty and otherwise a POST with Body as JSON, always with the
        /// bearer token and a no-cache header. A failed POST still returns the server's body. A
        /// failed GET throws inside GetStringAsync and reaches the catch, which logs and returns
        /// "", so "" means failure but error JSON can also come back.
        /// </summary>
        public async Task<string> ApiRequest(ILogger _logger, string Domain, string Token, string Body, int RequestType)
        {
            try
            {

                using (var Client = new HttpClient())
                {
                    Client.BaseAddress = new Uri(Domain);
                    Client.Timeout = TimeSpan.FromMinutes(30);
                    var stringContent = new StringContent(Body, Encoding.UTF8, "application/json");
                    Client.DefaultRequestHeaders.Add("Authorization", ("Bearer " + Token));
                    Client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue() { NoCache = true };
                    if (Body == "")
                    {
                        var JsonData = await Client.GetStringAsync(Domain); // specify response format
                        return JsonData;
                    }
                    else
                    {
                        HttpResponseMessage response = await Client.PostAsync(Domain, stringContent);
                        if (response.IsSuccessStatusCode)
                        {
                            var JsonData = await response.Content.ReadAsStringAsync(); // specify response format
                            return JsonData;
                        }
                        else
                        {
                            var JsonData = await response.Content.ReadAsStringAsync(); // specify response format
                            _logger.LogError(response.StatusCode + "API not OK response    " + response.Content);
                            return JsonData;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("error Domain" + ex.Message);
                return "";
            }
        }
        /// <summary>
        /// Posts a fixed AppId and the company name to GetSubApplication and returns the
        /// deserialized Subscribe. An empty response, a null deserialization result or any
        /// exception yields a fresh Subscribe, so the result is never null.
        /// </summary>
        public async Task<Subscribe> GetSubscribeFromManager(ILogger _logger, JsonSettingInfo JsonSettingInfo, string Token)
        {
            string responseString = "";
            Subscribe ResponseSubscribe = new Subscribe();
            try
            {
                Subscribe Subscribeobj = new Subscribe();
                string apiUrl = JsonSettingInfo.FormInfo.BaseUrl + "/api/Subscription/GetSubApplication";
                SubscribeParams param = new SubscribeParams();
                param.AppId = Guid.Parse("00000000-0000-0000-0000-000000000006");
                param.SubscriptionName = JsonSettingInfo.FormInfo.CompanyName;
                param.SubscriptionId = Guid.Empty;
                param.SubscriptionDomainName = "";
                string requestBody = JsonConvert.SerializeObject(param);
                // ApiRequest picks POST because requestBody is non-empty; this method value does
                // not change that choice.
                int method = 1;
                responseString = await ApiRequest(_logger, apiUrl, Token, requestBody, method);
                // ApiRequest returns "" after exceptions and failed GETs, so those skip
                // deserialization, but the body of a failed POST is still deserialized.
                if (responseString != "")
                {
                    ResponseSubscribe = JsonConvert.DeserializeObject<Subscribe>(responseString);
                    if (ResponseSubscribe != null)
                    {
                        if (ResponseSubscribe.IsActive == true)
                        {
                            //auth
                            if (ResponseSubscribe.OId == null)
                                Subscribeobj.OId = new List<int>() { 1006 };
                        }
                        else
                            Subscribeobj.OId = new List<int>(); //not active  
                    }
                    else
                    {
                        ResponseSubscribe = Subscribeobj; //new to add subscribe by default auth service              
                    }
                }

            }
            catch (Exception ex2)
            {
                _logger.LogError("error GetSubApplication :" + ex2.Message);
            }
            return ResponseSubscribe;
        }
        /// <summary>
        /// GETs every subscription for the company and folds the active ones into one Subscribe:
        /// each recognised application GUID adds an OId code, and some also copy the user count,
        /// email or client credentials. On a non-success status the reason phrase is logged and the
        /// still-empty Subscribe is returned.
        /// </summary>
        public async Task<Subscribe> GetSubscriptionsByName(ILogger _logger, JsonSettingInfo JsonSettingInfo, double AppVersion, string Token)
        {
            Subscribe Subscribeobj = new Subscribe();
            try
            {
                string apiUrl = JsonSettingInfo.FormInfo.BaseUrl + "/api/GateWay/GetSubscriptionsForElbeviaIntegration/";
                apiUrl += JsonSettingInfo.FormInfo.CompanyName;
                // double.ToString() follows the current culture, so 2.5 becomes "2,5" wherever the
                // decimal separator is a comma.
                apiUrl = apiUrl + "?Version=" + AppVersion.ToString();
                _logger.LogInformation("GetSubscriptionsByName  start  " + apiUrl);

                using (HttpClient clientManager = new HttpClient())
                {
                    clientManager.Timeout = TimeSpan.FromMinutes(30);
                    clientManager.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);

                    HttpResponseMessage response = await clientManager.GetAsync(apiUrl);
                    if (response.IsSuccessStatusCode)
                    {
                        var apiResponse = await response.Content.ReadAsStringAsync();
                        // A body of "null" deserializes to null, which makes the foreach throw;
                        // the outer catch then logs it.
                        List<Subscribe> ResponseSubscribe = JsonConvert.DeserializeObject<List<Subscribe>>(apiResponse);

                        // minorVersion is copied from every item, active or not, so the last item
                        // decides it. Example: an active item with the first GUID followed by an
                        // active item with the second adds 1002 and then 1006; an application that
                        // appears twice as active adds its code twice.
                        foreach (var item in ResponseSubscribe)
                        {
                            Subscribeobj.minorVersion = item.minorVersion;
                            if (item.IsActive == true)
                            {
                                if (item.ApplicationsId == Guid.Parse("00000000-0000-0000-0000-000000000001")) //workflow                        
                                {
                                    // userCount.Value throws InvalidOperationException when the
                                    // count is null; the outer catch logs it and the method
                                    // returns whatever codes earlier items added.
                                    Subscribeobj.userCount = item.userCount.Value;
                                    Subscribeobj.email = item.email;
                                    Subscribeobj.OId.Add(1002);
                                }
                                else if (item.ApplicationsId == Guid.Parse("00000000-0000-0000-0000-000000000002")) //Auth
                                {
                                    Subscribeobj.OId.Add(1006);
                                }
                                else if (item.ApplicationsId == Guid.Parse("00000000-0000-0000-0000-000000000003")) //Integrations
                                {
                                    Subscribeobj.OId.Add(1007);

                                    Subscribeobj.clientId = item.clientId;
                                    Subscribeobj.secretKey = item.secretKey;
                                    Subscribeobj.callBackUrl = item.callBackUrl;
                                }
                                else if (item.ApplicationsId == Guid.Parse("00000000-0000-0000-0000-000000000004")) //Dashboard
                                {
                                    Subscribeobj.OId.Add(1008);
                                }
                                else if (item.ApplicationsId == Guid.Parse("00000000-0000-0000-0000-000000000005")) // reports
                                {
                                    Subscribeobj.OId.Add(1001);
                                }
                                else if (item.ApplicationsId == Guid.Parse("00000000-0000-0000-0000-000000000006")) // AuthService                       
                                {
                                        // At most one code is added here: 1005 when item.OId
                                        // contains it, otherwise 1004 if present, otherwise none.
                                        // A null item.OId throws and reaches the outer catch.
                                        if (item.OId.Contains(1005))
                                    {
                                            //RbacService      
                                            Subscribeobj.OId.Add(1005);
                                        }
                                        else if (item.OId.Contains(1004))
                                        {
                                            Subscribeobj.OId.Add(1004);
                                        }
                                }
                                else if (item.ApplicationsId == Guid.Parse("00000000-0000-0000-0000-000000000007")) // zatca integration                       
                                {
                                    Subscribeobj.OId.Add(1009);
                                }
                            }
                        }
                        return Subscribeobj;

                    }
                    else
                    {
                        _logger.LogError("GetSubscriptionsByName   " + response.ReasonPhrase);
                        return Subscribeobj;
                    }

                }
            }
            catch (Exception ex2)
            {
                _logger.LogError("GetSubscriptionsByName api error " + ex2.Message);
            }
            // Reached only after an exception, so the returned object holds whatever was filled in
            // before the failure.
            return Subscribeobj;
        }
    }
}
