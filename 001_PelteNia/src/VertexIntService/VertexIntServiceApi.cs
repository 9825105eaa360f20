/*
 * Moves data between the local SQL database and a store's integration REST API. GET methods pull
 * languages, currencies, customers, orders, returns, categories, products, stores, manufacturers
 * and VAT classes, mostly into static lists. GetGrp_Mat_From_SQL runs the mnrPrcAPIExportData
 * procedure and posts groups, materials, quantities and pictures back in batches. Each HTTP method
 * builds its URL from SettingData.BaseDomain and passes SettingData.Token, so SettingData, the
 * open SqlConnection and _logger must be set first. Send methods report through static flags
 * rather than return values, and the export reads those flags after each part before stamping a
 * sync date. List-returning reads return null on failure.
 */
using ClassLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Data.SqlClient;
using VertexIntClassLibrary;
using Microsoft.Extensions.Logging;
using WindowsServiceTest;

using System.Net;
using System.Net.Http;
using System.Net.Security;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.IO;

namespace VertexIntService
{
    public class VertexIntServiceApi
    {
        public Apis api = new Apis();
        /// <summary>
        /// Static language cache that GetAllLanguages fills and returns. Inside GetGrp_Mat_From_SQL
        /// a parameter of the same name hides it, so the export works with whatever list the caller
        /// passes, not with this field.
        /// </summary>
        public static List<Lang> LangList = new List<Lang>();

        /// <summary>
        /// Customer cache for GetCustomers. The list a caller received from one call is the object
        /// the next call clears, because the field itself is returned.
        /// </summary>
        public static List<Customer> CustomersList = new List<Customer>();
        public List<VrtxCurrency> CurrencyList = new List<VrtxCurrency>();
        /// <summary>
        /// OrdersList and ReturnsList hold the bills from GetOrders and GetReturns. Both use the
        /// VertexBill type, so orders and returns deserialize into the same shape but are kept in
        /// separate lists.
        /// </summary>
        public static List<VertexBill> OrdersList = new List<VertexBill>();

        public static List<VertexBill> ReturnsList = new List<VertexBill>();

        /// <summary>
        /// Product cache filled by GetAllProducts. The export compares each SQL row's Mat_Reference
        /// with one field of these products to tell new products from existing ones.
        /// </summary>
        public static List<VrtxProduct> VrtxProductList = new List<VrtxProduct>();
        /// <summary>
        /// Category cache filled by GetAllCategoryAPI. Both the group and material sections of the
        /// export match SQL group names against it.
        /// </summary>
        public static List<VertxCategory> VertxCategoryList = new List<VertxCategory>();
        /// <summary>
        /// Store cache filled by GetStoreAPI. GetGrp_Mat_From_SQL takes its own StoreList
        /// parameter, which hides this field, so store matching uses the caller's list and uses
        /// this field only if the caller passes it.
        /// </summary>
        public static List<StoreRec> StoreList = new List<StoreRec>();
        public static List<Itemrec> VatClassList = new List<Itemrec>();
        /// <summary>
        /// Cleared at the start of the image section. The upload batching itself uses a local
        /// ImagesRec, not this list.
        /// </summary>
        public static List<ImagesRec> ImagesList = new List<ImagesRec>();
        /// <summary>
        /// Static Apis helper, used by GetStockStatusIdAPI to send its request instead of building
        /// an HttpClient.
        /// </summary>
        public static Apis api1 = new Apis();

