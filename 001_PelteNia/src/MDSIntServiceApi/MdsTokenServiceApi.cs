/*
 * Gets a bearer token from an authentication endpoint and uses the Token field to exchange data
 * with a local HTTP API through the shared WindowsServiceTest.Apis helper. GetToken posts the
 * company, user name and password as a URL-encoded form and returns the token from the JSON reply.
 * MdsToMnr and MnrToMds send the Token field with each request and deserialize the reply into a
 * RequestResult. GetToken returns its token without storing it, so the caller has to assign Token
 * before the data calls for them to carry it.
 */
#region Using Derectives
using RalvaRex_Integration_Service;
using ClassLibrary;
using MDSIntegration.Models;
using MDSIntegration.ViewModels;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Security.Policy;
using System.Threading.Tasks;
#endregion
namespace MDSIntServiceApi
{
    public class MdsTokenServiceApi
    {

        #region Global Data
        /// <summary>
        /// Data calls go to this local address; token requests go to BaseTokenURL.
        /// </summary>
        string BaseURL = "https://localhost:56086/api/data";
        string BaseTokenURL = "https://mds-dev-api.example";
        /// <summary>
        /// Sent with every MdsToMnr and MnrToMds request; empty until a caller sets it.
        /// </summary>
        public string Token = "";

        /// <summary>
        /// Static, so all instances share one Apis object.
        /// </summary>
        public static WindowsServiceTest.Apis api1 = new WindowsServiceTest.Apis();

        #endregion

        #region Constructor
        public MdsTokenServiceApi()
        {
        }
        #endregion

        #region Methods
        public async System.Threading.Tasks.Task<RequestResult> MdsToMnr(ILogger _logger)
        {
            string baseUrl = BaseURL + "/MdsToMnr";

            RequestResult RequestResultobj = new RequestResult();


            try
            {

                int Method = 0;

                // Method code 0 with an empty body, unlike MnrToMds, which passes code 1 and the
                // serialized payload.
                string Response = await api1.ApiRequest(_logger, baseUrl, Token,"", Method);

                RequestResultobj = JsonConvert.DeserializeObject<RequestResult>(Response);
            }
            catch (System.Exception ex)
            {
                _logger.LogError("MdsToMnr " + ex.Message);
                // On failure this returns the empty RequestResult created before the try, never
                // null.
                return RequestResultobj;

            }

            return RequestResultobj;
        }


       

        public async System.Threading.Tasks.Task<string> GetToken(UserAuthenticate UserAuthenticateObj, ILogger _logger)
        {
            // This local shadows the Token field, which GetToken leaves unchanged.
            string Token = "";
            UserAuthenticationResponse UserAuthenticationResponseObj = new UserAuthenticationResponse();
            try
            {
                string baseUrl = BaseTokenURL+ "/api/User/authenticate/";

                #region send HTTP request
                using (HttpClient httpClient = new HttpClient() { })
                {

                    FormUrlEncodedContent content = new FormUrlEncodedContent(
                     new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>());
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                    content.Headers.ContentType.CharSet = "UTF-8";
                    // Turns off the Expect: 100-continue header so the form goes out in the first
                    // request without waiting for an interim reply.
                    httpClient.DefaultRequestHeaders.ExpectContinue = false;

                    System.Collections.Generic.Dictionary<string, string> postData = new System.Collections.Generic.Dictionary<string, string>();
                    postData.Add("company", UserAuthenticateObj.company);
                    postData.Add("username", UserAuthenticateObj.UserName);
                    postData.Add("password", UserAuthenticateObj.Password);

                    // The keys company, username and password are URL-encoded into the body, e.g.
                    // company=A&username=B&password=C.
                    var encodedContent = new FormUrlEncodedContent(postData);
                    HttpResponseMessage response = httpClient.PostAsync(baseUrl, encodedContent).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        string jsonString = await response.Content.ReadAsStringAsync();
                        UserAuthenticationResponseObj = JsonConvert.DeserializeObject<UserAuthenticationResponse>(jsonString);

                        // A reply without a token property leaves Token null; a body that
                        // deserializes to null throws into the catch, which returns an empty
                        // string.
                        Token = UserAuthenticationResponseObj.Token;
                    }
                    else
                    {
                        _logger.LogError("/User/authenticate/ " + response.StatusCode.ToString() + " "+response.Content?.ToString());
                    }




                }
                #endregion
                return Token;

            }
            catch (Exception ex)
            {
                _logger.LogError("/User/authenticate/  error\u00A0 " + ex.Message);
                // Callers get an empty string on any failure, the same value as when the server
                // rejects the credentials.
                return "";
            }

        }

        public async System.Threading.Tasks.Task<RequestResult> MnrToMds(string str_MnrToMds, ILogger _logger)
        {
            string baseUrl = BaseURL + "/MnrToMds";
            RequestResult response = new RequestResult();

            try
            {

                int Method = 1;
               

                // str_MnrToMds is passed through as the body unchanged, so the caller supplies it
                // already serialized.
                string Response = await api1.ApiRequest(_logger, baseUrl, Token, str_MnrToMds, Method);

                response = JsonConvert.DeserializeObject<RequestResult>(Response);

                return response;

            }
            catch (System.Exception ex)
            {
                _logger.LogError("MnrToMds " + ex.Message);
                // Returns the empty RequestResult created before the try when the request or
                // deserialization fails.
                return response;
            }
        }
        #endregion
      

    }

}
