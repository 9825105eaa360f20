/*
 * Posts bills to the tax service's HTTP API and logs in to get the token those posts carry. Both
 * methods read the base address from the static companyInformation, and SendBillApi also reads the
 * static token, so a caller must fill both first; CallPack does this by setting companyInformation
 * and storing LoginOnSyrianTaxSys's result in token. Failures are logged through the static
 * _logger and become a null response or an empty token rather than an exception.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SyrianIntClassLibrary_Stage2;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace SyrianIntService_Stage2
{
    public class SyrianIntServiceApi_Stage2
    {
        /// <summary>
        /// Shared logger used on every failure path of both methods, so it has to be set before
        /// either runs.
        /// </summary>
        public static ILogger _logger;
        /// <summary>
        /// Credential that SendBillApi sends with the Bearer scheme; it stays empty until a caller
        /// stores LoginOnSyrianTaxSys's result here.
        /// </summary>
        public static string token = "";
        /// <summary>
        /// Supplies the base Url that both endpoints are appended to; callers replace it with the
        /// values read from the database.
        /// </summary>
        public static CompanyInformation companyInformation = new CompanyInformation();

        /// <summary>
        /// Picks an endpoint by bill type, posts the bill as JSON and returns the parsed response
        /// with IsOK and SendDate set. It returns null on a non-success status or a caught
        /// exception.
        /// </summary>
        public static async Task<BillResponse> SendBillApi(BillRequest BillRequestObj)
        {
            string Domain = "";
            string urlMethite = "";
            BillResponse BillResponseObj = null;

            try
            {
                // Type 5 goes to the returned-bill endpoint and type 2 to expenses; every other
                // value, including 0, goes to the ordinary bill endpoint.
                if (BillRequestObj.BBillType == 5)
                {
                    urlMethite = "/api/Bill/AddReturnedBill";
                }
                else if (BillRequestObj.BBillType == 2)
                {
                    urlMethite = "/api/Expenses/AddExpense";
                }
                else
                {
                    urlMethite = "/api/Bill/AddBill";
                }

                // Plain concatenation, so a Url ending in a slash gives a doubled slash before the
                // path.
                Domain = companyInformation.Url + urlMethite;

                using (HttpClient clientManager = new HttpClient())
                {
                    var payload = new StringContent(JsonConvert.SerializeObject(BillRequestObj).ToString(), Encoding.UTF8, "application/json");
                    clientManager.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    // Thirty minutes instead of HttpClient's default 100 seconds, so a slow reply
                    // is awaited rather than cancelled.
                    clientManager.Timeout = TimeSpan.FromMinutes(30);
                    HttpResponseMessage response = await clientManager.PostAsync(Domain, payload);
                    string responseStr = "";
                    if (response != null)
                    {
                        responseStr = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            BillResponseObj = JsonConvert.DeserializeObject<BillResponse>(responseStr);
                            // IsOK only means the HTTP call succeeded; AddBillIntegration decides
                            // acceptance from the response's own succeed flag.
                            BillResponseObj.IsOK = true;
                            // SendDate is the local time the reply arrived; it is stored with the
                            // integration row and embedded in the verification code.
                            BillResponseObj.SendDate = DateTime.Now;
                        }
                        else
                        {
                            // The error body is logged but the result stays null, so the caller
                            // writes no integration row for this bill.
                            _logger.LogError("Syrian api error  bill : " + response.IsSuccessStatusCode.ToString() + BillRequestObj.ID.ToString() + Domain + responseStr);
                        }
                    }
                    else
                    {
                        _logger.LogError("Syrian api error  bill : response = null");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Syrian error Syrian api " + Domain + ex.Message);
                return BillResponseObj;
            }
            return BillResponseObj;
        }
        /// <summary>
        /// Posts the account, password and tax number and returns the token from a successful
        /// reply. Any failure returns an empty string, which the caller treats as not logged in.
        /// </summary>
        public static async Task<string> LoginOnSyrianTaxSys(LoginInfo loginInfo)
        {
            // This local shadows the static token; the method only returns it and leaves storing
            // it to the caller.
            string token = "";
            string Domain = companyInformation.Url + "/Taxapi/api/account/AccountingSoftwarelogin";
            try
            {
                using (HttpClient clientManager = new HttpClient())
                {
                    var payload = new StringContent(JsonConvert.SerializeObject(loginInfo).ToString(),
                                                                                Encoding.UTF8,
                                                                                "application/json");
                    payload.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    clientManager.Timeout = TimeSpan.FromMinutes(30);

                    var response = await clientManager.PostAsync(Domain, payload);
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonStr = await response.Content.ReadAsStringAsync();

                        var LoginResponseObj = JsonConvert.DeserializeObject<LoginRespons>(jsonStr);
                        if (LoginResponseObj.succeed)
                        {
                            token = LoginResponseObj.data.token;
                            // Drops the first seven characters, and the rest is what SendBillApi
                            // later sends after its own Bearer scheme; a token shorter than seven
                            // characters throws and ends in the catch, which returns an empty
                            // string.
                            token = token.Substring(7);
                        }
                        else
                        {
                            _logger.LogError("Syrian api error " + Domain + LoginResponseObj.message);
                        }
                    }
                    else
                    {
                        _logger.LogError("Syrian api error 2" + Domain + response.ReasonPhrase);
                    }
                }
                return token;
            }
            catch (Exception ex)
            {
                _logger.LogError("Syrian api error " + Domain + ex.Message);
                return "";
            }
        }

    }
}
