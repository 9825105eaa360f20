/*
 * Wraps the calls this service makes to the e-invoicing API at SaudiSetting.BaseUrl. compliance
 * posts ComplianceRequest with an OTP header and keeps the reply in ComplianceResponse. csids then
 * uses that reply's requestID, binarySecurityToken and secret to fetch production credentials into
 * csidsResponse. ReportingorClearance posts one signed invoice with the credentials in the static
 * csidsResponseTemp, which this class only reads, and records the outcome through
 * SaudiIntServiceQuery. Each call builds its own HttpClient, sends Accept-Version V2 and copies
 * its result onto the shared SaudiApi object.
 */
using ClassLibrary;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SaudiIntClassLibrary;
using SaudiIntegService;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

namespace SaudiIntService
{
    public class SaudiIntServiceApi
    {
        /// <summary>
        /// Body sent by compliance; members left null are dropped from the JSON.
        /// </summary>
        public ComplianceRequest ComplianceRequest = new ComplianceRequest();
        /// <summary>
        /// Filled by compliance on a 2xx reply. csids reads its requestID, binarySecurityToken and
        /// secret, so compliance must run first.
        /// </summary>
        public ComplianceResponse ComplianceResponse = new ComplianceResponse();
        /// <summary>
        /// Filled by csids from any non-empty reply, including failure bodies.
        /// </summary>
        public ComplianceResponse csidsResponse = new ComplianceResponse();
        public InvoiceReportingResponse InvoiceReportingResponse = new InvoiceReportingResponse();
        /// <summary>
        /// Static and shared by all instances; it must be assigned before any call, as CallPack
        /// does.
        /// </summary>
        public static ILogger _logger;
        SaudiIntServiceQuery SaudiIntServiceQuery = new SaudiIntServiceQuery();
        public SaudiApi SaudiApi = new SaudiApi();
        /// <summary>
        /// Static source of BaseUrl and OTP for every call, shared by all instances.
        /// </summary>
        public static SaudiSetting SaudiSetting = new SaudiSetting();
        /// <summary>
        /// Credentials for ReportingorClearance. Because the field is static, every instance
        /// reports with the same token and secret pair.
        /// </summary>
        public static ComplianceResponse csidsResponseTemp = new ComplianceResponse();
        public static string ICVReferencePath;
        public static string QRCodeFilePath = "";
        /// <summary>
        /// Copies csidsResponse onto SaudiApi, for when it was filled without going through csids.
        /// </summary>
        public void setApicsidsResponse()
        {
            SaudiApi.csidsResponse = csidsResponse;
        }

        /// <summary>
        /// The response as logged: the token and secret it carries are masked.
        /// </summary>
        static string WithoutSecrets(string content) => Regex.Replace(content, "\"(binarySecurityToken|secret)\"\\s*:\\s*\"[^\"]*\"", "\"$1\":\"***\"");



        /// <summary>
        /// Posts ComplianceRequest to /compliance with the OTP and V2 headers. A 2xx reply replaces
        /// ComplianceResponse; any other status leaves the previous value. The method returns true
        /// in every case, including exceptions, so success shows only in ComplianceResponse.
        /// </summary>
        public async Task<bool> compliance()
        {
            string httpResponseContent = "";
            try
            {
                var domain = SaudiSetting.BaseUrl + "/compliance";

                var body = JsonConvert.SerializeObject(ComplianceRequest, Newtonsoft.Json.Formatting.Indented,
                        new JsonSerializerSettings
                        {
                            NullValueHandling = NullValueHandling.Ignore
                        });
                _logger.LogInformation("saudi compliance api domain and  Body   " + domain + body);
                SaudiApi.AuthorizationType = 0;
                using (var Client = new HttpClient())
                {
                    Client.BaseAddress = new Uri(domain);
                    Client.Timeout = TimeSpan.FromMinutes(30);
                    StringContent content = new StringContent(body, Encoding.UTF8, "application/json");

                    List<Tuple<string, string>> pairs = new List<Tuple<string, string>>();
                    pairs.Clear();
                    pairs.Add(new Tuple<string, string>("OTP", SaudiSetting.OTP));

                    pairs.Add(new Tuple<string, string>("Accept-Version", "V2"));
                    // Only whether the OTP is present is logged, not its value.
                    _logger.LogInformation("the OTP is set :" + !string.IsNullOrEmpty(SaudiSetting.OTP));
                    foreach (var pair in pairs)
                    {
                        Client.DefaultRequestHeaders.Add(pair.Item1, pair.Item2);
                    }
                    // No-cache is set on every request in this class, so each POST asks for a
                    // fresh answer.
                    Client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };

                    HttpResponseMessage response = await Client.PostAsync(domain, content);
                    httpResponseContent = await response.Content.ReadAsStringAsync();
                    _logger.LogInformation("httpResponseContent:" + WithoutSecrets(httpResponseContent));

                    if (response.IsSuccessStatusCode)
                    {
                        ComplianceResponse = JsonConvert.DeserializeObject<ComplianceResponse>(httpResponseContent);
                    }
                    else
                    {
                        // The body was already read above; this reads it again for the error path.
                        httpResponseContent = await response.Content.ReadAsStringAsync();
                        _logger.LogError(response.StatusCode.ToString() + "compliance API not OK response    " + response.Content?.ToString());
                    }
                }

                // This runs after a failed reply too, and SaudiApi then gets the previous
                // ComplianceResponse.
                SaudiApi.ComplianceResponse = ComplianceResponse;
                _logger.LogInformation("saudi compliance api     " + WithoutSecrets(httpResponseContent));

            }
            catch (Exception ex)
            {
                _logger.LogError("saudi compliance api error    " + httpResponseContent + ex.Message);
               
            }
            return true;
        }

