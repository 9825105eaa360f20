/*
 * Posts a prepared SOAP XML envelope to the drug-tracking web service using Basic authentication,
 * and returns the raw response text or an empty string on failure. CallWebService does the
 * transport. GetAvailableDrugList builds on it to fetch and parse the list of available drugs.
 * Both methods log through the static _logger, which must be assigned before either is called;
 * CallPack in the sync code sets it right after opening its SQL connection.
 */
using ClassLibrary;
using DTTSIntClassLibrary;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace DTTSIntService
{
    public class DTTSIntServiceApi
    {
        /// <summary>
        /// Shared by every call in the process. It stays null until a caller assigns it, and both
        /// error branches of CallWebService log through it.
        /// </summary>
        public static ILogger _logger;

        /// <summary>
        /// Returns the response body only for a success status code. A non-success status and a
        /// thrown exception both return "", so callers treat an empty string as failure and cannot
        /// tell the two cases apart.
        /// </summary>
        public static async Task<string> CallWebService( string BaseUrl,string Resturl, string action, string UserName, string Password, string SoapEnvelopeXml)
        {
            var BaseURLPath = BaseUrl + Resturl;
            string soapResult = "";
            try
            {
                // ServicePointManager settings are static and process-wide, so setting them here
                // on every call also affects other HTTP traffic in the process. The certificate
                // callback accepts a server certificate only when there are no SSL policy errors.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                ServicePointManager.ServerCertificateValidationCallback =
                       delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                       {
                           return sslPolicyErrors == SslPolicyErrors.None;
                       };


                var client = new RestClient(BaseUrl);
                var request = new RestRequest(Resturl, Method.Post);
                request.AddHeader("Content-Type", "application/xml");
                // The credential is the ASCII bytes of "user:password" in Base64. For example,
                // user "a" and password "b" give "a:b", which encodes to "YTpi". With ASCII
                // encoding, any non-ASCII character becomes '?' before encoding.
                string svcCredentials = Convert.ToBase64String(
                    System.Text.Encoding.ASCII.GetBytes(UserName + ":" + Password));

                request.AddHeader("Authorization", "Basic " + svcCredentials);

                request.AddParameter("application/xml", SoapEnvelopeXml, ParameterType.RequestBody);


                var response = await client.ExecuteAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    soapResult = response.Content;
                }
                else
                {
                    _logger.LogError("dtts api error url" + BaseUrl + Resturl);
                }


                return soapResult;
            }
            catch (Exception ex)
            {
                _logger.LogError("dtts api error url" + BaseUrl + Resturl +  ex.Message);
                return "";
            }
        }


        /// <summary>
        /// If the URL is empty, it is reloaded from the stored setting and written back into the
        /// passed object, so later calls that share that object reuse it. Every failure path
        /// returns an empty list.
        /// </summary>
        public static async Task<List<AvailableDrug>> GetAvailableDrugList(DTTSSetting DTTSSettingObj, List<Store> StoreList)
        {
            if (DTTSSettingObj.URL == "")
            {
                DTTSSettingObj.URL = DTTSIntServiceSql.GetSetting.GetDTTSSettingurl();
                _logger.LogInformation("Regenerate url :" + DTTSSettingObj.URL);
            }
            var GetSettingobj = new DTTSIntServiceSql.GetSetting();

            var AvailableDrugList = new List<AvailableDrug>();
            AvailableDrugList.Clear();

            try
            {
                var soapEnvelopeXml = GetSettingobj.AvailableDrugTemplate();


                string Resturl = "/DrugListService/DrugListService?wsdl";
                var action = "POST";

                // In branch mode with at least one store, only StoreList[0]'s credentials are
                // used. An empty StoreList, or bBranches false, falls back to the main account
                // from the settings.
                if (DTTSSettingObj.bBranches && StoreList.Count > 0)
                {
                    var Response_Content = await CallWebService(DTTSSettingObj.URL,
                    Resturl,
                    action,
                    StoreList[0].userName,
                    StoreList[0].password,
                    soapEnvelopeXml);

                    // An empty response means CallWebService failed, so parsing is skipped and the
                    // empty list is returned.
                    if (string.IsNullOrEmpty(Response_Content))
                    {
                        _logger.LogError("DrugListService wrong store   account:" + StoreList[0].userName);
                        return AvailableDrugList;
                    }

                    //parse result
                    AvailableDrugList = GetSettingobj.ParseXmlDrug(Response_Content);
                }
                else
                {
                    var Response_Content = await CallWebService(DTTSSettingObj.URL,
                    Resturl,
                    action,
                    DTTSSettingObj.Account,
                    DTTSSettingObj.Password,
                    soapEnvelopeXml);

                    if (string.IsNullOrEmpty(Response_Content))
                    {
                        _logger.LogError("DrugListService  wrong store   main account:" + DTTSSettingObj.Account);
                        return AvailableDrugList;
                    }

                    //parse result
                    AvailableDrugList = GetSettingobj.ParseXmlDrug(Response_Content);
                }
            }
            catch (Exception ex)
            {
                // If ParseXmlDrug throws, AvailableDrugList is still the empty list created above,
                // and that is what gets returned.
                _logger.LogError("dtts GetAvailableDrugList" + ex.Message);
            }

            return AvailableDrugList;
        }
    }
}
