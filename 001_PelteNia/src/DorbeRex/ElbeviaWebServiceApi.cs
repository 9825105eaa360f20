/*
 * Sends data from this program to a web API and reads a version string back, each method building
 * its own HttpClient, taking the base address from the ApiBaseUrl of CureentServer in a
 * config.json file and sending a bearer token. MnrToMnraWeb posts a gzip-compressed JSON body,
 * RemoveDeletedRows posts a plain JSON body, GetCurrentVersion issues a GET, and SendRarFile_Api
 * uploads an archive file as multipart form data. Every reply is parsed with Json.NET, and its
 * success property decides what is logged and returned. All methods log through the static
 * _logger, which must be assigned before any call, since even the catch blocks use it.
 */
#region Using Derectives
using RalvaRex_Integration_Service;
using ClassLibrary;
using DataService;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Sinks.File;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
#endregion
namespace DorbeRex
{
    public class ElbeviaWebServiceApi
    {
        #region Constructor
        public ElbeviaWebServiceApi()
        {
            
        }
        #endregion

        #region Global Data
        /// <summary>
        /// Shared by all static methods, including their catch blocks; while it is null, a call
        /// ends in a NullReferenceException that escapes the method.
        /// </summary>
        public static Microsoft.Extensions.Logging.ILogger _logger;
        #endregion

        #region Methods

        // Sending Database new rows data to MnraWeb
        public static async Task<ApiResponse<string>> MnrToMnraWeb(string strMnrToMnrDataModel)
        {
            // Stays false unless a 2xx reply carries a non-empty success value that converts to
            // true; this is the only field set in the returned ApiResponse.
            bool SuccessStatus = false;
            string responseMessage = "";
            // Resolved against the BaseAddress read from config.json; without that file
            // BaseAddress stays unset, PostAsync rejects the relative URI, and the catch returns
            // null.
            string relativeUrl = "api/data/mnrtomnrweb";
            // Read at call time, so the token current at that moment is the one sent.
            string Token = StoreService.Program.Token;
            try
            {
                using (var handler = new HttpClientHandler())
                {
                    // Lets the client inflate gzip or deflate replies before ReadAsStringAsync
                    // reads them.
                    handler.AutomaticDecompression =
                        DecompressionMethods.GZip |
                        DecompressionMethods.Deflate;
                    // Passing false for disposeHandler leaves disposal of the handler to its own
                    // using block.
                    using (var client = new HttpClient(handler, false))
                    {

                        string configFilePath = Path.Combine(System.Windows.Forms.Application.StartupPath, "config.json");
                        if (File.Exists(configFilePath))
                        {
                            ConfigWrapper config = JsonConvert.DeserializeObject<ConfigWrapper>(File.ReadAllText(configFilePath));
                            client.BaseAddress = new Uri(config.CureentServer.ApiBaseUrl);
                        }
                        else
                        {
                            _logger.LogError("Config file not found!");
                        }
                        // Serializing a string produces a JSON string literal, so the body is the
                        // input text quoted and escaped, not the raw text.
                        string postJsonToSend = JsonConvert.SerializeObject(strMnrToMnrDataModel);

                        byte[] Buffer = Encoding.UTF8.GetBytes(postJsonToSend);
                        int byteCountStr = Buffer.Length;

                        using (MemoryStream ms = new MemoryStream())
                        {
                            // leaveOpen true keeps ms usable after the GZipStream is disposed;
                            // disposing it writes the final gzip block, so it must be closed
                            // before ms is read.
                            using (var zip = new GZipStream(ms, CompressionMode.Compress, true))
                            {
                                zip.Write(Buffer, 0, Buffer.Length);
                            }

                            // After writing, the position sits at the end; rewinding makes
                            // StreamContent send the compressed bytes from the start instead of an
                            // empty body.
                            ms.Position = 0;
                            byte[] compressed = ms.ToArray();
                            int bytecompressed = compressed.Length;

                            using (var content = new StreamContent(ms))
                            {
                                // Content-Type stays JSON while Content-Encoding gzip tells the
                                // server to decompress the body first.
                                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                                content.Headers.ContentEncoding.Add("gzip");
                                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                                // Three hours, one minute and one second.
                                client.Timeout = new TimeSpan(3, 1, 1);


                                var response = await client.PostAsync(relativeUrl, content);
                                responseMessage = await response.Content.ReadAsStringAsync();
                                if (response.IsSuccessStatusCode)
                                {
                                    var contentObj = JObject.Parse(responseMessage);
                                    // A blank success value counts as false; other text goes to
                                    // Convert.ToBoolean, where a non-boolean value throws into the
                                    // catch. A missing success property leaves the cast null and
                                    // also ends in the catch.
                                    SuccessStatus = (((Newtonsoft.Json.Linq.JValue)contentObj["success"]).ToString().Trim() == "") ? false : Convert.ToBoolean(contentObj["success"]);
                                    var formattedJson = JsonConvert.SerializeObject(contentObj, Formatting.Indented);
                                    if (SuccessStatus)
                                    {
                                        _logger.LogInformation("MnrToMnraWeb: " + formattedJson);
                                    }
                                    else
                                    {
                                        _logger.LogError("MnrToMnraWeb: api success  but status is false " + formattedJson);
                                    }
                                }
                                else
                                {
                                    // Non-2xx replies leave SuccessStatus false; the body is
                                    // logged after the status name, e.g. NotFound.
                                    _logger.LogError(response.StatusCode.ToString() + "MnrToMnraWeb API not OK response    " + responseMessage);
                                }

                            }
                        }



                    }
                }




            }
            catch (Exception ex)
            {
                _logger.LogError("MnrToMnraWeb ERROR " + ex.Message + " - " + ex.InnerException);
                // A failure returns null rather than an ApiResponse, so callers must check for
                // null before reading Success; RemoveDeletedRows instead returns an object with
                // Success false.
                return null;
            }

            // Only Success is filled; the server's message is logged but not returned.
            return new ApiResponse<string>()
            {
                Success = SuccessStatus
            };
        }



