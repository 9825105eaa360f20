using ClassLibrary;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SallaIntegration.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace SallaIntServiceApi
{
    /// <summary>
    /// Client of the Salla merchant API. Every call carries the access token of OAuth2TokenDataObj;
    /// the import calls append the full records of each page they list to OrdersDataList.
    /// </summary>
    public class SallaServiceApi
    {
        public static string AccountsURL = "https://accounts.salla.sa/oauth2/token";
        public static string BaseURL = "https://api.salla.dev/admin/v2/";

        public static ILogger _logger;
        public static OAuth2TokenData OAuth2TokenDataObj = new OAuth2TokenData();
        public static SallaOAuth2Client SallaOAuth2Obj = new SallaOAuth2Client();
        /// <summary>
        /// The order statuses (slugs) that are imported; empty means invoices are imported.
        /// </summary>
        public static List<MnrBillStatus> BillStatusList = new List<MnrBillStatus>();
        /// <summary>
        /// The last successful import, 1980-01-01 when there is none.
        /// </summary>
        public static DateTime SuccessImportLastRunTime;
        public static List<OrdersData> OrdersDataList = new List<OrdersData>();
        private static readonly WindowsServiceTest.Apis api = new WindowsServiceTest.Apis();

        /// <summary>
        /// Trades the stored refresh token for a new token pair, kept in OAuth2TokenDataObj.
        /// </summary>
        public static async Task<bool> OAuth2RefreshTokenApiAsync()
        {
            try
            {
                var form = new Dictionary<string, string>
                {
                    ["client_id"] = SallaOAuth2Obj.client_id,
                    ["client_secret"] = SallaOAuth2Obj.client_secret,
                    ["grant_type"] = "refresh_token",
                    ["refresh_token"] = OAuth2TokenDataObj.OAuth2Responseobj.refresh_token,
                    ["redirect_uri"] = SallaOAuth2Obj.redirectUri
                };
                using (var client = new HttpClient())
                using (var response = await client.PostAsync(AccountsURL, new FormUrlEncodedContent(form)))
                {
                    var token = JsonConvert.DeserializeObject<OAuth2Response>(await response.Content.ReadAsStringAsync());
                    if (!response.IsSuccessStatusCode || string.IsNullOrEmpty(token?.access_token))
                    {
                        _logger.LogError("salla refresh token " + token?.error + " " + token?.error_description);
                        return false;
                    }
                    OAuth2TokenDataObj.OAuth2Responseobj = token;
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("salla refresh token " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// One page of the invoices issued from the date on.
        /// </summary>
        public static Task<OrderResponse> GetOrderInvoices(int page, DateTime from)
        {
            return GetPage("orders/invoices", page, from, "");
        }

        /// <summary>
        /// One page of the orders created from the date on whose status is in BillStatusList.
        /// </summary>
        public static Task<OrderResponse> GetOrders(int page, DateTime from)
        {
            return GetPage("orders", page, from, "&status=" + Uri.EscapeDataString(string.Join(",", BillStatusList.Select(s => s.Slug))));
        }

        /// <summary>
        /// Lists one page, then reads each listed record in full into OrdersDataList; null when the
        /// list can't be read.
        /// </summary>
        private static async Task<OrderResponse> GetPage(string path, int page, DateTime from, string filter)
        {
            string token = OAuth2TokenDataObj.OAuth2Responseobj.access_token;
            string json = await api.ApiRequest(_logger, BaseURL + path + "?from_date=" + from.ToString("yyyy-MM-dd") + "&page=" + page + filter, token, "", 0);
            var list = JsonConvert.DeserializeObject<OrderResponse>(json);
            foreach (var record in list?.data ?? new List<OrdersData>())
            {
                var details = JsonConvert.DeserializeObject<OrderResponseGetDetails>(await api.ApiRequest(_logger, BaseURL + path + "/" + record.id, token, "", 0));
                if (details?.data != null)
                    OrdersDataList.Add(details.data);
                else
                    _logger.LogError("salla " + path + "/" + record.id + " not read");
            }
            return list;
        }

        /// <summary>
        /// Sets the quantities of the products with these SKUs.
        /// </summary>
        public static Task<string> UpdateProductsQty(SKUS skus)
        {
            return api.ApiRequest(_logger, BaseURL + "products/quantities/bulkSkus", OAuth2TokenDataObj.OAuth2Responseobj.access_token, JsonConvert.SerializeObject(skus), 1);
        }

        /// <summary>
        /// Sets the price of the product with this SKU; body is {"price": n}.
        /// </summary>
        public static Task<string> UpdateProductsPrice(string sku, string body)
        {
            return api.ApiRequest(_logger, BaseURL + "products/sku/" + Uri.EscapeDataString(sku) + "/price", OAuth2TokenDataObj.OAuth2Responseobj.access_token, body, 1);
        }

        /// <summary>
        /// The app's subscriptions in the store; null when they can't be read.
        /// </summary>
        public static async Task<ApiResponse<SallaSubscription>> Subscriptions()
        {
            string json = await api.ApiRequest(_logger, BaseURL + "apps/" + SallaOAuth2Obj.client_id + "/subscriptions", OAuth2TokenDataObj.OAuth2Responseobj.access_token, "", 0);
            return JsonConvert.DeserializeObject<ApiResponse<SallaSubscription>>(json);
        }
    }
}
