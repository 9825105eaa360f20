/*
 * Fetches two lists from a local HTTP API through the shared WindowsServiceTest.Apis helper and
 * turns each JSON reply into view models with Json.NET. Both methods append a path to BaseURL,
 * pass no token and no body with method code 0, and log failures through the logger the caller
 * passes in.
 */
using MDSIntegration.Models;
using MDSIntegration.ViewModels;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using WindowsServiceTest;

namespace MDSIntServiceApi
{
    public class MDSServiceApi
    {
        #region Global Data
        /// <summary>
        /// Fixed to a localhost address; each method appends its own path segment, e.g. /MdsToMnr.
        /// </summary>
        string BaseURL = "https://localhost:44359/api/data";

        /// <summary>
        /// Static, so every MDSServiceApi instance shares one Apis object.
        /// </summary>
        public static WindowsServiceTest.Apis api1 = new WindowsServiceTest.Apis();

        #endregion

        #region Constructor
        public MDSServiceApi()
        {

        }
        #endregion

        #region Methods
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<MdsToMnrViewModel>> MdsToMnr(ILogger _logger)
        {
            try
            {
                string baseUrl = BaseURL + "/MdsToMnr";
                
                System.Collections.Generic.List<MdsToMnrViewModel> MdsToMnrList = new System.Collections.Generic.List<MdsToMnrViewModel>();

                MdsToMnrList.Clear();

                int Method = 0;

                string Response = await api1.ApiRequest(_logger,baseUrl, "", "", Method);

                MdsToMnrList = JsonConvert.DeserializeObject<System.Collections.Generic.List<MdsToMnrViewModel>>(Response);

                return MdsToMnrList;
            }
            catch (System.Exception ex)
            {
                _logger.LogError("MdsToMnr " + ex.Message);
                // Any failure, in the request or in deserializing, yields an empty list instead of
                // null.
                return new System.Collections.Generic.List<MdsToMnrViewModel>();
            }
        }


        public async System.Threading.Tasks.Task<System.Collections.Generic.List<MnrToMdsViewModel>> MnrToMds(ILogger _logger)
        {
            System.Collections.Generic.List<MnrToMdsViewModel> MnrToMdsList = new System.Collections.Generic.List<MnrToMdsViewModel>();

            string baseUrl = BaseURL + "/MnrToMds";
            try
            {
                MnrToMdsList.Clear();
                int Method = 0;

                string Response = await api1.ApiRequest(_logger, baseUrl, "", "", Method);

                MnrToMdsList = JsonConvert.DeserializeObject<System.Collections.Generic.List<MnrToMdsViewModel>>(Response);

                return MnrToMdsList;

            }
            catch (System.Exception ex)
            {
                _logger.LogError("MnrToMds " + ex.Message);
                // The deserialize assignment did not complete, so this returns the empty list
                // created before the try.
                return MnrToMdsList;
            }
        }
        #endregion
    }
}