        // Sending Database DELETED rows IDs to MnraWeb
        public static async Task<ApiResponse<string>> RemoveDeletedRows(string strDataListIds)
        {
            bool SuccessStatus = false;
            string responseMessage = "";
            string relativeUrl = "api/data/RemoveDeletedRows";

            string Token = StoreService.Program.Token;
            // Created up front so the catch can return it with Success still false; unlike
            // MnrToMnraWeb, this method never returns null.
            ApiResponse<string> result = new ApiResponse<string>();
            try
            {



                // The ID list is sent as given, uncompressed, with the JSON media type and UTF-8
                // encoding.
                StringContent BodyData = new StringContent(strDataListIds, Encoding.UTF8, "application/json");
            
                var client = new HttpClient();
                string configFilePath = Path.Combine(System.Windows.Forms.Application.StartupPath, "config.json");

                if (File.Exists(configFilePath))
                {
                    ConfigWrapper config = JsonConvert.DeserializeObject<ConfigWrapper>(File.ReadAllText(configFilePath));
                    client.BaseAddress = new Uri(config.CureentServer.ApiBaseUrl);
                }
                else
                {
                    _logger.LogError("Config file not found!");
                }

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.Timeout = new TimeSpan(3, 1, 1);

                // Same base address, token and timeout rules as MnrToMnraWeb; a missing
                // config.json makes this call throw into the catch.
                var response = await client.PostAsync(relativeUrl, BodyData);
                responseMessage = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {

                    var contentObj = JObject.Parse(responseMessage);
                    // Same success rule as MnrToMnraWeb: blank means false, other text goes to
                    // Convert.ToBoolean.
                    SuccessStatus = (((Newtonsoft.Json.Linq.JValue)contentObj["success"]).ToString().Trim() == "") ? false : Convert.ToBoolean(contentObj["success"]);
                    var formattedJson = JsonConvert.SerializeObject(contentObj, Formatting.Indented);
                    if (SuccessStatus)
                    {
                        _logger.LogInformation("RemoveDeletedRows: " + formattedJson);
                    }
                    else
                    {
                        _logger.LogError("RemoveDeletedRows: api success  but status is false " + formattedJson);
                    }
                }
                else
                {
                    _logger.LogError(response.StatusCode.ToString() + "RemoveDeletedRows API not OK response    " + responseMessage);
                }





            }
            catch (Exception ex)
            {
                _logger.LogError("RemoveDeletedRows ERROR " + ex.Message + " - " + ex.InnerException);
                return result;
            }
            // Reached on both 2xx and non-2xx replies; only a 2xx reply with a true success value
            // sets this to true.
            result.Success = SuccessStatus;
            return result;
        }
     