        /// <summary>
        /// Posts one invoice body to /compliance/invoices with Basic credentials userName:password
        /// and Arabic messages. The reply is only logged. The method returns true whenever the
        /// request completes, whatever the status code, and false only when an exception is thrown,
        /// such as a timeout or a malformed BaseUrl.
        /// </summary>
        public async Task<bool> CallComplianceInvoiceAPI(string EinvoiceBody,
            string userName,
            string password)
        {
            string Domain = SaudiSetting.BaseUrl + "/compliance/invoices";
            try
            {
                // SaudiApi gets the current ComplianceResponse before the request, even if the
                // request later fails.
                SaudiApi.ComplianceResponse = ComplianceResponse;
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(Domain);
                    client.Timeout = TimeSpan.FromMinutes(30);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("accept-language", "ar");

                    client.DefaultRequestHeaders.Add("Accept-Version", "V2");

                    // Encoding.ASCII replaces any non-ASCII character with '?'. For example,
                    // "user:pass" is sent as "Basic dXNlcjpwYXNz".
                    var byteArray = Encoding.ASCII.GetBytes(userName + ":" + password);
                    client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Basic " + Convert.ToBase64String(byteArray));
                    // The user name is the compliance token: log only whether it is set.
                    _logger.LogInformation("userName is set : " + !string.IsNullOrEmpty(userName));

                    var content = new StringContent(EinvoiceBody, Encoding.UTF8, "application/json");
                    _logger.LogInformation("before  domain :" + Domain + "body :" + EinvoiceBody);


                    client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };
                    HttpResponseMessage response = await client.PostAsync(Domain, content);
                    string result = await response.Content.ReadAsStringAsync();

                    _logger.LogInformation(Domain + response.StatusCode.ToString() + result);

                }
            }
            catch (Exception ex)
            {
                _logger.LogError(" api error :  " + Domain + ex.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Trades the compliance reply for production credentials. It posts compliance_request_id =
        /// ComplianceResponse.requestID with Basic credentials binarySecurityToken:secret. It
        /// returns true only on a 2xx status and false on any other status or exception.
        /// </summary>
        public async Task<bool> csids()
        {
            bool resualt = false;
            try
            {
                string Domain = SaudiSetting.BaseUrl + "/production/csids";

                var body = new csidsRequest
                {
                    compliance_request_id = ComplianceResponse.requestID
                };

                var bodyJson = JsonConvert.SerializeObject(body, Newtonsoft.Json.Formatting.Indented,
                       new JsonSerializerSettings
                       {
                           NullValueHandling = NullValueHandling.Ignore
                       });

                _logger.LogInformation("saudi/production/csids   Body " + Domain + bodyJson);
                SaudiApi.AuthorizationType = 2;
                string httpResponseContent = "";
                using (var Client = new HttpClient())
                {
                    // ServicePointManager.SecurityProtocol is process-wide, so this TLS 1.2
                    // setting also applies outside this call.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    Client.BaseAddress = new Uri(Domain);
                    Client.Timeout = TimeSpan.FromMinutes(30);
                    StringContent content = new StringContent(bodyJson, Encoding.UTF8, "application/json");

                    string certificate = "";
                    string secret = "";
                    certificate = ComplianceResponse.binarySecurityToken;
                    secret = ComplianceResponse.secret;

                    string certificateSecret = certificate + ":" + secret;
                    // Encoding.Default depends on the runtime. For example, token "T" and secret
                    // "S" give "T:S", sent as "Basic VDpT".
                    certificateSecret = Convert.ToBase64String(Encoding.Default.GetBytes(certificateSecret));



                    Client.DefaultRequestHeaders.Add("Authorization", "Basic " + certificateSecret);




                    List<Tuple<string, string>> pairs = new List<Tuple<string, string>>();
                    pairs.Clear();
                    pairs.Add(new Tuple<string, string>("Accept-Version", "V2"));

                    foreach (var pair in pairs)
                    {
                        Client.DefaultRequestHeaders.Add(pair.Item1, pair.Item2);
                    }
                    Client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };

                    HttpResponseMessage response = await Client.PostAsync(Domain, content);

                    if (response.IsSuccessStatusCode)
                    {
                        httpResponseContent = await response.Content.ReadAsStringAsync();
                        resualt = true;
                    }
                    else
                    {
                        httpResponseContent = await response.Content.ReadAsStringAsync();
                        _logger.LogError(response.StatusCode.ToString() + "API not OK response    " + response.Content?.ToString());
                        resualt = false;
                    }

                    _logger.LogInformation("response.IsSuccessStatusCode   " + response.IsSuccessStatusCode.ToString());
                }
                // Any non-empty body is parsed, so an error reply also replaces csidsResponse, and
                // its credential fields may then be null.
                if (httpResponseContent != "")
                    csidsResponse = JsonConvert.DeserializeObject<ComplianceResponse>(httpResponseContent);


                // SaudiApi gets whatever csidsResponse holds after this attempt, whether it
                // succeeded or failed.
                SaudiApi.csidsResponse = csidsResponse;
                _logger.LogInformation("csidsResponse   " + csidsResponse?.ToString());
                _logger.LogInformation("saudi/production/csids    " + WithoutSecrets(httpResponseContent));
            }
            catch (Exception ex)
            {
                _logger.LogError("saudi csids saudi/production/csids api error    " + ex.Message);
                resualt = false;
            }
            return resualt;
        }
        /// <summary>
        /// Sends one signed invoice. ClearanceStatus "0" goes to /invoices/reporting/single, and
        /// any other value goes to /invoices/clearance/single and is also sent in the
        /// Clearance-Status header. A 2xx reply is stored with its QR code and the EGS details are
        /// saved. A 400 reply is stored with an empty QR code. Other statuses are only logged. The
        /// method returns false only on an exception, so a rejected invoice still yields true.
        /// </summary>
        public async Task<bool> ReportingorClearance(string ParamQRCode, string Supplyer_RegisterNum, InvoiceBody InvoiceBody, string ClearanceStatus, JsonSettingInfo JsonSettingInfo, SqlConnection connection, ZATCAEGSDETAILSModel ZATCAEGSDETAILSobj)
        {
            bool ok = true;
            string httpResponseContent = "";
            string Domain = "";
            
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                if (ClearanceStatus == "0")//Reporting
                {
                    Domain = SaudiSetting.BaseUrl + "/invoices/reporting/single";
                }
                else // Clearance
                {
                    Domain = SaudiSetting.BaseUrl + "/invoices/clearance/single";
                }
                // SaudiApi.Headers is shared, so it is cleared first and each call then sends
                // exactly these three headers.
                SaudiApi.Headers.Clear();
                SaudiApi.Headers.Add(new Tuple<string, string>("Clearance-Status", ClearanceStatus));
                SaudiApi.Headers.Add(new Tuple<string, string>("Accept-Version", "V2"));
                SaudiApi.Headers.Add(new Tuple<string, string>("accept-language", "ar"));

                var body = JsonConvert.SerializeObject(InvoiceBody, Newtonsoft.Json.Formatting.Indented,
                       new JsonSerializerSettings
                       {
                           NullValueHandling = NullValueHandling.Ignore
                       });
                _logger.LogInformation("invoice body  " + body);
                try
                {
                    using (var Client = new HttpClient())
                    {
                        Client.BaseAddress = new Uri(Domain);
                        Client.Timeout = TimeSpan.FromMinutes(30);
                        StringContent content = new StringContent(body, Encoding.UTF8, "application/json");

                        string certificate = "";
                        string secret = "";
                        // The production token and secret come from the static csidsResponseTemp,
                        // not from this instance's csidsResponse.
                        certificate = csidsResponseTemp.binarySecurityToken;
                        secret = csidsResponseTemp.secret;

                        string certificateSecret = certificate + ":" + secret;
                        certificateSecret = Convert.ToBase64String(Encoding.Default.GetBytes(certificateSecret));

                        Client.DefaultRequestHeaders.Add("Authorization", "Basic " + certificateSecret);

                        foreach (var pair in SaudiApi.Headers)
                        {
                            Client.DefaultRequestHeaders.Add(pair.Item1, pair.Item2);
                        }
                        Client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };

                        HttpResponseMessage response = await Client.PostAsync(Domain, content);
                        httpResponseContent = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            _logger.LogInformation("httpResponseContent success  " + httpResponseContent);
                            if (!string.IsNullOrEmpty(httpResponseContent))
                            {
                                // An empty 2xx body skips parsing, and AddBillIntegration then
                                // gets whatever InvoiceReportingResponse holds, which is null
                                // after an earlier call.
                                InvoiceReportingResponse = JsonConvert.DeserializeObject<InvoiceReportingResponse>(httpResponseContent);
                            }
                            string qrCode = "";
                            // For clearance ("1"), the QR code is read from the cleared UBL XML
                            // that comes back. A status other than "0" or "1" takes neither
                            // branch, so qrCode stays empty.
                            if (ClearanceStatus == "1")
                            {
                                if (InvoiceReportingResponse != null && !string.IsNullOrEmpty(InvoiceReportingResponse.clearedInvoice))
                                {
                                    XmlDocument normalizedInvoice = new XmlDocument();
                                    string clearedInvoiceXml = SaudiIntUBL.Base64Decode(InvoiceReportingResponse.clearedInvoice);
                                    normalizedInvoice.LoadXml(clearedInvoiceXml);
                                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(normalizedInvoice.NameTable);
                                    nsmgr.AddNamespace("cac", @"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
                                    // Takes the first AdditionalDocumentReference with more than
                                    // one child whose first child's text is "QR", then uses the
                                    // full inner text of its second child. If there is no such
                                    // node, qrCode stays empty and UpdateEFaturaNumber still runs.
                                    XmlNode qrNode = normalizedInvoice
                                    .SelectNodes("//cac:AdditionalDocumentReference", nsmgr)
                                    .Cast<XmlNode>()
                                    .FirstOrDefault(n => n.ChildNodes.Count > 1 && n.ChildNodes[0].InnerText == "QR");
                                    if (qrNode != null)
                                    {
                                        qrCode = qrNode.ChildNodes[1].InnerText;
                                    }
                                    // Guid.Parse throws on a malformed uuid. The inner catch then
                                    // sets ok to false after the invoice was accepted but before
                                    // it is recorded.
                                    SaudiIntServiceQuery.UpdateEFaturaNumber(_logger, Guid.Parse(InvoiceBody.uuid), qrCode);
                                }

                            }
                            if (ClearanceStatus == "0")
                            {
                                // Reported invoices are not returned by the API, so the QR code
                                // computed before sending is stored instead.
                                qrCode = ParamQRCode;
                            }
                            SaudiIntServiceQuery.AddBillIntegration(Supplyer_RegisterNum,
                                qrCode,
                                InvoiceBody.uuid,
                                InvoiceReportingResponse,
                                httpResponseContent);
                            // Reset so that a later call with an empty body does not store this
                            // invoice's reply.
                            InvoiceReportingResponse = null;

                            ZATCAEGSDETAILSobj.LAST_ICV = ZATCAEGSDETAILSobj.LAST_ICV;
                            // EGS details are saved only after a 2xx reply, not after a 400 or
                            // another status.
                            SaudiIntServiceQuery.UpdateZATCA_EGS_DETAILS(_logger, ZATCAEGSDETAILSobj);
                        }
                        else if (response.StatusCode == HttpStatusCode.BadRequest)
                        {
                            // A 400 body carries the validation result, so it is parsed and stored
                            // with the invoice uuid and an empty QR code.
                            if (!string.IsNullOrEmpty(httpResponseContent))
                            {
                                InvoiceReportingResponse = JsonConvert.DeserializeObject<InvoiceReportingResponse>(httpResponseContent);
                            }
                            SaudiIntServiceQuery.AddBillIntegration(Supplyer_RegisterNum,
                                "",
                                InvoiceBody.uuid,
                                InvoiceReportingResponse,
                                httpResponseContent);
                            InvoiceReportingResponse = null;
                        }
                        else
                        {
                            // Other statuses leave no integration record; the invoice is only
                            // logged here.
                            _logger.LogError(Domain + response.StatusCode.ToString() + "API not OK response    " + httpResponseContent);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // HTTP and XML failures land here. The outer catch covers serialization and
                    // setup before the request.
                    ok = false;
                    _logger.LogError("saudi reporting/single api error    " + ex.Message + InvoiceBody + Domain);
                }
            }
            catch (Exception ex)
            {
                ok = false;
                _logger.LogError("saudi reporting/single api error    " + ex.Message);
               
            }

            return ok;
        }

    }
}