        /// <summary>
        /// Shared connection for mnrPrcAPIExportData. It must already be open when
        /// GetGrp_Mat_From_SQL runs, because ExecuteReader throws on a closed connection. That
        /// exception reaches the outer catch, which logs it, and the method still returns true.
        /// </summary>
        public static SqlConnection connection;
        /// <summary>
        /// Must be set before any call. Every catch block logs through it, so a null logger would
        /// turn a handled failure into a NullReferenceException thrown from the catch.
        /// </summary>
        public static ILogger _logger;
        /// <summary>
        /// Written by CreatCatsAPI on each HTTP outcome. It is static and not reset when a group
        /// pass starts, so a pass that posts no batch sees the value left by the previous call,
        /// possibly from an earlier run.
        /// </summary>
        public static bool IsGrpSyncSuccess = false;
        /// <summary>
        /// Written by CreateProductsAPI, UpdateProductsAPI and UpdateProductsQty on each HTTP
        /// outcome. UpdateProductsVarAPI never touches it, and like the group flag it is not reset
        /// at the start of a pass.
        /// </summary>
        public static bool IsMatSyncSuccess = false;
        /// <summary>
        /// Written by UploadImagesAsyncApi only when a response arrives. An exception in that
        /// method leaves the value from the previous upload in place.
        /// </summary>
        public static bool IsImgSyncSuccess = false;
        // Set by any failed call of the part being sent (groups or materials); each part
        // clears it before its first call, so one failed batch keeps that part's sync date.
        public static bool IsSyncFailed = false;
        /// <summary>
        /// Date filter for GetOrders and GetReturns, sent as the Date query parameter exactly as
        /// stored. Its format is whatever the caller wrote into it.
        /// </summary>
        public static string ImportDateStartSync;
        /// <summary>
        /// Settings read at call time: BaseDomain and Token for every request, and VrtxMatRef,
        /// MatPrice, SpecialPrice, SpecialPriceDate and VatType for the export. It must be assigned
        /// before any method here runs.
        /// </summary>
        public static SettingData SettingData;
        /// <summary>
        /// Last successful export time, supplied by the caller. In this file it is only formatted
        /// into a log line. The procedure receives no date parameter from it.
        /// </summary>
        public static DateTime SuccessExportLastRunTime;
        #region Get API
        // GetAllLanguages API
        public static async Task<List<Lang>> GetAllLanguages()
        {
        
        try
            {
                // LangList is static, and the list returned by the previous call is this same
                // object, so Clear also empties it for any holder. A successful call then replaces
                // the field with a new list.
                LangList.Clear();
                // BaseDomain must be an absolute URI with a scheme. Otherwise new Uri below throws
                // UriFormatException, and the catch logs it and returns null.
                string Domain = SettingData.BaseDomain + "/integration/api/v1/" + "Language/GetAllLanguages";
         

                using (HttpClient Client = new HttpClient())
                {

                    // ServicePointManager.ServerCertificateValidationCallback is process-wide.
                    // Assigning it here affects every HTTPS call in the service, and only
                    // certificates without policy errors pass.
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };
         
                    // BaseAddress is set, but GetAsync also receives the full absolute URL, and an
                    // absolute request URI is used as is. The address actually requested is
                    // therefore Domain.
                    Client.BaseAddress = new Uri(Domain);
                    // Requests have up to 30 minutes. Methods that set no Timeout keep the
                    // HttpClient default of 100 seconds.
                    Client.Timeout = TimeSpan.FromMinutes(30);

                    // A fresh HttpClient per call means the header collection starts empty, so
                    // Authorization appears exactly once per request. The token is read at call
                    // time, so a renewed token takes effect on the next call.
                    Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + SettingData.Token);
                    // The no-cache request directive asks any cache on the way to revalidate, so
                    // the response reflects current store data.
                    Client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                    HttpResponseMessage response = await Client.GetAsync(Domain);
                    // The body is read before the status check so the success branch can
                    // deserialize it.
                    var content =  await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        LangList = JsonConvert.DeserializeObject<List<Lang>>(content);
                    }
                    else
                    {
                        _logger.LogError(Domain + "  " + response.StatusCode.ToString() + "API not OK response    " + response.Content?.ToString());
                        // null means a failed call. Callers must tell this apart from an empty
                        // list, which is a successful call that returned no languages.
                        return null;
                    }
                }

            }
            catch (Exception ex)
            {

                // Any exception ends here with null, the same result as a non-success status. This
                // includes a network failure, the 30-minute timeout surfacing as a cancellation,
                // or JSON that does not match the Lang shape.
                _logger.LogError("GetAllLanguages " + ex.Message);
                return null;
            }
            // Returns the static list itself, not a copy, so the next call's Clear empties what
            // this caller holds.
            return LangList;

        }

        // GetCurrencies
        public async Task<List<VrtxCurrency>> GetCurrencies(string LangID)
        {
           
            try
            {
                // CurrencyList is an instance field, unlike the other caches, so each
                // VertexIntServiceApi instance keeps its own copy.
                CurrencyList.Clear();
                string Domain = SettingData.BaseDomain + "/integration/api/V1/" + "Currency/GetCurrencies";
                // The language ID is appended as a path segment, so ID 5 gives
                // Currency/GetCurrencies/5 after the base path.
                Domain = Domain + "/" + LangID;

                using (HttpClient Client = new HttpClient())
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };

                    Client.BaseAddress = new Uri(Domain);
                    Client.Timeout = TimeSpan.FromMinutes(30);

                    Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + SettingData.Token);
                    Client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                    HttpResponseMessage response = await Client.GetAsync(Domain);
                    var responseBody = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        // A success body must be a JSON array of currencies. Anything else throws,
                        // and the catch returns null.
                        CurrencyList = JsonConvert.DeserializeObject<List<VrtxCurrency>>(responseBody);
                      
                    }
                    else
                    {
                        _logger.LogError(Domain + "  " + response.StatusCode.ToString() + "API not OK response    " + response.Content?.ToString());
                        return null;
                    }
                }

            }
            catch (Exception ex)
            {

                _logger.LogError("GetCurrencies " + ex.Message);
                return null;
            }
            // Returns the instance list, so a second call on the same instance clears the list
            // returned by the first.
            return CurrencyList;

        }

        // GetCustomers
        public static async Task<List<Customer>> GetCustomers(string LangID)
        {
         

            try
            {
                CustomersList.Clear();
                string Domain = SettingData.BaseDomain + "/integration/api/v1/" + "Customer/GetCustomers";
                // FormUrlEncodedContent is used here only to URL-encode the query string. The
                // request is a GET without a body.
                FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
              {
                new KeyValuePair<string, string>("LangId", LangID),

            });
                // ReadAsStringAsync yields the encoded pairs, so LangId 2 becomes the query text
                // LangId=2. Spaces or reserved characters in the ID are escaped by the form
                // encoder.
                var Plaintext = await content.ReadAsStringAsync();
                Domain = Domain + "?" + Plaintext;

                using (HttpClient Client = new HttpClient())
                {

                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };
      
                    Client.BaseAddress = new Uri(Domain);
                    Client.Timeout = TimeSpan.FromMinutes(30);

                    Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + SettingData.Token);
                    Client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                    HttpResponseMessage response = await Client.GetAsync(Domain);
                    var contents =  await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        // The deserialized list replaces the static cache. An empty JSON array
                        // gives an empty, non-null list, which callers see as a successful call
                        // with no customers.
                        CustomersList = JsonConvert.DeserializeObject<List<Customer>>(contents);
                      
                    }
                    else
                    {
                        _logger.LogError(Domain + "  " + response.StatusCode.ToString() + "API not OK response    " + response.Content?.ToString());
                        return null;
                    }
                }

            }
            catch (Exception ex)
            {

                _logger.LogError("GetCustomers " + ex.Message);
                return null;
            }
            // Returns the static field, the same object the next GetCustomers call clears.
            return CustomersList;

        }

        // GetOrders
        public static async Task<List<VertexBill>> GetOrders(string LangID)
        {
        
            try
            {
                OrdersList.Clear();
                // The same "true" string is sent for both getCompleteStatus and enableFltr.
                string Status = "true";
                string Domain = SettingData.BaseDomain + "/integration/api/v1/" + "Order/GetOrders";
                // Four pairs form the query, in this order: LangId, the two flags, and Date taken
                // from ImportDateStartSync. Once encoded they read
                // LangId=…&getCompleteStatus=true&enableFltr=true&Date=….
                FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
               {
                new KeyValuePair<string, string>("LangId", LangID),
                   new KeyValuePair<string, string>("getCompleteStatus", Status),
                   new KeyValuePair<string, string>("enableFltr", Status),
                   new KeyValuePair<string, string>("Date", ImportDateStartSync),

            });
                var Plaintext = await content.ReadAsStringAsync();
                Domain = Domain + "?" + Plaintext;


                using (HttpClient Client = new HttpClient())
                {

                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };

                    Client.BaseAddress = new Uri(Domain);
                    Client.Timeout = TimeSpan.FromMinutes(30);

                    Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + SettingData.Token);
                    Client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                    HttpResponseMessage response = await Client.GetAsync(Domain);
                    var responseBody =  await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        // Orders deserialize as VertexBill. Fields missing from the JSON keep
                        // their default values.
                        OrdersList = JsonConvert.DeserializeObject<List<VertexBill>>(responseBody);
                      
                    }
                    else
                    {
                        _logger.LogError(Domain + "  " + response.StatusCode.ToString() + "API not OK response    " + response.Content?.ToString());
                        return null;
                    }
                }

            }
            catch (Exception ex)
            {

                _logger.LogError("GetOrders " + ex.Message);
                return null;
            }
            // Returns the static OrdersList object itself.
            return OrdersList;

        }

        // GetReturns
        public static async Task<List<VertexBill>> GetReturns(string LangID)
        {
            
            try
            {
                ReturnsList.Clear();
                string Status = "true";
                // Same query shape as GetOrders but against Return/GetReturns, so returns are
                // filtered by the same Date and flags.
                string Domain = SettingData.BaseDomain + "/integration/api/v1/" + "Return/GetReturns";
                FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
               {
                new KeyValuePair<string, string>("LangId", LangID),
                   new KeyValuePair<string, string>("getCompleteStatus", Status),
                   new KeyValuePair<string, string>("enableFltr", Status),
                   new KeyValuePair<string, string>("Date", ImportDateStartSync),

            });
                var Plaintext = await content.ReadAsStringAsync();
                Domain = Domain + "?" + Plaintext;



                using (HttpClient Client = new HttpClient())
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };

                    Client.BaseAddress = new Uri(Domain);
                    Client.Timeout = TimeSpan.FromMinutes(30);

                    Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + SettingData.Token);
                    Client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                    HttpResponseMessage response = await Client.GetAsync(Domain);
                    var responseBody = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        // The returns replace the static ReturnsList. OrdersList is untouched, so
                        // the two lists stay apart even though they share a type.
                        ReturnsList = JsonConvert.DeserializeObject<List<VertexBill>>(responseBody);
                      
                    }
                    else
                    {
                        _logger.LogError(Domain + "  " + response.StatusCode.ToString() + "API not OK response    " + response.Content?.ToString());
                        return null;
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("GetReturns " + ex.Message);
                return null;
            }
            // Returns the static ReturnsList object itself.
            return ReturnsList;

        }
        #endregion


        #region Export Data

        // read Sub-Category and Materials from SQL
        public static async Task<bool> GetGrp_Mat_From_SQL(List<Lang> LangList, List<CustomLang> CustomLangList, ExportData ExportData, string LangID,List<StoreRec> StoreList)
        {
            // Runs one export pass. The procedure's result sets are read in order as groups,
            // materials and pictures, and each section posts its rows in batches and stamps its
            // own sync date only when its sends succeeded. The LangList and StoreList parameters
            // hide the static fields of the same names. Returns false only when a category or
            // product list cannot be fetched.
            bool result = false;
            try
            {
                // now is taken before any rows are read and is written as the new sync date. Rows
                // changed while the export runs fall after the previous stamp and are picked up
                // again next time.
                DateTime now = DateTime.Now;


                string str_day, str_month, str_year, str_SuccessExportLastRunTime;

                // Day and month are zero-padded to two digits, so day 7 becomes "07". This keeps
                // the logged yyyy-MM-dd value fixed-width.
                str_day = SuccessExportLastRunTime.Day.ToString("D2");
                str_month = SuccessExportLastRunTime.Month.ToString("D2");
                str_year = SuccessExportLastRunTime.Year.ToString();
                str_SuccessExportLastRunTime = str_year + "-" + str_month + "-" + str_day;
                _logger.LogInformation("GetGrp_Mat_From_SQL : str_SuccessExportLastRunTime mnrPrcAPIExportData "+ str_SuccessExportLastRunTime);
                // now is read again just before the command runs, and this second value is the one
                // stamped as the sync date by every section.
                now = DateTime.Now;
                // The command uses the shared static connection, which nothing here opens or
                // closes.
                SqlCommand cmd = new SqlCommand();

               
                    cmd.Connection = connection;

                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // The procedure's result sets depend on the flags passed below.
                    cmd.CommandText = "mnrPrcAPIExportData";

                    // 600 seconds gives the procedure up to 10 minutes, well above the ADO.NET
                    // default of 30 seconds.
                    cmd.CommandTimeout = 600;
                    // @ExportID identifies the export record, and the ExportData flags that follow
                    // go as Int parameters. Three names differ from their source: @StoreID carries
                    // StoreName, @ExpQty carries bExpQty, and @NewGrp carries bNewGrp.
                    cmd.Parameters.Add(new SqlParameter("@ExportID", System.Data.SqlDbType.UniqueIdentifier)).Value = ExportData.ID;
                    cmd.Parameters.Add(new SqlParameter("@bGrpMat", System.Data.SqlDbType.Int)).Value = ExportData.bGrpMat;
                    cmd.Parameters.Add(new SqlParameter("@StoreID", System.Data.SqlDbType.NVarChar)).Value = ExportData.StoreName;
                    cmd.Parameters.Add(new SqlParameter("@bEmptyMat", System.Data.SqlDbType.Int)).Value = ExportData.bEmptyMat;
                    cmd.Parameters.Add(new SqlParameter("@bConsumMat", System.Data.SqlDbType.Int)).Value = ExportData.bConsumMat;
                    cmd.Parameters.Add(new SqlParameter("@bNewBranchGrpExp", System.Data.SqlDbType.Int)).Value = ExportData.bNewBranchGrpExp;
                    cmd.Parameters.Add(new SqlParameter("@bExpImage", System.Data.SqlDbType.Int)).Value = ExportData.bExpImage;
                    cmd.Parameters.Add(new SqlParameter("@ExpQty", System.Data.SqlDbType.Int)).Value = ExportData.bExpQty;
                    cmd.Parameters.Add(new SqlParameter("@NewGrp", System.Data.SqlDbType.Int)).Value = ExportData.bNewGrp;

                    // Each section fetches its own category list. The material section fetches
                    // again after the group section has posted, so categories created above can be
                    // matched by name there.
                    List<VertxCategory> CategoryList = null;

                    // The stored procedure returns up to three result sets in a fixed order:
                    // groups, then materials, then images. The sections below must consume them in
                    // that order, and each one skips forward with NextResult only when the earlier
                    // set was actually read.
                    using (SqlDataReader Table = cmd.ExecuteReader())
                    {
                        #region add group
                        // Groups are sent only in a group run and never in a quantity-only run.
                        // The procedure is expected to emit the group result set under the same
                        // flags.
                        if (ExportData.bExpQty == false && ExportData.bNewGrp == true)
                        {

                            // Only groups missing from the store are added to this batch list.
                            List<VrtxCategoryRec> VrtxCategoryBody_List = new List<VrtxCategoryRec>();
                            // Existing store categories are fetched first. A SQL group is created
                            // only when no category with the same Name exists, so renamed groups
                            // are created again rather than updated.
                            CategoryList = await GetAllCategoryAPI(LangID);
                            if (CategoryList == null)
                            {
                                _logger.LogError("VertxCategoryList  is null  GetAllCategoryAPI ");
                                // Returning here disposes the reader through the using block and
                                // skips the material and image sections as well.
                                return false;
                            }

                            try
                            {
                                // GrpSent, AllGrpFound and IsSyncFailed start fresh for each group
                                // pass.
                                bool GrpSent = false;
                                bool AllGrpFound = true;
                                IsSyncFailed = false;

                                while (Table.Read())
                                {
                                    GroupRec Grouprec = new GroupRec();
                                    VrtxCategoryRec VrtxCategoryRec = new VrtxCategoryRec();
                                    // The SQL ID becomes the store category ID, so a created
                                    // category and the GrpID fallback in the material section
                                    // refer to the same Guid.
                                    VrtxCategoryRec.Id = Grouprec.ID = Guid.Parse(Table["ID"].ToString());
                                    // ParentID must parse as a Guid. A null or empty value throws,
                                    // and the catch below then ends the whole group pass.
                                    VrtxCategoryRec.ParentId = Grouprec.ParentID = new Guid?(Guid.Parse(Table["ParentID"].ToString().ToLower()));
                                    Grouprec.Name = Table["Name"].ToString();
                                    Grouprec.VertexName = Grouprec.Name;
                                    Grouprec.LatinName = Table["LatinName"].ToString();
                                    VrtxCategoryRec.Code = Grouprec.Code = Table["Code"].ToString();

                                    int VertexGrpIndex = 0;
                                    // Matching is exact and case-sensitive on the name alone.
                                    // ParentID plays no part, so two groups with the same name
                                    // under different parents count as one.
                                    VertexGrpIndex = CategoryList?.FindIndex(a => a.Name == Grouprec.Name) ?? -1;

                                    // bTop is read as a bit, whose text is "True" or "False", and
                                    // Boolean.Parse accepts both. A NULL reads as "" and throws,
                                    // which ends the group pass.
                                    VrtxCategoryRec.Top = Boolean.Parse(Table["bTop"].ToString());

                                    if (VertexGrpIndex == -1)
                                    {
                                        AllGrpFound = false;
                                        // One name item is built per store language that has a
                                        // CustomLang mapping. Languages without a mapping get no
                                        // item.
                                        foreach (Lang l in LangList)
                                        {
                                            ItemsRec ItemsCatrec = new ItemsRec();
                                            // The inner loop stops at the first CustomLang entry
                                            // whose VertexLang equals the language code, so later
                                            // entries for the same code are ignored.
                                            for (int i = 0; i < CustomLangList.Count(); i++)
                                            {
                                                if (l.Code == CustomLangList[i].VertexLang)
                                                {
                                                    // Type 0 sends the local name. Any other type sends
                                                    // LatinName, falling back to Name when LatinName is
                                                    // empty.
                                                    if (CustomLangList[i].Type == 0)
                                                    {
                                                        ItemsCatrec.Name = Grouprec.Name;
                                                    }
                                                    else
                                                    {
                                                        // An empty LatinName falls back to Name. A NULL
                                                        // column also reads as "", so it falls back the same
                                                        // way.
                                                        if (Grouprec.LatinName != "")
                                                        {
                                                            ItemsCatrec.Name = Grouprec.LatinName;
                                                        }
                                                        else
                                                        {
                                                            ItemsCatrec.Name = Grouprec.Name;
                                                        }
                                                    }
                                                    // ParentID of each name item is the group's own ID,
                                                    // which ties the name to the category being created.
                                                    ItemsCatrec.ParentID = Grouprec.ID;
                                                    ItemsCatrec.LangID = l.ID;
                                                    VrtxCategoryRec.Items.Add(ItemsCatrec);
                                                    break;
                                                }
                                            }
                                        }

                                        // Groups already found in the store are not added, so they
                                        // are neither created nor updated.
                                        VrtxCategoryBody_List.Add(VrtxCategoryRec);
                                    }

                                    // Groups are posted in batches of 10. The check runs after
                                    // every row, so the list never grows beyond 10.
                                    if (VrtxCategoryBody_List.Count() == 10)
                                    {
                                        // CreatCatsAPI serializes the batch at its start and has
                                        // finished the request when this await returns, so
                                        // clearing the list afterwards does not change what was
                                        // sent.
                                        await CreatCatsAPI(VrtxCategoryBody_List);
                                        VrtxCategoryBody_List.Clear();
                                    }

                                }

                                // GrpSent is true only when a final partial batch was left over. A
                                // total that is an exact multiple of 10 leaves it false even
                                // though batches were sent.
                                if (VrtxCategoryBody_List.Count() > 0)
                                {
                                    GrpSent = true;
                                    await CreatCatsAPI(VrtxCategoryBody_List);
                                    VrtxCategoryBody_List.Clear();
                                }

                                // IsGrpSyncSuccess is a static flag that each CreatCatsAPI call
                                // overwrites, so it holds the result of the last batch only. The
                                // sync date is written when that last call and every batch before
                                // it succeeded.
                                if (IsGrpSyncSuccess == true && !IsSyncFailed)
                                {
                                    // With bGrpMat set, a full group export stamps the general
                                    // group sync date (slot 0). Otherwise only the exported groups
                                    // get their own sync date, and only if a final partial batch
                                    // was sent.
                                    if (ExportData.bGrpMat == true)
                                    {
                                        _logger.LogError("LOG all groups is sended successfully");
                                        // Slot 0 of the sync dates receives now, the time read
                                        // just before the procedure ran.
                                        VertexIntServiceQuery.Update_Setting_SyncDate(0, now);
                                    }
                                    else if (GrpSent == true)
                                    {
                                        _logger.LogError("LOG specified groups is sended successfully");
                                        // Only the groups exported in this run are stamped, with
                                        // the same now value.
                                        VertexIntServiceQuery.Update_VertexGroup_SyncDate(now);
                                    }
                                }
                                else if (AllGrpFound == true)
                                {
                                    _logger.LogInformation("all category found in vertex");
                                }
                                else
                                {
                                    _logger.LogError("faild to send  groups");
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed row ends the group loop, and the sync-date check is
                                // skipped. Batches already posted stay posted, and control still
                                // moves on to NextResult and the material section.
                                _logger.LogError("mnrPrcAPIExportData proc get groups error" + ex.Message);
                            }

                            _logger.LogInformation("seng group step1");
                            // This moves the reader to the materials result set. It runs only in
                            // this branch, so when groups are not exported, the first result set
                            // is read as materials.
                            Table.NextResult();

                            // The group lists are released before materials; the material section
                            // fetches categories afresh.
                            VrtxCategoryBody_List = null;
                            CategoryList = null;
                        }
                        #endregion

                        #region add Materials
                        // VrtxRef is also reused by the image section as the field name sent with
                        // each upload.
                        string VrtxRef = "";
                        // VrtxMatRef selects which store product field is compared with
                        // Mat_Reference to decide whether a product already exists. Any other
                        // value leaves VrtxRef empty, so no product matches and every row counts as
                        // new.
                        switch (SettingData.VrtxMatRef)
                        {
                            case 0:
                                VrtxRef = "Upc";
                                break;
                            case 1:
                                VrtxRef = "Name";
                                break;
                            case 2:
                                VrtxRef = "Model";
                                break;
                            case 3:
                                VrtxRef = "Sku";
                                break;
                        }
                        
                        // This runs for quantity-only, create and update runs. Each needs the full
                        // store category and product lists, and a null from either ends the export
                        // with false.
                        if (ExportData.bExpQty == true || ExportData.bNew == true || ExportData.bUpdate == true)
                        {
                            // ProductList gathers new products to create, and ServiceProductList
                            // gathers existing products to update.
                            List<VrtxProductRec> ProductList = new List<VrtxProductRec>();


                            List<VrtxProductRec> ServiceProductList = new List<VrtxProductRec>();
                            // In quantity runs, each record gathers one product's store entries,
                            // and later rows for the same mtID add further stores to it.
                            List<UpdateQty> ListUpdateqty = new List<UpdateQty>();
                            
                            List<Newtonsoft.Json.Linq.JToken> brand = new List<Newtonsoft.Json.Linq.JToken>();

                            List<UpdateProductVar> UpdateProductVarList = new List<UpdateProductVar>();
                            // Holds the column name chosen by the last price or special-price
                            // lookup and is reused from row to row.
                            string mtPriceDes = "";

                            Guid VatClass_ID = Guid.Empty;

                            // An empty VatType skips the lookup, and products are sent with
                            // Guid.Empty as their VAT class.
                            if (SettingData.VatType != "")
                            {
                                // GetVatClassAPI returns Guid.Empty on any failure or when no
                                // title matches. Products then carry the same Guid.Empty as when
                                // VatType is empty.
                                VatClass_ID = await GetVatClassAPI();
                            }
                            CategoryList = await GetAllCategoryAPI(LangID);
                            if (CategoryList == null)
                            {
                                _logger.LogError("VertxCategoryList  is null  GetAllCategoryAPI ");
                                return false;
                            }
                            // The product list is fetched once per run and is not refreshed after
                            // batches are posted.
                            List<VrtxProduct> VrtxProducts_List = await GetAllProducts(LangID);
                            if (VrtxProducts_List == null)
                            {
                                _logger.LogError("VrtxProductList  is null  GetAllProducts ");
                                return false;
                            }

                            brand = await GetManufactureAPI();
                            bool MatFound = false;
                            IsSyncFailed = false;

                            try
                            {
                            while (Table.Read())
                            {
                                #region get Vertex materials table from sql
                                MatFound = true;
                                VrtxProductRec Productrec = new VrtxProductRec();
                                // mtID must be a Guid string. The same ID is used to merge rows
                                // and as the ParentID of the product's name items.
                                Productrec.ID = new Guid?(Guid.Parse(Table["mtID"].ToString()));
                                // mtDefUnit supplies the unit suffix of the price columns. A value
                                // that is not an integer throws and ends the material pass.
                                int MatDefUnit = int.Parse(Table["mtDefUnit"].ToString());
                                // Qty is parsed with the current culture from the column's text,
                                // which was also produced with the current culture.
                                Productrec.Qty = new double?(double.Parse(Table["Qty"].ToString()));
                                Productrec.Barcode = Table["mtBarcode"].ToString();
                                // mtType and mtShasseh decide below whether rows with the same
                                // mtID are merged.
                                Productrec.Type = new int?(int.Parse(Table["mtType"].ToString()));
                                Productrec.Shasseh = Table["mtShasseh"].ToString();
                                ProductStore ProductStorerec = new ProductStore();
                                // Only a positive quantity is copied onto the store entry. Zero or
                                // negative stock leaves ProductStore.Qty at its default.
                                if (Productrec.Qty > 0)
                                {
                                    ProductStorerec.Qty = Productrec.Qty;
                                }
                                string StoreName = "";
                                    // VertexStoreName is compared exactly and case-sensitively
                                    // with the store item names.
                                    StoreName =  Table["VertexStoreName"].ToString();
                                 
                                    // The store is matched by name across every store's item list,
                                    // and the first match wins. With no match, the ID becomes
                                    // Guid.Empty.
                                    List<Guid?> StoreID = (StoreList?.SelectMany(Storerec => Storerec.ItemList)
                                .Where(child => child.Name == StoreName)
                                .Select(child => child.ID)).ToList();

                                // StoreList must not be null, because the null-conditional chain
                                // would then pass null to ToList, which throws and ends the
                                // material pass. When the list exists, StoreID is never null, so
                                // only the count test decides.
                                if (StoreID != null && StoreID.Count > 0)
                                { 
                                    ProductStorerec.ID = StoreID[0];
                                }
                                else
                                {
                                    // new Guid() is Guid.Empty, the marker that the checks below
                                    // use for an unresolved store.
                                    ProductStorerec.ID = new System.Guid();
                                }
                            
                                    // The procedure can return one row per material per store.
                                    // Later rows for the same mtID only add their store to the
                                    // record already queued, then skip the rest of the row.
                                    if (ExportData.bExpQty == true)
                                    {
                                        // In quantity runs, the store entry is appended even when
                                        // its ID is Guid.Empty.
                                        int updateqtyIndex = ListUpdateqty?.FindIndex(a => a.ID == Productrec.ID) ?? -1;
                                        if (updateqtyIndex != -1)
                                        {
                                            ListUpdateqty[updateqtyIndex].StoreList.Add(ProductStorerec);
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // Merging by mtID applies only when mtType is not 0 and
                                        // mtShasseh is not "1". Other rows are always handled as a
                                        // fresh product.
                                        if (Productrec.Type != 0 && Productrec.Shasseh != "1")
                                        {
                                            // Example: two rows with the same mtID for stores A
                                            // and B yield one queued product whose ListStore holds
                                            // both resolved stores.
                                            int productcreateIndex = ProductList?.FindIndex(a => a.ID == Productrec.ID) ?? -1;
                                            if (productcreateIndex != -1)
                                            {
                                                if (ProductStorerec.ID != System.Guid.Empty)
                                                {
                                                    ProductList[productcreateIndex].ListStore.Add(ProductStorerec);
                                                }
                                                continue;
                                            }
                                            // Only update runs look in the update list;
                                            // create-only runs never fill it.
                                            if (ExportData.bUpdate == true)
                                            {
                                                int productupdateIndex = ServiceProductList?.FindIndex(a => a.ID == Productrec.ID) ?? -1;
                                                if (productupdateIndex != -1)
                                                {
                                                    if (ProductStorerec.ID != System.Guid.Empty)
                                                    {
                                                        ServiceProductList[productupdateIndex].ListStore.Add(ProductStorerec);
                                                    }
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                              
                                    // A store that could not be resolved is left out of the
                                    // product's store list.
                                    if (ProductStorerec.ID != System.Guid.Empty)
                                    {
                                        Productrec.ListStore.Add(ProductStorerec);
                                    }

                                // Sku always comes from mtCode, whatever field VrtxMatRef uses for
                                // matching.
                                Productrec.Sku = Table["mtCode"].ToString();

                                // MatPrice selects the price column. Unit-based columns append the
                                // default unit number, so MatPrice 1 with mtDefUnit 2 reads
                                // "mtEndUser2". Case 13 and unknown values leave the price
                                // unchanged.
                                switch (SettingData.MatPrice)
                                {
                                    case 0:
                                        // MatPrice 0 sends a price of zero.
                                        Productrec.Price = 0;
                                        break;
                                    case 1:
                                        mtPriceDes = string.Format("{0}", "mtEndUser" + MatDefUnit.ToString());
                                          // A DBNull or a non-numeric value throws here. The
                                          // exception ends the whole material pass, not just this
                                          // row.
                                          Productrec.Price =  double.Parse(Table[mtPriceDes].ToString());
                                        break;
                                    case 2:
                                        mtPriceDes = string.Format("{0}", "mtWhole" + MatDefUnit.ToString());
                                          Productrec.Price = double.Parse(Table[mtPriceDes].ToString());
                                        break;
                                    case 3:
                                        mtPriceDes = string.Format("{0}", "mtRetail" + MatDefUnit.ToString());
                                          Productrec.Price = double.Parse(Table[mtPriceDes].ToString());
                                        break;
                                    case 4:
                                        mtPriceDes = string.Format("{0}", "mtExport" + MatDefUnit.ToString());
                                          Productrec.Price = double.Parse(Table[mtPriceDes].ToString());
                                        break;
                                    case 5:
                                        mtPriceDes = string.Format("{0}", "mtImport" + MatDefUnit.ToString());
                                          Productrec.Price = double.Parse(Table[mtPriceDes].ToString());
                                        break;
                                    case 6:
                                        mtPriceDes = string.Format("{0}", "mtDealer" + MatDefUnit.ToString());
                                          Productrec.Price = double.Parse(Table[mtPriceDes].ToString());
                                        break;
                                    case 7:
                                        mtPriceDes = string.Format("{0}", "mtGeneral" + MatDefUnit.ToString());
                                          Productrec.Price = double.Parse(Table[mtPriceDes].ToString());
                                        break;
                                    case 8:
                                        mtPriceDes = string.Format("{0}", "mtVendor" + MatDefUnit.ToString());
                                          Productrec.Price = double.Parse(Table[mtPriceDes].ToString());
                                        break;
                                    case 9:
                                        // Cases 9 to 12 read a fixed column with no unit suffix,
                                        // so mtDefUnit does not affect them.
                                        mtPriceDes = string.Format("{0}", "mtSellPrice");
                                          Productrec.Price = double.Parse(Table[mtPriceDes].ToString());
                                        break;
                                    case 10:
                                        mtPriceDes = string.Format("{0}", "mtLastSellPrice");
                                          Productrec.Price = double.Parse(Table[mtPriceDes].ToString());
                                        break;
                                    case 11:
                                        mtPriceDes = string.Format("{0}", "mtLastPurchasePrice");
                                          Productrec.Price = double.Parse(Table[mtPriceDes].ToString());
                                        break;
                                    case 12:

                                        mtPriceDes = string.Format("{0}", "mtAvgCostPrice");
                                          Productrec.Price = double.Parse(Table[mtPriceDes].ToString());
                                        break;
                                    case 13:
                                        break;
                                    case 14:
                                        // Case 14 reads the same mtAvgCostPrice column as case 12.
                                        mtPriceDes = string.Format("{0}", "mtAvgCostPrice");
                                          Productrec.Price = double.Parse(Table[mtPriceDes].ToString());
                                        break;
                                }
                                // Every product carries the VAT class found before the loop, or
                                // Guid.Empty when none was found.
                                Productrec.VatClassId = new Guid?(VatClass_ID);
                                // Stock status is sent as Guid.Empty for every product.
                                Productrec.StockStatusId = new Guid?(Guid.Empty);
                                ProductCategory ProductCategoryrec = new ProductCategory();
                                string GroupName = Table["GrpName"].ToString();
                                // The category is matched by name among the store categories. If
                                // none matches, the SQL GrpID is sent as the category ID, which
                                // works only if the group was created with that same ID.
                                int VertexCtgIndex = CategoryList?.FindIndex(a => a.Name == GroupName) ?? -1;
                                if (VertexCtgIndex != -1)
                                {
                                    ProductCategoryrec.CategoryId = CategoryList[VertexCtgIndex].ID;
                                }
                                else
                                {
                                    // new Guid(string) throws on a GrpID that is not a Guid, which
                                    // ends the material pass.
                                    ProductCategoryrec.CategoryId = new System.Guid(Table["GrpID"].ToString());
                                }
                                
                                string Name = "";
                                string LatinName = "";
                                // Name and LatinName feed the per-language name items, using the
                                // same Type 0 rule as for groups.
                                Name = Table["mtName"].ToString();
                                LatinName = Table["mtLatinName"].ToString();

                                // Stays 0 in quantity runs, because the special price is only read
                                // in the branch below.
                                double SpecialPriceValue = 0;
                                string PartName = "";

                                // Descriptive fields and the special price are read only outside
                                // quantity runs. Those columns are presumably absent from the
                                // quantity result set.
                                if (ExportData.bExpQty == false)
                                {

                                    // The reader's indexer throws IndexOutOfRangeException for a
                                    // column the result set lacks, which would end the material
                                    // pass.
                                    PartName = Table["mtSpec"].ToString();
                                    // A NULL column reads as DBNull, whose ToString is the empty
                                    // string, so these fields are sent as "" rather than null.
                                    Productrec.Ean = Table["mtCompany"].ToString() ?? string.Empty;
                                    Productrec.Jan = Table["mtVendor"].ToString() ?? string.Empty;
                                    Productrec.Isbn = Table["mtQuality"].ToString() ?? string.Empty;
                                    Productrec.Mpn = Table["mtProvenance"].ToString() ?? string.Empty;
                                    Productrec.Location = (Table["mtLocation"].ToString()) ?? string.Empty;

                                    // A missing or unparsable special-price column is logged and
                                    // leaves SpecialPriceValue at 0, so no special price is sent.
                                    // The row itself still continues.
                                    try
                                    {
                                        // Uses the same column mapping as MatPrice. For example,
                                        // SpecialPrice 3 with mtDefUnit 1 reads mtRetail1.
                                        switch (SettingData.SpecialPrice)
                                        {
                                           
                                            case 0:
                                                SpecialPriceValue = 0;
                                                break;
                                            case 1:
                                                mtPriceDes = string.Format("{0}", "mtEndUser" + MatDefUnit.ToString());
                                                SpecialPriceValue = double.Parse(Table[mtPriceDes].ToString());
                                                break;
                                            case 2:
                                                mtPriceDes = string.Format("{0}", "mtWhole" + MatDefUnit.ToString());
                                                SpecialPriceValue = double.Parse(Table[mtPriceDes].ToString());
                                                break;
                                            case 3:
                                                mtPriceDes = string.Format("{0}", "mtRetail" + MatDefUnit.ToString());
                                                SpecialPriceValue = double.Parse(Table[mtPriceDes].ToString());
                                                break;
                                            case 4:
                                                mtPriceDes = string.Format("{0}", "mtExport" + MatDefUnit.ToString());
                                                SpecialPriceValue = double.Parse(Table[mtPriceDes].ToString());

                                                break;
                                            case 5:
                                                mtPriceDes = string.Format("{0}", "mtImport" + MatDefUnit.ToString());
                                                SpecialPriceValue = double.Parse(Table[mtPriceDes].ToString());
                                                break;
                                            case 6:
                                                mtPriceDes = string.Format("{0}", "mtDealer" + MatDefUnit.ToString());
                                                SpecialPriceValue = double.Parse(Table[mtPriceDes].ToString());
                                                break;
                                            case 7:
                                                mtPriceDes = string.Format("{0}", "mtGeneral" + MatDefUnit.ToString());
                                                SpecialPriceValue = double.Parse(Table[mtPriceDes].ToString());
                                                break;
                                            case 8:
                                                mtPriceDes = string.Format("{0}", "mtVendor" + MatDefUnit.ToString());
                                                SpecialPriceValue = double.Parse(Table[mtPriceDes].ToString());
                                                break;
                                            case 9:
                                                mtPriceDes = string.Format("{0}", "mtSellPrice");
                                                SpecialPriceValue = double.Parse(Table[mtPriceDes].ToString());
                                                break;
                                            case 10:
                                                mtPriceDes = string.Format("{0}", "mtLastSellPrice");
                                                SpecialPriceValue = double.Parse(Table[mtPriceDes].ToString());
                                                break;
                                            case 11:
                                                mtPriceDes = string.Format("{0}", "mtLastPurchasePrice");
                                                SpecialPriceValue = double.Parse(Table[mtPriceDes].ToString());
                                                break;
                                            case 12:

                                                mtPriceDes = string.Format("{0}", "mtAvgCostPrice");
                                                SpecialPriceValue = double.Parse(Table[mtPriceDes].ToString());
                                                break;
                                            case 13:
                                                break;
                                            case 14:
                                                mtPriceDes = string.Format("{0}", "mtAvgCostPrice");
                                                SpecialPriceValue = double.Parse(Table[mtPriceDes].ToString());
                                                break;
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.LogError("mnrPrcAPIExportData SpecialPrice proc " + ex.Message);
                                    }
                                   
                                }
                             

                                // Vertex_UPC and Vertex_Model are read in every run type,
                                // including quantity runs.
                                Productrec.Upc = Table["Vertex_UPC"].ToString() ?? string.Empty;
                                Productrec.Model = Table["Vertex_Model"].ToString() ?? string.Empty;
                                string BrandName = "";
                                // Brand is compared with the name of each flattened brand item.
                                BrandName = Table["Brand"].ToString();
                                int brandnameIndex = -1;
                                // ManufactId defaults to Guid.Empty when the brand list is empty
                                // or no brand name matches.
                                Productrec.ManufactId = new Guid();
                                if (brand != null && brand.Count() > 0)
                                {
                                    // The comparison is exact and case-sensitive, and the first
                                    // matching item wins.
                                    brandnameIndex = brand?.FindIndex(item => item != null && 
                                    item["name"].ToString() == BrandName) ?? -1;

                                    if (brandnameIndex != -1)
                                    {
                                        // The matched brand item's parentId is used as the
                                        // manufacturer ID, because GetManufactureAPI flattens the
                                        // item lists of all manufacturers.
                                        Productrec.ManufactId = Guid.Parse(brand[brandnameIndex]["parentId"].ToString());
                                    }
                                }
                                // The dimension columns must be numeric. A DBNull value counts as 0.
                                Productrec.Length = new double?(double.Parse(Table["mtLength"] is DBNull ? "0" : Table["mtLength"].ToString()));
                                Productrec.Width = new double?(double.Parse(Table["mtWidth"] is DBNull ? "0" : Table["mtWidth"].ToString()));
                                Productrec.Height = new double?(double.Parse(Table["mtHeight"] is DBNull ? "0" : Table["mtHeight"].ToString()));
                                Productrec.Weight = new double?(double.Parse(Table["mtWeight"] is DBNull ? "0" : Table["mtWeight"].ToString()));
                                
                                // Starts true and turns false only when a reference match is found
                                // below.
                                bool New_Status = true;
                                string mrt_reference = "";
                               
                                int VertxPrcIndex = -1;
                                // Holds the value of the field chosen by VrtxMatRef, for example a
                                // UPC when VrtxMatRef is 0.
                                mrt_reference = Table["Mat_Reference"].ToString();
                                // Each comparison is exact string equality against the chosen
                                // field of a store product, and the first match is taken.
                                if (VrtxRef == "Upc")
                                {
                                    VertxPrcIndex = VrtxProducts_List?.FindIndex(a => a.upc == mrt_reference) ?? -1;
                                }
                                else if (VrtxRef == "Sku")
                                {
                                    VertxPrcIndex = VrtxProducts_List?.FindIndex(a => a.sku == mrt_reference) ?? -1;
                                }
                                else if (VrtxRef == "Model")
                                {
                                    VertxPrcIndex = VrtxProducts_List?.FindIndex(a => a.model == mrt_reference) ?? -1;
                                }
                                else if (VrtxRef == "Name")
                                {
                                    VertxPrcIndex = VrtxProducts_List?.FindIndex(a => a.name == mrt_reference) ?? -1;
                                }

                                // Description goes into every name item of new and updated
                                // products.
                                string Desc = Table["Description"].ToString() ?? string.Empty;

                            // A row counts as existing when its reference matches the chosen store
                            // field of any store product.
                            if (VertxPrcIndex >= 0)
                                {
                                    New_Status = false;
                                  
                                }
                                if (ExportData.bExpQty == false)
                                {
                                    // New products carry their category and per-language names.
                                    // Existing products get names and an optional special price
                                    // but no category.
                                    if (New_Status == true && ExportData.bNew == true)
                                    {
                                        // Creat mat
                                        Productrec.ListProductCategory.Add(ProductCategoryrec);
                                        // Same language mapping as for groups: one name item per
                                        // language that has a CustomLang entry, with Type 0 taking
                                        // the local name.
                                        foreach (Lang l in LangList)
                                        {
                                            ItemsRec ItemMatrec = new ItemsRec();
                                            for (int i = 0; i < CustomLangList.Count(); i++)
                                            {
                                                if (l.Code == CustomLangList[i].VertexLang)
                                                {
                                                    if (CustomLangList[i].Type == 0)
                                                    {
                                                        ItemMatrec.Name = Name;
                                                    }
                                                    else
                                                    {
                                                        if (LatinName != "")
                                                        {
                                                            ItemMatrec.Name = LatinName;
                                                        }
                                                        else
                                                        {
                                                            ItemMatrec.Name = Name;
                                                        }
                                                    }

                                                    // PartName (from mtSpec) and Description are copied
                                                    // into every name item.
                                                    ItemMatrec.PartName = PartName;
                                                    ItemMatrec.ParentID = Productrec.ID;
                                                    ItemMatrec.LangID = l.ID;
                                                    ItemMatrec.Description = Desc;
                                                    Productrec.ListProductItem.Add(ItemMatrec);
                                                    break;
                                                }
                                            }
                                        }
                                    
                                        ProductList.Add(Productrec);
                                    }
                                    // Rows that fit neither branch are not queued at all, such as
                                    // a new product in an update-only run or an existing product
                                    // in a create-only run.
                                    if (New_Status == false && ExportData.bUpdate == true)
                                    {
                                        // update mat
                                        foreach (Lang l in LangList)
                                        {
                                            ItemsRec ItemMatrec = new ItemsRec();
                                            for (int i = 0; i < CustomLangList.Count(); i++)
                                            {
                                                if (l.Code == CustomLangList[i].VertexLang)
                                                {
                                                    if (CustomLangList[i].Type == 0)
                                                    {
                                                        ItemMatrec.Name = Name;
                                                    }
                                                    else
                                                    {
                                                        if (LatinName != "")
                                                        {
                                                            ItemMatrec.Name = LatinName;
                                                        }
                                                        else
                                                        {
                                                            ItemMatrec.Name = Name;
                                                        }
                                                    }

                                                    ItemMatrec.PartName = PartName;
                                                    ItemMatrec.ParentID = Productrec.ID;
                                                    ItemMatrec.LangID = l.ID;
                                                    ItemMatrec.Description = Desc;
                                                    Productrec.ListProductItem.Add(ItemMatrec);
                                                    break;
                                                }
                                            }
                                        }

                                        // The special price runs from today to SpecialPriceDate.
                                        // Parts are not zero-padded, so month 3 is written as "3",
                                        // not "03".
                                        if (SpecialPriceValue > 0)
                                        {
                                            // One special-price record per updated product, tied
                                            // to it by ParentId.
                                            MwsproductSpecial SpecialDatarec = new MwsproductSpecial();
                                            SpecialDatarec.ParentId = Productrec.ID;
                                            SpecialDatarec.Price = SpecialPriceValue;
                                            SpecialDatarec.StartDate = System.DateTime.Now.Year + "-" + System.DateTime.Now.Month + "-" + System.DateTime.Now.Day;
                                            SpecialDatarec.EndDate = SettingData.SpecialPriceDate.Year + "-" + SettingData.SpecialPriceDate.Month + "-" + SettingData.SpecialPriceDate.Day;
                                            Productrec.ListProductSpecial.Add(SpecialDatarec);
                                        }

                                        // FieldName and FieldValue tell the store which product
                                        // field identifies the record being updated.
                                        Productrec.FieldName = VrtxRef;
                                        Productrec.FieldValue = mrt_reference;

                                        ServiceProductList.Add(Productrec);
                                    }
                                }
                                else
                                {
                                    // Quantities are sent only for products that already exist in
                                    // the store. New products are not created in a quantity run.
                                    if (ExportData.bExpQty == true && New_Status == false)
                                    {
                                        // update qty
                                        UpdateQty Qtyrec = new UpdateQty();
                                        // Each quantity record carries the SQL ID plus the
                                        // matching field and value, and starts with this row's
                                        // store entry.
                                        Qtyrec.ID = Productrec.ID;
                                        Qtyrec.FieldName = VrtxRef;
                                        Qtyrec.FieldValue = mrt_reference;                                     
                                        Qtyrec.StoreList.Add(ProductStorerec);
                                        ListUpdateqty.Add(Qtyrec);
                                    }
                                }
                                if (ExportData.bExpQty == true)
                                {
                                    // Quantity updates, creates and updates are each posted in
                                    // batches of 100. Any remainder is sent after the loop.
                                    if (ListUpdateqty.Count() == 100)
                                    {
                                        // UpdateProductsQty serializes the list before it returns,
                                        // so clearing afterwards does not alter the batch that was
                                        // sent.
                                        await UpdateProductsQty(ListUpdateqty);
                                        ListUpdateqty.Clear();
                                    }
                                }
                                else
                                {
                                    if (ProductList.Count() == 100)
                                    {
                                        await CreateProductsAPI(ProductList);
                                        ProductList.Clear();

                                    }
                                    if (ServiceProductList.Count() == 100)
                                    {
                                        await UpdateProductsAPI(ServiceProductList);
                                        ServiceProductList.Clear();
                                    }
                                }

                            }
                            #endregion
                            // Remainders are flushed in a fixed order: creates, then updates, then
                            // variants, then quantities.
                            if (ProductList.Count() > 0)
                            {
                                await CreateProductsAPI(ProductList);
                                ProductList.Clear();

                            }
                            if (ServiceProductList.Count() > 0)
                            {
                                await UpdateProductsAPI(ServiceProductList);
                                ServiceProductList.Clear();
                            }
                            if (UpdateProductVarList.Count() > 0)
                            {
                                await UpdateProductsVarAPI(UpdateProductVarList);
                                UpdateProductVarList.Clear();
                            }
                            if (ListUpdateqty.Count() > 0)
                            {
                                await UpdateProductsQty(ListUpdateqty);
                                ListUpdateqty.Clear();
                            }
                            // IsMatSyncSuccess is overwritten by every create, update and quantity
                            // call, so it reports the last call made. The material sync date (slot
                            // 1) moves forward only if that last call and every one before it
                            // succeeded.
                            if (IsMatSyncSuccess == true && !IsSyncFailed)
                            {
                                _logger.LogInformation("LOG all material is sended successfully");
                                VertexIntServiceQuery.Update_Setting_SyncDate(1, now);
                            }
                            else if (MatFound == true)
                            {
                                _logger.LogInformation("faild to send all material");
                            }
                            }
                            catch (Exception ex)
                            {
                                // A row error ends the material loop. Batches already posted stay
                                // posted, the queued remainders are not flushed, and the slot 1
                                // stamp is skipped.
                                _logger.LogError("mnrPrcAPIExportData proc get material error" + ex.Message);
                            }
                        }
                        #endregion

                        #region "Add Images"
                        // Images are skipped in quantity runs. NextResult is called first to move
                        // past the materials result set.
                        if (ExportData.bExpImage == true && ExportData.bExpQty != true)
                        {
                            try
                            {
                                bool IsFound = false;
                                Table.NextResult();
                                BufferRec Bufferobj;
                                // Counts the bytes buffered for the current upload and restarts at
                                // 0 after each flush.
                                long Filesize = 0;
                                ImagesList.Clear();
                               
                                // Starts as Guid.Empty, so the first row always opens a new
                                // ImagesRec unless its ParentID is itself Guid.Empty.
                                Guid Uid = System.Guid.Empty;

                                Guid MatID = System.Guid.Empty;

                                ImagesRec ImagesObj;
                                ImagesObj = null;
                                Bufferobj = null;
                                // This placeholder has an empty buffer, so the first product
                                // change replaces it without an upload.
                                ImagesObj = new ImagesRec();
                               
                                while (Table.Read())
                                {
                                    IsFound = true;
                                    
                                    Bufferobj = new BufferRec();
                                    // ParentID must parse as a Guid; a failure ends the image pass
                                    // through the catch below.
                                    MatID = Guid.Parse(Table["ParentID"].ToString());
                                    // Rows arrive grouped by ParentID. A change of ParentID closes
                                    // the previous product's buffer and uploads it before a new
                                    // ImagesRec is started. This only works if the procedure
                                    // returns the rows sorted by product.
                                    if (Uid != MatID)
                                    {
                                        if (ImagesObj?.BufferList.Count > 0)
                                        {
                                            await UploadImagesAsyncApi(ImagesObj);
                                            Filesize = 0;
                                          
                                            ImagesObj.BufferList.Clear();
                                        }
                                        
                                        ImagesObj = new ImagesRec();
                                        ImagesObj.ParentId = MatID;
                                        // Every upload from this method sends Type and OpType as
                                        // 0.
                                        ImagesObj.Type = 0;
                                        ImagesObj.OpType = 0;
                                    }
                                    // Picture must hold binary data. A NULL value cannot be cast
                                    // to byte[] and ends the image pass.
                                    Bufferobj.Buffer = (byte[])Table["Picture"];
                                    // ImageType is read per row, so the extension below follows
                                    // the current row's type.
                                    ImagesObj.ImageType = int.Parse(Table["ImageType"].ToString());
                                    // The image is tied to its product through the same reference
                                    // field and value used for matching materials.
                                    ImagesObj.FldName = VrtxRef;
                                    ImagesObj.FldValue = Table["Mat_Reference"].ToString();
                                    Bufferobj.FileName = Table["Notes"].ToString();
                                    // Line breaks are removed so the name is a single line. For
                                    // example, "front\r\n" becomes "front", and then "front.Png"
                                    // for type 4.
                                    Bufferobj.FileName = Bufferobj.FileName.Replace("\r\n", "").Replace("\n", "");
                                    // The extension follows ImageType. Other type values leave the
                                    // file name without an extension.
                                    switch (ImagesObj.ImageType)
                                    {
                                        case 2:
                                            Bufferobj.FileName = Bufferobj.FileName + ".Gif";
                                            break;
                                        case 3:
                                            Bufferobj.FileName = Bufferobj.FileName + ".Jpeg";
                                            break;
                                        case 4:
                                            Bufferobj.FileName = Bufferobj.FileName + ".Png";
                                            break;
                                        case 5:
                                            Bufferobj.FileName = Bufferobj.FileName + ".Tiff";
                                            break;


                                    }
                                    // The size is added before the limit test, so the test sees
                                    // the total including this picture.
                                    Filesize = Filesize + Bufferobj.Buffer.Length;
                                    // 1048576 bytes is 1024 × 1024, so one upload call carries
                                    // about 1 MiB of pictures. For example, pictures of 600 KB and
                                    // 500 KB for the same product give 1,100 KB. Crossing the
                                    // limit flushes what is already buffered, and the new picture
                                    // starts the next upload.
                                    if (Filesize > 1048576)
                                    {
                                        // When the limit is crossed, the buffered pictures are
                                        // uploaded first. The picture that crossed the limit is
                                        // then added to the emptied buffer, so one picture larger
                                        // than 1 MiB still travels alone in its own call.
                                        if (ImagesObj?.BufferList.Count > 0)
                                        {
                                          
                                            await UploadImagesAsyncApi(ImagesObj);
                                            Filesize = 0;
                                           
                                            ImagesObj?.BufferList.Clear();
                                        }
                                        // Above the limit, the picture is added without the
                                        // duplicate-name check used below.
                                        ImagesObj?.BufferList.Add(Bufferobj);
                                    }
                                    else
                                    {
                                       
                                        // Below the limit, a second picture with the same file
                                        // name for the same product is dropped. Only the first row
                                        // per name is sent.
                                        if (ImagesObj.BufferList?.FindIndex(a => a.FileName == Bufferobj.FileName) == -1)
                                        {
                                            ImagesObj.BufferList.Add(Bufferobj);
                                        }

                                    }
                                    // Uid tracks the product of the previous row so the next row
                                    // can detect a product change.
                                    Uid = ImagesObj.ParentId;
                                }
                              


                                // This uploads the last product's remaining pictures, which the
                                // loop never flushes because no further ParentID change follows
                                // them.
                                if (ImagesObj.BufferList.Count() > 0)
                                {
                                    await UploadImagesAsyncApi(ImagesObj);
                                  
                                    ImagesObj.BufferList.Clear();
                                }
                                // IsImgSyncSuccess reflects only the most recent upload call, so
                                // the image sync date moves forward whenever the last batch
                                // succeeded.
                                if (IsImgSyncSuccess == true)
                                {
                                    _logger.LogInformation("log all image is sended successfully");
                                    // Slot 2 receives the same now stamp as the other sections.
                                    VertexIntServiceQuery.Update_Setting_SyncDate(2, now);
                                }
                                else if (IsFound == true)
                                {
                                    _logger.LogInformation("faild to send all image");
                                }
                            }
                            catch (Exception ex)
                            {
                                // An image-row error stops the pass. Products already uploaded
                                // stay uploaded, and the slot 2 stamp is skipped.
                                _logger.LogError("mnrPrcAPIExportData image proc get image error" + ex.Message);
                            }
                        }
                        #endregion
                    }
             
            }
            catch (Exception ex)
            {
                // Errors outside the section catches end here, such as ExecuteReader failing or
                // the parameters being rejected.
                _logger.LogError("mnrPrcAPIExportData proc error " + ex.Message);
            }
            // The method returns true whenever it gets past the early null checks, even if a
            // section logged an error. Callers have to rely on the static success flags and logs
            // for the real outcome.
            result = true;
            return result;
        }

        // Check if category Sync object Is Exist  these API
        public static async Task<bool> CategoryByNameIsExistAPI(string LangId, string GrpName)
        {
            // Stays false unless a successful response parses as true.
            bool IsCategoryFound = false;
            try
            {
                string IntegDomain = SettingData.BaseDomain;

                IntegDomain = IntegDomain + "/integration/api/v1/" + "Category/CategoryByNameIsExist";
                // The name and language go into the path unescaped by this code. Characters such
                // as '/' in a group name change the path.
                IntegDomain =   IntegDomain + "/" + GrpName;
                // For example, a group named Sweets and language 2 give the path
                // Category/CategoryByNameIsExist/Sweets/2.
                IntegDomain = IntegDomain + "/" +LangId;

                string body = "";


                using (HttpClient Client = new HttpClient())
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };

                    
                    Client.BaseAddress = new Uri(IntegDomain);
                    Client.Timeout = TimeSpan.FromMinutes(30);

                    StringContent content = new StringContent(body, Encoding.UTF8, "application/json");
                    Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + SettingData.Token);
                    Client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                    HttpResponseMessage response =await Client.GetAsync(IntegDomain);
                    if (response.IsSuccessStatusCode)
                    {
                        // A success body must be the JSON literal true or false. Any other text
                        // throws and is logged by the catch, giving false.
                        IsCategoryFound = JsonConvert.DeserializeObject<bool>(await response.Content.ReadAsStringAsync());
                      
                    }
                    else
                    {
                        _logger.LogError(IntegDomain + "  " + response.StatusCode.ToString() + "API not OK response    " + response.Content?.ToString());
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("Category/CategoryByNameIsExistAPI  " + ex.Message);
                // Failures return false, which callers cannot tell apart from "category not
                // found".
                return IsCategoryFound;
            }
            return IsCategoryFound;
        }

        // Check if Sync Category  these API
        public static async Task<List<VertxCategory>> GetAllCategoryAPI(string LangID)
        {
            // The cache is cleared before the try block, so a failed call leaves the static list
            // empty and returns null.
            VertxCategoryList.Clear();
            try
            {

               // The language ID follows the trailing slash, so ID 1 gives
               // Category/GetAllCategory/1.
               string Domain = SettingData.BaseDomain + "/integration/api/v1/" + "Category/GetAllCategory/";
                Domain = Domain + LangID;

                using (HttpClient Client = new HttpClient())
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };

                    string body = "";
                
                    Client.BaseAddress = new Uri(Domain);

                    StringContent content = new StringContent(body, Encoding.UTF8, "application/json");
                    Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + SettingData.Token);

                    Client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                    HttpResponseMessage response = await Client.GetAsync(Domain);
                    if (response.IsSuccessStatusCode)
                    {
                        // On success the static cache is replaced, and both export sections rely
                        // on this list for name matching.
                        VertxCategoryList = JsonConvert.DeserializeObject<List<VertxCategory>>(await response.Content.ReadAsStringAsync());
                       
                    }
                    else
                    {
                        _logger.LogError(Domain + "  " + response.StatusCode.ToString() + "API not OK response    " + response.Content?.ToString());
                        return null;
                    }
                }

            }
            catch (Exception ex)
            {

                _logger.LogError("Category/GetAllCategory  " + ex.Message);
                return null;
            }
            return VertxCategoryList;

        }

        //Vertex create category API
        public static async Task<bool> CreatCatsAPI(List<VrtxCategoryRec> VrtxCategoryBody_List)
        {
           

            try
            {
                string Domain = SettingData.BaseDomain + "/integration/api/v1/" + "Category/CreateCategories";
                // The whole batch is posted as one JSON array, at most 10 categories when called
                // from the export.
                string Body = JsonConvert.SerializeObject(VrtxCategoryBody_List);
             
                using (HttpClient Client = new HttpClient())
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };
                    Client.BaseAddress = new Uri(Domain);
                    Client.Timeout = TimeSpan.FromMinutes(30);

                    StringContent content = new StringContent(Body, Encoding.UTF8, "application/json");
                    Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + SettingData.Token);
                    Client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                    HttpResponseMessage response = await Client.PostAsync(Domain, content);
                    string contents = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        // Success and failure are reported only through IsGrpSyncSuccess and
                        // IsSyncFailed. The return value is always true.
                        IsGrpSyncSuccess = false;
                        IsSyncFailed = true;
                        _logger.LogError(Domain + "  " + Body + "  " + response.StatusCode.ToString() + "API not OK response    " + response.Content?.ToString());
                    }
                    else
                    {
                        IsGrpSyncSuccess = true;
                       
                    }
                }


            }
            catch (Exception ex)
            {
                // An exception sets IsSyncFailed but leaves IsGrpSyncSuccess as it was.
                IsSyncFailed = true;
                _logger.LogError("CreateCategories api " + ex.Message);
            }
            return true;

        }

        //Vertex get store API
        public static async Task<List<StoreRec>> GetStoreAPI(ExportData ExportData)
        {



            // The static cache is emptied before the call, so a failure leaves it empty while
            // returning null.
            StoreList.Clear();
            StoreFilterResult Storetempobj = new StoreFilterResult();
            try
            {
                string Domain = SettingData.BaseDomain;

                Domain = Domain + "/integration/api/v1/" + "Store/GetByFilter";

                List<Condition> ls_Str_Condition = new List<Condition>();

                var conditionobj = new Condition();
                // The "Not equal to" condition against a single space is the filter used to list
                // all stores.
                conditionobj.PropertyId = "Mwsstoreitem[Name]";
                    conditionobj.Operation = "Not equal to";
                conditionobj.Value = " ";
                ls_Str_Condition.Add(conditionobj);

                // The conditions are serialized to a JSON array, then form-encoded into the
                // Conditions query parameter next to an empty Sorting array.
                string Str_Condition = JsonConvert.SerializeObject(ls_Str_Condition);

                FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
                 {
                new KeyValuePair<string, string>("Conditions", Str_Condition),
                   new KeyValuePair<string, string>("Sorting", "[]"),


            });

                var Plaintext = await content.ReadAsStringAsync();
                Domain = Domain + "?" + Plaintext;


                using (HttpClient Client = new HttpClient())
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };

                    Client.BaseAddress = new Uri(Domain);
                    Client.Timeout = TimeSpan.FromMinutes(30);

                    Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + SettingData.Token);
                    Client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                    HttpResponseMessage response = await Client.GetAsync(Domain);
                    var responseBody = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        // Each store in Data carries an ItemList whose entries supply the Name and
                        // ID that the export matches against VertexStoreName.
                        Storetempobj = JsonConvert.DeserializeObject<StoreFilterResult>(responseBody);
                        // The stores are taken from the Data member of the response envelope.
                        StoreList = Storetempobj.Data;
                
                    }
                    else
                    {
                        _logger.LogError(Domain + "  " + response.StatusCode.ToString() + "API not OK response    " + response.Content?.ToString());
                        return null;
                    }
                }


            }
            catch (Exception ex)
            {
                _logger.LogError("Store/GetByFilter " + ex.Message);
                return null;
            }
            return StoreList;
        }

        //Vertex get manufacture API
        public static async Task<List<Newtonsoft.Json.Linq.JToken>> GetManufactureAPI()
        {
            
            try
            {
                string Domain = SettingData.BaseDomain;

                Domain = Domain + "/integration/api/v1/" + "Manufacture/GetByFilter";

                List<Condition> ls_Str_Condition = new List<Condition>();
                var conditionobj = new Condition();
                conditionobj.PropertyId = "name";
                // The name "Equal to" condition against an empty value is the filter sent to fetch
                // the manufacturers.
                conditionobj.Operation = "Equal to";
                conditionobj.Value = "";

                ls_Str_Condition.Add(conditionobj);
                // Built the same way as the store filter: JSON conditions inside a form-encoded
                // query.
                string Str_Condition = JsonConvert.SerializeObject(ls_Str_Condition);

                FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
                 {
                new KeyValuePair<string, string>("Conditions", Str_Condition),
                   new KeyValuePair<string, string>("Sorting", "[]"),


            });

                var Plaintext = await content.ReadAsStringAsync();
                Domain = Domain + "?" + Plaintext;


                using (HttpClient Client = new HttpClient())
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };
                    string body="";
                    Client.BaseAddress = new Uri(Domain);

                    StringContent content1 = new StringContent(body, Encoding.UTF8, "application/json");
                    Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + SettingData.Token);
                    Client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                    HttpResponseMessage response = await Client.GetAsync(Domain);
                    var responseBody = await response.Content.ReadAsStringAsync();
                    List<JToken> Brand_list = new List<JToken>();
                    if (response.IsSuccessStatusCode)
                    {
                        // The body must be a JSON object with a data member. Without one, the loop
                        // throws and the catch returns null.
                        var obj = JObject.Parse(responseBody);
                        // Each manufacturer's manufacturerItemList array is merged into one flat
                        // list. Entries without an array are skipped.
                        foreach (var Manufacturer in obj["data"])
                        {
                        JToken ManufacturerItemList = Manufacturer["manufacturerItemList"];
                        if (ManufacturerItemList != null && ManufacturerItemList.Type == JTokenType.Array)
                        {
                                // Each brand item is kept as a JToken, and the export reads it by
                                // its name and parentId members.
                                Brand_list.AddRange(ManufacturerItemList);
                        }
                    
                        }
                    // An empty list means success with no brands, and null means the call failed.
                    // Both leave ManufactId empty.
                    return Brand_list;

                     }
                    else
                    {
                        _logger.LogError(Domain + "  " + response.StatusCode.ToString() + "API not OK response    " + responseBody);
                        return null;
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError("Manufacture/GetByFilter  " + ex.Message);
                return null;
            }
         
        }

        //Vertex get product API
        public static async Task<List<VrtxProduct>> GetAllProducts(string LangID)
        {
            
            VrtxProductList.Clear();
            try
            {

                string Domain = SettingData.BaseDomain + "/integration/api/v1/" + "Product/GetAllProducts/";
                // Same path pattern as for categories: the language ID follows the trailing slash.
                Domain = Domain + LangID;

                using (HttpClient Client = new HttpClient())
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };

                    string body = "";
        

                    Client.BaseAddress = new Uri(Domain);

                    StringContent content = new StringContent(body, Encoding.UTF8, "application/json");
                    Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + SettingData.Token);
                    Client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                    HttpResponseMessage response = await Client.GetAsync(Domain);
                    if (response.IsSuccessStatusCode)
                    {
                        // The export compares each product's upc, sku, model or name with
                        // Mat_Reference.
                        VrtxProductList = JsonConvert.DeserializeObject<List<VrtxProduct>>(await response.Content.ReadAsStringAsync());
                    
                    }
                    else
                    {
                        _logger.LogError(Domain + "  " + response.StatusCode.ToString() + "API not OK response    " + response.Content?.ToString());
                        return null;
                    }
                }

            }
            catch (Exception ex)
            {

                _logger.LogError("Product/GetAllProducts  " + ex.Message);
                return null;
            }
            return VrtxProductList;

        }

        //Vertex update product qty API
        public static async Task<bool> UpdateProductsQty(List<UpdateQty> UpdateQty_List)
        {
            string Body = "";
            try
            {
                string Domain = SettingData.BaseDomain;

                Domain += "/integration/api/v1/" + "Product/UpdateProductsQty";
                // The batch of up to 100 quantity records is posted as one JSON array.
                Body = JsonConvert.SerializeObject(UpdateQty_List);
                using (HttpClient Client = new HttpClient())
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };

                    Client.BaseAddress = new Uri(Domain);
                    Client.Timeout = TimeSpan.FromMinutes(30);

                    StringContent content = new StringContent(Body, Encoding.UTF8, "application/json");
                    Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + SettingData.Token);
                    Client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                    HttpResponseMessage response = await Client.PostAsync(Domain, content);
                    string contents = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        IsMatSyncSuccess = false;
                        IsSyncFailed = true;
                        _logger.LogError(Domain + "  " + Body + "  " + response.StatusCode.ToString() + "API not OK response    " + response.Content?.ToString());
                    }
                    else
                    {
                        IsMatSyncSuccess = true;
                      
                    }
                }


            }
            catch (Exception ex)
            {
                // An exception only sets IsSyncFailed; IsMatSyncSuccess keeps its previous value.
                IsSyncFailed = true;
                _logger.LogError("Product/UpdateProductsQty  api catch error"+ ex.Message);
            }
            // Always returns true; callers in this file do not use the return value.
            return true;

        }

        //Vertex create product API
        public static async Task<bool> CreateProductsAPI(List<VrtxProductRec> AddProductList)
        {
           

            try
            {
                string Domain = SettingData.BaseDomain + "/integration/api/v1/" + "Product/CreateProducts";
                // Body is the serialized request and body is the response text; the two names
                // differ only in case.
                string Body = JsonConvert.SerializeObject(AddProductList);
                string body = "";

                    using (HttpClient Client = new HttpClient())
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };

                    Client.BaseAddress = new Uri(Domain);
                    Client.Timeout = TimeSpan.FromMinutes(30);

                    StringContent content = new StringContent(Body, Encoding.UTF8, "application/json");
                    Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + SettingData.Token);
                    Client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                    HttpResponseMessage response = await Client.PostAsync(Domain, content);
                    body = await response.Content.ReadAsStringAsync();


                    if (!response.IsSuccessStatusCode)
                    {
                        IsMatSyncSuccess = false;
                        IsSyncFailed = true;
                        _logger.LogError(Domain + "  " + Body + "  " + response.StatusCode.ToString() + "API not OK response    " + response.Content?.ToString());
                    }
                    else
                    {
                        // A success body that is not a JSON object throws here. The catch below
                        // then logs it and counts the call as failed.
                        string formattedJson = JsonConvert.SerializeObject(JObject.Parse(body), Formatting.Indented);
                        // The pretty-printed response is logged at information level for each
                        // created batch.
                        _logger.LogInformation("CreateProducts: " + formattedJson);
                        IsMatSyncSuccess = true;
                       
                    }
                }


            }
            catch (Exception ex)
            {
                IsSyncFailed = true;
                _logger.LogError("CreateProducts api catch error " + ex.Message);
            }
            return true;

        }

        // Vertex get Vat Class API
        public static async Task<Guid> GetVatClassAPI()
        {
            Guid VatClassID = Guid.Empty;
            VatClassFilterResult Tempobj=new VatClassFilterResult();
            try
            {
                string Domain = SettingData.BaseDomain;

                Domain =Domain + "/integration/api/v1/" + "VatClass/GetByFilter";

                List<Condition> ls_Str_Condition = new List<Condition>();

                // A single condition filters by Title equal to VatType.
                var conditionobj = new Condition();
                conditionobj.PropertyId = "Title";
                conditionobj.Operation = "Equal to"; 
                conditionobj.Value = SettingData.VatType.ToString();
                ls_Str_Condition.Add(conditionobj);

                string Str_Condition = JsonConvert.SerializeObject(ls_Str_Condition);

                FormUrlEncodedContent content = new FormUrlEncodedContent(new[]
                {
                new KeyValuePair<string, string>("Conditions", Str_Condition),
                   new KeyValuePair<string, string>("Sorting", "[]"),

            });

                var Plaintext = await content.ReadAsStringAsync();
                Domain = Domain + "?" + Plaintext;


                using (HttpClient Client = new HttpClient())
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };

                    string body = "";
                    Client.BaseAddress = new Uri(Domain);

                    StringContent content1 = new StringContent(body, Encoding.UTF8, "application/json");
                    Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + SettingData.Token);
                    Client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true }; 
                    HttpResponseMessage response = await Client.GetAsync(Domain);
               
                    var responseBody = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        // The Data member of the envelope lists the VAT classes the server
                        // returned for the filter.
                        Tempobj = JsonConvert.DeserializeObject<VatClassFilterResult>(responseBody);

                        // The title is matched again on the client side, and the first exact match
                        // supplies the ID. No match returns Guid.Empty.
                        if (Tempobj != null && Tempobj.Data.Count() > 0)
                        {
                            int VatClassIndex = -1;

                            VatClassIndex = Tempobj.Data?.FindIndex(a => a.Title == SettingData.VatType) ?? -1;
                            if (VatClassIndex != -1)
                            {
                                VatClassID = Tempobj.Data[VatClassIndex].ID;

                            }

                        }
                    }
                    else
                    {
                        _logger.LogError(Domain + "  " + response.StatusCode.ToString() + "API not OK response    " + response.Content?.ToString());
                        return Guid.Empty;
                    }


                }

            }
            catch (Exception ex)
            {
                _logger.LogError("VatClass/GetByFilter  " + ex.Message);
                return Guid.Empty;
            }
            // Returns Guid.Empty when nothing matched, the same value as a failure.
            return VatClassID;
        }

         // Vertex get StockStatus ID API
        public static async Task<string> GetStockStatusIdAPI(string LangID)
        {
           // Stays empty when the request throws, so the empty string is the failure result.
           string JsonData="";
            try
            {
                // This call goes through the gateway path and the shared Api helper rather than
                // the integration API used elsewhere.
                string IntegDomain = SettingData.BaseDomain + "/api/Gateway/GetStockStatusIdByName";
                string body = "";
                // The body is built by concatenation with single-quoted keys and values, and the
                // language ID is inserted as is.
                body = body + "{'langId': '" + LangID + "', ";
                body += "'name': 'غير متوفر'}";

                JsonData = await api1.ApiRequest(_logger, IntegDomain, SettingData.Token, body, 1);
                // All double quotes are stripped so the returned JSON string value can be used as
                // a bare ID.
                JsonData = JsonData.Replace("\"", "");

            }
            catch (Exception ex)
            {
                _logger.LogError("GetStockStatusIdByName " + ex.Message);
            }
            return JsonData;
        }

        //Vertex update product API
        public static async Task<bool> UpdateProductsAPI(List<VrtxProductRec> UpdateProductList)
        {
           
            try
            {
                string Domain = SettingData.BaseDomain;
                Domain = Domain +  "/integration/api/v1/" + "Product/UpdateProducts";
                string Body = "";
                 
                    // The list of up to 100 existing products, each carrying FieldName and
                    // FieldValue, is posted as one JSON array.
                    Body = Body + JsonConvert.SerializeObject(UpdateProductList);
                string body="";

                    using (HttpClient Client = new HttpClient())
                    {
                        ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                        {
                            return sslPolicyErrors == SslPolicyErrors.None;
                        };

                        Client.BaseAddress = new Uri(Domain);
                        Client.Timeout = TimeSpan.FromMinutes(30);

                        StringContent content = new StringContent(Body, Encoding.UTF8, "application/json");
                        Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + SettingData.Token);
                        Client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                        HttpResponseMessage response = await Client.PostAsync(Domain, content);
                        body = await response.Content.ReadAsStringAsync();


                if (!response.IsSuccessStatusCode)
                        {
                            IsMatSyncSuccess = false;
                            IsSyncFailed = true;
                            _logger.LogError(Domain + "  " + Body + "  " + response.StatusCode.ToString() + "API not OK response    " + response.Content?.ToString());
                        }
                        else
                        {
                    // IsMatSyncSuccess is set only after the response body parses as a JSON
                    // object, as in CreateProductsAPI.
                    string formattedJson = JsonConvert.SerializeObject(JObject.Parse(body), Formatting.Indented);
                    _logger.LogInformation("UpdateProducts: " + formattedJson);
                    IsMatSyncSuccess = true;
                           
                        }
                     }


            }
            catch (Exception ex)
            {
                IsSyncFailed = true;
                _logger.LogError("UpdateProducts " + ex.Message);
            }
            return true;

        }

        //Vertex update product var API
        public static async Task<bool> UpdateProductsVarAPI(List<UpdateProductVar> ServiceProductList)
        {
           

            try
            {
                string Domain = SettingData.BaseDomain;

                Domain =Domain +  "/integration/api/v1/" + "Product/UpdateProductsVar";
                // The list is posted as one JSON array.
                string Body = JsonConvert.SerializeObject(ServiceProductList);
         
                    using (HttpClient Client = new HttpClient())
                    {
                        ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                        {
                            return sslPolicyErrors == SslPolicyErrors.None;
                        };

                        Client.BaseAddress = new Uri(Domain);
                        Client.Timeout = TimeSpan.FromMinutes(30);

                        StringContent content = new StringContent(Body, Encoding.UTF8, "application/json");
                        Client.DefaultRequestHeaders.Add("Authorization", "Bearer " + SettingData.Token);
                        Client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                        HttpResponseMessage response = await Client.PostAsync(Domain, content);
                        string contents = await response.Content.ReadAsStringAsync();


                        // Failures here are only logged and leave IsMatSyncSuccess unchanged.
                        if (!response.IsSuccessStatusCode)
                        {
                            
                            _logger.LogError(Domain + "  " + Body + "  " + response.StatusCode.ToString() + "API not OK response    " + response.Content?.ToString());
                        }
                    }


            }
            catch (Exception ex)
            {
                // Exceptions are only logged; neither IsMatSyncSuccess nor IsSyncFailed changes.
                _logger.LogError("UpdateProductsVar " + ex.Message);
            }
            return true;

        }

        // Upload Images API
        public static async Task UploadImagesAsyncApi(ImagesRec ImagesObj)
        {
            // Domain is built before the try, so an unset SettingData throws from this line to the
            // caller instead of being logged.
            string Domain = SettingData.BaseDomain + "/integration/api/v1/" + "Image/AddImages";
            string FileName = "";
            try
            {
                // No BaseAddress is set; PostAsync below receives the full URL.
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromMinutes(30);
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + SettingData.Token);
                    client.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
                    using (var content = new MultipartFormDataContent())
                    {

                        // The matching field and its value are sent as form fields next to the
                        // files, taken from the export's VrtxRef and Mat_Reference.
                        content.Add(new StringContent(ImagesObj.FldName), "FldName");
                        content.Add(new StringContent(ImagesObj.FldValue), "FldValue");
                        content.Add(new StringContent(ImagesObj.Type.ToString()), "Type");
                        content.Add(new StringContent(ImagesObj.OpType.ToString()), "OpType");


                            foreach (BufferRec BufferObj in ImagesObj.BufferList)
                        {
                            // Each picture is sent as one "Files" part under its file name. An
                            // empty name becomes "1" so the part still has a file name.
                            var fileContent = new StreamContent(new System.IO.MemoryStream(BufferObj.Buffer));

                            if (string.IsNullOrEmpty(BufferObj.FileName))
                            {
                                // This changes the BufferRec itself, so the name stays "1" after
                                // the call.
                                BufferObj.FileName = "1";
                            }
                            content.Add(fileContent, "Files", BufferObj.FileName);
                            // Keeps the last part's name, which is the name the log lines below
                            // report.
                            FileName = BufferObj.FileName;
                                _logger.LogInformation("image name  " + FileName);
                            }
                        HttpResponseMessage response = await client.PostAsync(Domain, content);
                        string contents = await response.Content.ReadAsStringAsync();
                        // IsImgSyncSuccess is overwritten by every upload call, so it ends up
                        // holding the result of the last one.
                        if (!response.IsSuccessStatusCode)
                        {
                                _logger.LogError("FileName  " + FileName);
                                IsImgSyncSuccess = false;
                                _logger.LogError(Domain + "  " + response.StatusCode.ToString() + "API not OK response    IMAGE NAME " + FileName + "   "+ contents + response?.ToString());
                            return;
                        }
                        else
                        {
                                 _logger.LogInformation("image name  " + FileName +  "تم اضافاتها بنجاح");
                            IsImgSyncSuccess = true;
                            return;

                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // An exception is logged with the field name, and IsImgSyncSuccess keeps its
                // previous value.
                _logger.LogError(Domain + ImagesObj.FldName + " IMAGE API " + ex.Message);
            }
            return;
        }
        #endregion

      

    }
}