        /// <summary>
        /// Fetches the version text with the caller's token rather than StoreService.Program.Token
        /// and returns the reply's message value, or an empty string when the request fails or the
        /// reply is not 2xx.
        /// </summary>
        public static async Task<String> GetCurrentVersion(string Token)
        {
            string responseMessage = "";
            string relativeUrl = "api/Data/GetCurrentVersion";

            ApiResponse<string> result = new ApiResponse<string>();
            try
            {
                var client = new HttpClient();

     
            

                string exePath = System.Windows.Forms.Application.StartupPath;
                string configFilePath = Path.Combine(exePath, "config.json");

                // Paths and base address are logged to trace which config.json was used.
                _logger.LogInformation("exePath : " + exePath);
                _logger.LogInformation("filePath : " + configFilePath);

                if (File.Exists(configFilePath))
                {
                    ConfigWrapper config = JsonConvert.DeserializeObject<ConfigWrapper>(File.ReadAllText(configFilePath));
                    client.BaseAddress = new Uri(config.CureentServer.ApiBaseUrl);
                }
                else
                {
                    _logger.LogError("Config file not found!");
                }

                // Without config.json BaseAddress is null, so this ToString throws and the method
                // returns an empty string from the catch.
                _logger.LogInformation("client.BaseAddress: " + client.BaseAddress.ToString());

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                client.Timeout = new TimeSpan(3, 1, 1);

                var response = await client.GetAsync(relativeUrl);
                responseMessage = await response.Content.ReadAsStringAsync();

                _logger.LogInformation("httpResponseContent: " + responseMessage);
                _logger.LogInformation("response.ReasonPhrase.ToString(): " + response.ReasonPhrase.ToString());
                _logger.LogInformation("response.StatusCode.ToString(): " + response.StatusCode.ToString());
            

                if (response.IsSuccessStatusCode)
                {

                    var contentObj = JObject.Parse(responseMessage);
                    // The message is read before success is checked, so a reply without a message
                    // property throws into the catch.
                    var Message = ((Newtonsoft.Json.Linq.JValue)contentObj["message"]).ToString().Trim();
                    bool SuccessStatus = (((Newtonsoft.Json.Linq.JValue)contentObj["success"]).ToString().Trim() == "") ? false : Convert.ToBoolean(contentObj["success"]);
                    var formattedJson = JsonConvert.SerializeObject(contentObj, Formatting.Indented);
                    if (SuccessStatus)
                    {
                        _logger.LogInformation("GetCurrentVersion: " + formattedJson);
                    }
                    else
                    {
                        _logger.LogError("GetCurrentVersion: api success  but status is false " + formattedJson);
                    }

                    // The message is returned even when success is false; only the log level
                    // differs, so callers cannot tell the two cases apart from the return value.
                    return Message;
                }
                else
                {
                        _logger.LogError(response.StatusCode.ToString() + "GetCurrentVersion API not OK response    " + responseMessage);
                        // An empty string marks both a non-2xx reply and an exception.
                        return "";
                }




            }
            catch (Exception ex)
            {
                _logger.LogError("GetCurrentVersion ERROR " + ex.Message + " - " + ex.InnerException);
                return "";
            }
            
        }

        /// <summary>
        /// Uploads the archive at rarPath and the subscriber ID as one multipart form; the returned
        /// Message holds the server's message on success and the raw reply body otherwise, and
        /// Success is true only for a 2xx reply whose success is true.
        /// </summary>
        public static async Task<ApiResponse<string>> SendRarFile_Api(string rarFilePath, Guid subsecriberID)
        {
            ApiResponse<string> result = new ApiResponse<string>() { Success=false };
            try
            {
                // These using declarations keep the form, file stream and file content open until
                // the outer try block ends, after the request has been sent.
                using var formContent = new MultipartFormDataContent();

                // FileShare.Read lets other readers open the archive during the upload; a missing
                // file throws here and the outer catch returns Success false with no message.
                using var fileStream = new FileStream(rarFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                using var fileContent = new StreamContent(fileStream);

                fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/x-rar-compressed");

                // The part is named file and carries the archive's file name without its folder.
                formContent.Add(fileContent, "file", Path.GetFileName(rarFilePath));

               
                // Sent as lowercase hyphenated text with no braces.
                string NewsubsecriberID = subsecriberID.ToString().ToLower().Replace("{", "").Replace("}", "");
                formContent.Add(new StringContent(NewsubsecriberID), "subsecriberID");

                
                bool SuccessStatus = false;
                string responseMessage = "";
                string relativeUrl = "api/Data/MnrToMnrWebWithReplication";
                string Token = StoreService.Program.Token;

                
                try
                {
                    using (var client = new HttpClient())
                    {

                        // Unlike the other methods, config.json is read from this fixed install
                        // folder, not the application's startup folder.
                        string exePath = @"C:\Program Files (x86)\Ralvarex Integration";
                        string configFilePath = Path.Combine(exePath, "config.json");

                        _logger.LogInformation("exePath : " + exePath);
                        _logger.LogInformation("configPath : " + configFilePath);

                        if (File.Exists(configFilePath))
                        {
                            ConfigWrapper config = JsonConvert.DeserializeObject<ConfigWrapper>(File.ReadAllText(configFilePath));
                            client.BaseAddress = new Uri(config.CureentServer.ApiBaseUrl);
                        }
                        else
                        {
                            _logger.LogError("Config file not found!");
                        }

                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
                        // 1200 minutes is 20 hours.
                        client.Timeout = TimeSpan.FromMinutes(1200);
                        var response = await client.PostAsync(relativeUrl, formContent);
                        responseMessage = await response.Content.ReadAsStringAsync();
                        if (response.IsSuccessStatusCode)
                        {
                            var contentObj = JObject.Parse(responseMessage);
                            // A missing success defaults to false; a JSON boolean's text is True
                            // or False, which Convert.ToBoolean accepts, while other text throws
                            // into the inner catch.
                            SuccessStatus = Convert.ToBoolean(contentObj["success"]?.ToString() ?? "false");
                            // Stored as the result Message only on success.
                            var responseCode = contentObj["message"]?.ToString()?.Trim() ?? "";
                            var formattedJson = JsonConvert.SerializeObject(contentObj, Formatting.Indented);
                            if (SuccessStatus)
                            {
                                _logger.LogInformation("SendRarFiles: " + formattedJson);
                                _logger.LogInformation("SendRarFiles: " + responseCode);
                                result.Message = responseCode;
                                result.Success = true;
                            }
                            else
                            {
                                // On a false success the full body is kept as the Message so the
                                // server's reply reaches the caller.
                                result.Message = responseMessage;
                                result.Success = false;
                                _logger.LogError("SendRarFiles: api success but status is false " + formattedJson+responseCode);
                            }
                        }
                        else
                        {
                            result.Message = responseMessage;
                            result.Success = false;
                            _logger.LogError(response.StatusCode.ToString() + " SendRarFiles API not OK response " + responseMessage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("SendRarFiles ERROR " + ex.Message + " - " + ex.InnerException);
                    // Request and parse failures end here; result keeps whatever Message and
                    // Success were set before the exception, with Success false by default.
                    return result;
                }

                
            }
            catch (Exception ex)
            {
                // Catches failures outside the request, such as opening the archive file.
                _logger.LogError("SendRarFile_Api ERROR " + ex.Message + " - " + ex.InnerException);
                return result;
            }

            return result;

        }

        #endregion
    }
}
