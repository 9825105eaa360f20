/*
 * Runs a scheduled export. ElbeviaWebServiceIntSync reads a history file and the settings in
 * UserInfoObj.SettingInfoList[7] to decide whether the next export is due and inside its time
 * window. If so, it fetches a token when none is held and calls CallPackSync. CallPackSync builds
 * and caches a SQL connection string, checks the database version, asks the database for the
 * subscriber and its folders, runs the export procedure, adds images to the resulting .rar file,
 * and then uploads the .rar files in the out folder through ReadRarFiles. All state is static and
 * shared: _logger, UserInfoObj, ElbeviaWebHistoryFilePath and ConnectionString must be in place
 * before a sync runs, and _lock lets only one sync run at a time. SyncParentOnly, SyncChildsOnly
 * and the three-argument CheckChunk put a list into one named property of MnrToMnrWebDataModel by
 * reflection and post it in slices bounded by MaxRequestSize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using ClassLibrary;
using CommonDll;
using ServiceSetting;
using static ServiceSetting.EfaturaEnums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalvaRex_Integration_Service;
using DorbeRex;

namespace PelteNia

{
    public class PelteNiaSync
    {
        /// <summary>
        /// Writer for the history file. ElbeviaWebServiceIntSync calls its Write with status 0
        /// after a successful export and 2 after a failed one or after an exception.
        /// </summary>
        private  static ServiceSetting.RegKey regKeyobj = new RegKey();
        /// <summary>
        /// Raw text last read from the history file. It only decides whether SynchTimeInfo is
        /// deserialized from it or started fresh.
        /// </summary>
        private static string JsonData = "";
        /// <summary>
        /// Holds the last successful export time read from the history file and is passed back to
        /// the history write after each attempt. It is replaced with an empty instance when the
        /// file is missing, empty, lacks SuccessExportLastRunTime or cannot be read.
        /// </summary>
        private static SynchTimeInfo SynchTimeInfoObj = new SynchTimeInfo();
        private static double _AppVersion;

        public event System.EventHandler ConnectionStringUpdated = (a,e) => {};

        /// <summary>
        /// One-slot semaphore, so only one ElbeviaWebServiceIntSync runs at a time. A second caller
        /// waits at WaitAsync until the first one releases it.
        /// </summary>
        public static SemaphoreSlim _lock = new SemaphoreSlim(1);
        /// <summary>
        /// Upper limit per request for the slicing helpers. In SyncChildsOnly it caps the item
        /// count; in CheckChunk it caps the sum of each parent plus its child count.
        /// </summary>
        public static int MaxRequestSize = 500;
        /// <summary>
        /// Built and cached by CallPackSync the first time it is found empty. Later runs reuse it,
        /// so changed settings only take effect once it is reset to empty.
        /// </summary>
        public static string ConnectionString = "";
        /// <summary>
        /// Shared by every method here and handed on to ElbeviaWebServiceApi and ImageExporter.
        /// Only the constructor assigns it, so an instance must be created before any static method
        /// runs.
        /// </summary>
        public static Microsoft.Extensions.Logging.ILogger _logger;
        /// <summary>
        /// Stores the logger in the shared static field, then reads MaxRequestSize from config. The
        /// file read is not inside a try, so a config.json that exists but cannot be read or parsed
        /// throws out of the constructor.
        /// </summary>
        public PelteNiaSync(
           
            Microsoft.Extensions.Logging.ILogger logger)
        {
           
             _logger = logger;

            // MaxRequestSize is read from config.json next to the executable. When the file is
            // missing it keeps its default of 500.
            string configFilePath = System.IO.Path.Combine(Application.StartupPath, "config.json");
            if (File.Exists(configFilePath))
            {
                string jsonText = File.ReadAllText(configFilePath);
                ConfigWrapper jsonData = JsonConvert.DeserializeObject<ConfigWrapper>(jsonText);
                MaxRequestSize = (Convert.ToInt32(jsonData.MaxRequestSize));
            }
            else
            {
                _logger.LogError("Config file not found!");
            }

        }
        public static int TableRowsCount = 0;
        /// <summary>
        /// Path of the JSON history file that holds SuccessExportLastRunTime. It must be set before
        /// ElbeviaWebServiceIntSync runs.
        /// </summary>
        public static string ElbeviaWebHistoryFilePath ;
        /// <summary>
        /// Source of all sync settings. Every method here reads SettingInfoList[7].FormInfo, so the
        /// list must hold at least eight entries.
        /// </summary>
        public static UserInfoDTO UserInfoObj ;

        /// <summary>
        /// Runs one scheduled check-and-export under _lock. Returns without exporting when the next
        /// due time has not passed or the current time is outside the configured window.
        /// </summary>
        public static async Task ElbeviaWebServiceIntSync()
        {
            try
            {
                // Taken inside the outer try, so an exception anywhere below reaches the catch
                // that releases it.
                await _lock.WaitAsync();
                _logger.LogInformation("before ElbeviaWebServiceIntSync start");
                try
                {
                    if (File.Exists(ElbeviaWebHistoryFilePath))
                    {
                        JsonData = RegKey.ReadFile(_logger, ElbeviaWebHistoryFilePath);
                        if (!string.IsNullOrEmpty(JsonData))

                        {
                            // A file without SuccessExportLastRunTime is treated like a missing
                            // file, giving a fresh SynchTimeInfo and so the fixed 1980 default
                            // below.
                            if (JsonData.Contains("SuccessExportLastRunTime"))
                            {
                                SynchTimeInfoObj = JsonConvert.DeserializeObject<SynchTimeInfo>(JsonData);
                            }
                            else
                            {
                                SynchTimeInfoObj = new SynchTimeInfo();
                            }

                        }
                        else
                        {
                            SynchTimeInfoObj = new SynchTimeInfo();
                        }
                    }
                    else
                    {
                        SynchTimeInfoObj = new SynchTimeInfo();
                    }
                }
                catch (Exception Ex)
                {
                    SynchTimeInfoObj = new SynchTimeInfo();
                    _logger.LogError("ElbeviaWebHistoryFilePath error" + Ex.Message);
                }

                DateTime timeNow = System.DateTime.Now;
                // A null last run time becomes the fixed 1980 date. Even after the interval is
                // added it lies far in the past, so a first export is due as soon as the time
                // window allows.
                DateTime? LastRunTime = SynchTimeInfoObj.SuccessExportLastRunTime == null ? new DateTime(1980, 1, 1) : SynchTimeInfoObj.SuccessExportLastRunTime;

                // Adds ExportSyncInterval in the unit chosen by ExportTime to get the next due
                // time. Example: last run 10:00, unit MINUTE, interval 15 gives 10:15; a call at
                // 10:10 does nothing, while a call at 10:20 inside the window exports. An
                // ExportTime that matches no case leaves the last run time as the due time.
                switch (UserInfoObj.SettingInfoList[7].FormInfo.ExportTime)
                {
                    case (int)SettingsSyncTimeEnum.MINUTE://Minutes
                        LastRunTime = LastRunTime == null ? LastRunTime : LastRunTime.Value.AddMinutes(UserInfoObj.SettingInfoList[7].FormInfo.ExportSyncInterval);
                        break;

                    case (int)SettingsSyncTimeEnum.HOUR://Hours
                        LastRunTime = LastRunTime == null ? LastRunTime : LastRunTime.Value.AddHours(UserInfoObj.SettingInfoList[7].FormInfo.ExportSyncInterval);
                        break;

                    case (int)SettingsSyncTimeEnum.DAY://day
                        LastRunTime = LastRunTime == null ? LastRunTime : LastRunTime.Value.AddDays(UserInfoObj.SettingInfoList[7].FormInfo.ExportSyncInterval);
                        break;

                    case (int)SettingsSyncTimeEnum.MONTH://Month
                        LastRunTime = LastRunTime == null ? LastRunTime : LastRunTime.Value.AddMonths(UserInfoObj.SettingInfoList[7].FormInfo.ExportSyncInterval);
                        break;
                }

                // PelteNiaQuery receives the next due time, not the last run time.
                PelteNiaQuery.SuccessExportLastRunTime = LastRunTime == null ? new DateTime(1980, 1, 1) : LastRunTime.Value;

                // CompareDateTime checks the current time against ExportStartTime and
                // ExportEndTime. Both this check and the due time must pass before any token
                // request or export.
                bool is_in_timewindow = ClassLibrary.Utility.CompareDateTime(timeNow, UserInfoObj.SettingInfoList[7].FormInfo.ExportStartTime, UserInfoObj.SettingInfoList[7].FormInfo.ExportEndTime);

                if (timeNow > LastRunTime && is_in_timewindow)
                {
                    // A token is requested only while none is held and is reused on later runs
                    // once set. A failed GetToken returns an empty string, which makes the next
                    // due run try again.
                    if (StoreService.Program.Token.Trim() == string.Empty)
                    {
                        StoreService.Program.CompanyName = UserInfoObj.SettingInfoList[7].FormInfo.CompanyName;

                        if (!string.IsNullOrEmpty(StoreService.Program.CompanyName))
                        {
                            StoreService.Program.Token = await GetToken();
                            if (StoreService.Program.Token != "")
                            {
                                _logger.LogInformation("token  is seccessfully generated for company " + StoreService.Program.CompanyName);
                            }
                        }
                        else
                        {
                            _logger.LogError("error  CompanyName is empty token not generated CompanyName :" + StoreService.Program.CompanyName);
                        }
                    }
                    _logger.LogInformation(" before export to elbevia web   " + DateTime.Now);
                    _logger.LogInformation("before CallPackSync start");
                    // CallPackSync runs even when no token was obtained. Its result only selects
                    // the status passed to the history write.
                    var isOk = await CallPackSync();
                    _logger.LogInformation("after CallPackSync start");
                    _logger.LogInformation(" after export to elbevia web   " + DateTime.Now);

                    {
                        // This method does not change SynchTimeInfoObj itself before writing it;
                        // the two branches differ only in the status value, 0 or 2.
                        if (isOk)
                        {
                            regKeyobj.Write(_logger, 0, ElbeviaWebHistoryFilePath, SynchTimeInfoObj);
                        }
                        else
                        {
                            regKeyobj.Write(_logger, 2, ElbeviaWebHistoryFilePath, SynchTimeInfoObj);
                        }
                    }
                }
                _logger.LogInformation("after CallPackSync start");

                _logger.LogInformation("after ElbeviaWebServiceIntSync start");
                // Releases the semaphore on the normal path so a waiting caller can proceed; the
                // catch below releases it when an exception occurs.
                _lock.Release();
            }
            catch (Exception Ex)
            {
                // Any exception lands here and is recorded with status 2, including a null
                // UserInfoObj or a SettingInfoList with fewer than eight entries.
                regKeyobj.Write(_logger, 2, ElbeviaWebHistoryFilePath, SynchTimeInfoObj);
                _logger.LogError(Ex.Message + " - " + Ex.InnerException?.ToString());
                _logger.LogError(" error  ElbeviaWebServiceIntSync ");
                _lock.Release();
            }
        }

        /// <summary>
        /// Asks the token service for an access token for StoreService.Program.CompanyName. Returns
        /// the token, or an empty string on any failure, which the caller treats as having no
        /// token.
        /// </summary>
        public static async Task<string> GetToken()
        {
            try
            {
                HttpClient client = new HttpClient();

                // The base address comes from a config.json in a fixed install folder, not the
                // startup folder used elsewhere. Without that file BaseAddress stays unset, the
                // relative request below throws InvalidOperationException, and the catch returns
                // an empty string.
                string configFilePath = System.IO.Path.Combine("C:\\Program Files (x86)\\Ralvarex Integration/", "config.json");
                if (File.Exists(configFilePath))
                {
                    string jsonText = File.ReadAllText(configFilePath);
                    ConfigWrapper jsonData = JsonConvert.DeserializeObject<ConfigWrapper>(jsonText);
                    client.BaseAddress = new Uri(jsonData.CureentServer.TokenBaseAddress);
                }
                else
                {
                    _logger.LogError("Config file not found!");
                }


                var baseurl = $"api/User/GetUserToken?subscribeName={StoreService.Program.CompanyName}";
                var response = await client.GetAsync(baseurl);
                string responseContent = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    var json = JObject.Parse(responseContent);

                    // A JSON true becomes the string True through JToken.ToString, so only a real
                    // true passes, and a missing success field counts as false. The token is taken
                    // from the first element of data.
                    if ((json["success"]?.ToString() ?? "false") == "True")
                    {
                        return json["data"][0]["accessToken"].ToString();
                    }
                    else
                    {
                        _logger.LogError("token is empty for baseurl " + baseurl);
                    }
                    return "";

                }
                else
                {
                    // A non-success status code is logged together with the response body and
                    // yields an empty token.
                    _logger.LogError(response.StatusCode + "get token API not OK response    " + responseContent);
                    return "";
                }
            }
            catch (Exception Ex)
            {
                _logger.LogError("get amanager token error " + Ex.Message);
                return "";
            }


        }

        /// <summary>
        /// Wraps one parent object in a single-item list, puts it into the model property named
        /// ListName and posts it. If ListName does not match a property that accepts List&lt;T&gt;,
        /// the reflection call throws, which is logged and returns false. True means no exception
        /// occurred; the value MnrToMnraWeb returns is not inspected.
        /// </summary>
        public static async Task<bool> SyncParentOnly<T>(T ParnetData, string ListName) where T : class

        {
            if (ParnetData == null)
            {
                return false;
            }

            try
            {
                ElbeviaWeb.DataModel.Data.MnrToMnrWebDataModel model = new ElbeviaWeb.DataModel.Data.MnrToMnrWebDataModel();
                List<T> tempParentDataList = new List<T>();
                tempParentDataList.Add(ParnetData);
                model.GetType().GetProperty(ListName).SetValue(model, tempParentDataList);
                await ElbeviaWebServiceApi.MnrToMnraWeb(JsonConvert.SerializeObject(model));
            }
            catch (Exception Ex)
            {
                _logger.LogError("prirevik web SyncParentOnly " + ListName + " - " + Ex.Message + " - " + Ex.InnerException?.ToString());
                return false;
            }
            return true;

        }

        /// <summary>
        /// Posts ChildsData under the property ListName and splits it into slices when it is longer
        /// than MaxRequestSize. A null list returns false; an empty list is posted as is in one
        /// call.
        /// </summary>
        public static async Task<bool> SyncChildsOnly<T>(List<T> ChildsData, string ListName) where T : class

        {
            if (ChildsData == null)
            {
                return false;
            }

            List<T> tempParentDataList = new List<T>();
            ElbeviaWeb.DataModel.Data.MnrToMnrWebDataModel model = new ElbeviaWeb.DataModel.Data.MnrToMnrWebDataModel();

            int remaining = 0;

            try
            {

                // Data is sent in slices of MaxRequestSize items. Example: 250 items with
                // MaxRequestSize 100 are sent as 100, 100, then 50. MaxRequestSize comes from
                // config.json and stays 500 when that file is missing.
                if (ChildsData.Count > MaxRequestSize)
                {
                    remaining = ChildsData.Count;
                    // With exact multiples, such as 1000 items and size 500, the first branch runs
                    // twice and leaves remaining at 0. The loop then ends, so no empty trailing
                    // request is sent.
                    for (int i = 0; i < ChildsData.Count; i += MaxRequestSize)
                    {
                        if (remaining >= MaxRequestSize)
                        {
                            tempParentDataList = ChildsData.GetRange(i, MaxRequestSize);
                            remaining -= MaxRequestSize;
                            // The same model is reused for every slice. Each SetValue replaces the
                            // property, so only the current slice is serialized.
                            model.GetType().GetProperty(ListName).SetValue(model, tempParentDataList);
                            await ElbeviaWebServiceApi.MnrToMnraWeb(JsonConvert.SerializeObject(model));

                        }
                        else
                        {
                            tempParentDataList = ChildsData.GetRange(i, remaining);
                            model.GetType().GetProperty(ListName).SetValue(model, tempParentDataList);
                            await ElbeviaWebServiceApi.MnrToMnraWeb(JsonConvert.SerializeObject(model));

                        }


                    }
                }
                else
                {
                    model.GetType().GetProperty(ListName).SetValue(model, ChildsData);
                    await ElbeviaWebServiceApi.MnrToMnraWeb(JsonConvert.SerializeObject(model));

                }
            }
            catch (Exception Ex)
            {
                _logger.LogError("prirevik web CheckChunk table " + ListName + " - " + Ex.Message + " - " + Ex.InnerException?.ToString());
                return false;
            }
            return true;

        }

        /// <summary>
        /// Posts parent rows in batches, where each parent weighs one plus its child count from
        /// DataListIdCounts. DataList must be in the same order as the dictionary's enumeration,
        /// because PairIndex, the position in the dictionary, is used as an index into DataList.
        /// </summary>
        public static async Task<bool> CheckChunk<T>(List<T> DataList, string ListName, Dictionary<Guid, int> DataListIdCounts) where T : class

        {
            if (DataList == null)
            {
                return false;
            }

            // TotalRows is the sum of all child counts, so the test below compares parents plus
            // children against MaxRequestSize.
            int TotalRows = DataListIdCounts.Values.ToList().Sum();

            int newCounter = 0;
            int PairIndex = 0;
            int batchStartIndex = 0;
            int itemCounter = 0;
            int result = 0;

            try
            {
                ElbeviaWeb.DataModel.Data.MnrToMnrWebDataModel model = new ElbeviaWeb.DataModel.Data.MnrToMnrWebDataModel();
                List<T> tempParentDataList = new List<T>();

                if ((TotalRows + DataList.Count) > MaxRequestSize)
                {
                    // Example with MaxRequestSize 500 and counts 200, 250, 100: the running sums
                    // 201 and 452 fit, giving itemCounter 2. Adding 101 reaches 553, so items 0
                    // and 1 are posted and the batch restarts at index 2 with itemCounter 1 and
                    // sum 101. The GetRange after the loop then posts item 2.
                    foreach (KeyValuePair<Guid, int> pair in DataListIdCounts)
                    {
                        newCounter = pair.Value;
                        result += newCounter + 1;

                        if (result <= MaxRequestSize)
                        {
                            itemCounter++;
                        }
                        else
                        {
                            tempParentDataList = DataList.GetRange(batchStartIndex, itemCounter);
                            model.GetType().GetProperty(ListName).SetValue(model, tempParentDataList);
                            await ElbeviaWebServiceApi.MnrToMnraWeb(JsonConvert.SerializeObject(model));
                            itemCounter = 1;
                            batchStartIndex = PairIndex;
                            newCounter = pair.Value;
                            result = newCounter + 1;
                        }
                        PairIndex++;
                    }
                    // Sends the last open batch, which the loop itself never flushes.
                    tempParentDataList = DataList.GetRange(batchStartIndex, itemCounter);

                    model.GetType().GetProperty(ListName).SetValue(model, tempParentDataList);

                    await ElbeviaWebServiceApi.MnrToMnraWeb(JsonConvert.SerializeObject(model));

                    return true;
                }
                else
                {
                    // Everything fits in one request, so the whole list is posted at once.
                    model.GetType().GetProperty(ListName).SetValue(model, DataList);
                    await ElbeviaWebServiceApi.MnrToMnraWeb(JsonConvert.SerializeObject(model));
                }
            }
            catch (Exception Ex)
            {
                _logger.LogError("prirevik web CheckChunk table " + ListName + " - " + Ex.Message + " - " + Ex.InnerException?.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Splits DataList the same way as the three-argument CheckChunk. Here result counts the
        /// items in the current batch and result2 holds the weighted sum. Returns false on null
        /// input or an exception.
        /// </summary>
        public static async Task<bool> CheckChunk<T>(List<T> DataList, string ListName, Dictionary<Guid, int> DataListIdCounts, int CurrentNumber) where T : class

        {
            if (DataList == null)
            {
                return false;
            }

            bool isDataSendedSuccessfully = true;

            int TotalRows = DataListIdCounts.Values.ToList().Sum();

            int newCounter = 0;
            int batchStartIndex = 0;
            int PairIndex = 0;
            int itemCounter = 0;
            int result = 0;
            int result2 = 0;

            try
            {
                ElbeviaWeb.DataModel.Data.MnrToMnrWebDataModel model = new ElbeviaWeb.DataModel.Data.MnrToMnrWebDataModel();
                List<T> tempParentDataList = new List<T>();

                if ((TotalRows + DataList.Count) > MaxRequestSize)
                {
                    foreach (KeyValuePair<Guid, int> pair in DataListIdCounts)
                    {
                        newCounter = pair.Value;
                        result2 += newCounter + 1;

                        if (result2 <= MaxRequestSize)
                        {
                            result++;
                        }
                        else
                        {
                            tempParentDataList = DataList.GetRange(batchStartIndex, result);
                            model.GetType().GetProperty(ListName).SetValue(model, tempParentDataList);
                            JsonConvert.SerializeObject(model);
                            result = 1;
                            batchStartIndex = PairIndex;
                            newCounter = pair.Value;
                            result2 = newCounter + 1;
                        }
                        PairIndex++;
                    }
                    tempParentDataList = DataList.GetRange(batchStartIndex, result);

                    model.GetType().GetProperty(ListName).SetValue(model, tempParentDataList);

                    JsonConvert.SerializeObject(model);
                }
                else
                {
                    model.GetType().GetProperty(ListName).SetValue(model, DataList);
                    JsonConvert.SerializeObject(model);
                }
            }
            catch (Exception Ex)
            {
                _logger.LogError("prirevik web CheckChunk table " + ListName + " - " + Ex.Message + " - " + Ex.InnerException?.ToString());
                return false;
            }

            return isDataSendedSuccessfully;

        }

        /// <summary>
        /// Compares the database version from MSQLObject with the version reported by the web
        /// service. An empty string from either side gives false with a message. A database older
        /// than the service gives false with an empty message; otherwise the result is true with
        /// the service version. Both strings go through Convert.ToDecimal, so a value that is not a
        /// decimal in the current culture throws to the caller.
        /// </summary>
        private static async Task<Tuple<bool, string>> CheckVersions(Microsoft.Extensions.Logging.ILogger logger, MSQLConnection connection)
        {
            string ServerSqlServerVersion = await MSQLObject.GetDbVersionMsqlconn(connection, logger);
            string MysqlVersion = await ElbeviaWebServiceApi.GetCurrentVersion(StoreService.Program.Token);
            if (ServerSqlServerVersion.Trim() == "")
            {
                return new Tuple<bool, string>(false, "There's a problem in getting SQLServerVesrion");
            }
            else
            if (MysqlVersion.Trim() == "")
            {
                return new Tuple<bool, string>(false, "There's a problem in getting MySqlVersion");
            }
            else
            if (Convert.ToDecimal(ServerSqlServerVersion) < Convert.ToDecimal(MysqlVersion))
            {
                return new Tuple<bool, string>(false, "");

            }
            return new Tuple<bool, string>(true, MysqlVersion);
        }

        /// <summary>
        /// Runs one export pass. Returns the upload result from ReadRarFiles, or false when a
        /// precondition fails or an exception occurs.
        /// </summary>
        public static async Task<bool> CallPackSync()
        {
            bool isDataExported = false;
            try
            {
                // The connection string is built once from SettingInfoList[7] and cached in the
                // static field. ConnectionType true switches Integrated Security to true; the rest
                // of the string is the same in both branches.
                if (string.IsNullOrEmpty(ConnectionString))
                {
                    string password = Cryptography.DecryptCipherTextToPlainText(UserInfoObj.SettingInfoList[7].FormInfo.Password);
                    string integrated_Security = "false";
                    if (UserInfoObj.SettingInfoList[7].FormInfo.ConnectionType == true)
                    {
                        integrated_Security = "true";
                        ConnectionString = "Data Source=" + UserInfoObj.SettingInfoList[7].FormInfo.Servername +
                                 ";Initial Catalog=" + UserInfoObj.SettingInfoList[7].FormInfo.DbSql + ";Integrated Security=" + integrated_Security + ";Persist Security Info=false" +
                                 ";User ID=" + UserInfoObj.SettingInfoList[7].FormInfo.Username + ";Password='" + password + "'" +
                                 ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=3000;  MultipleActiveResultSets=True;";
                    }
                    else
                    {
                        ConnectionString = "Data Source=" + UserInfoObj.SettingInfoList[7].FormInfo.Servername +
                                   ";Initial Catalog=" + UserInfoObj.SettingInfoList[7].FormInfo.DbSql + ";Integrated Security=" + integrated_Security + ";Persist Security Info=false" +
                                   ";User ID=" + UserInfoObj.SettingInfoList[7].FormInfo.Username + ";Password='" + password + "'" +
                                   ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=3000;  MultipleActiveResultSets=True;";
                    }
                }

                var installer = new FileInfoInserter(_logger);


                // The database must match the application version before anything else runs. A
                // mismatch logs a message and returns false without opening a connection.
                var isDbCorrect = installer.Check_App_Version(ConnectionString, RalvaRex_Integration_Service.Config.AppVersion.ToString());

                if (!isDbCorrect)
                {
                    _logger.LogError("الرجاء الضغط على زر (Upgrade SQL Files) من واجهة الإعدادات لتحديث ملفات قاعدة البيانات.");

                    return isDataExported;
                }

                // The using block disposes the connection on every exit, including the early
                // returns below.
                using (MSQLConnection connection = new MSQLConnection(ConnectionString))
                {
                    connection.Open("");

                    {
                        // PelteNiaQuery's static methods use this open connection, so it must be
                        // set before updateIsRun and the export procedure calls.
                        PelteNiaQuery.connection = connection;
                        List<ElbeviaWeb.DataModel.Data.MnrToMnrWebDataModel> modelData = new List<ElbeviaWeb.DataModel.Data.MnrToMnrWebDataModel>();
                        ElbeviaWeb.DataModel.Data.MnrToMnrWebDataModel Newmodel = new ElbeviaWeb.DataModel.Data.MnrToMnrWebDataModel();


                        PelteNiaQuery pelteNiaQuery = new PelteNiaQuery(_logger);

                        ElbeviaWebServiceApi _elbeviaWebService = new ElbeviaWebServiceApi();
                        ElbeviaWebServiceApi._logger = _logger;
                        // GetSubscriberData returns four values: the subscriber id, the out folder
                        // scanned for .rar files, the in folder whose received subfolder takes
                        // uploaded files, and the export point. An empty id stops the pass with
                        // false.
                        var subscriberlData = await pelteNiaQuery.GetSubscriberData();
                        Guid subsecriberID = subscriberlData.Item1;
                        string OutPath = subscriberlData.Item2;
                        string InPath = subscriberlData.Item3;
                        int PointExport = subscriberlData.Item4;
                        _logger.LogInformation("subsecriberID : " + subsecriberID.ToString());
                        if (subsecriberID == Guid.Empty)
                        {
                            _logger.LogError("error : subsecriberID is empty");
                            return false;
                        }

                        // The export step runs only when updateIsRun succeeds. The upload of
                        // existing .rar files below runs either way.
                        var isSuccessful = await PelteNiaQuery.updateIsRun();

                        // Export zip file
                        if (isSuccessful)
                        {
                            // A failed export procedure is only logged. isDataExported is
                            // overwritten later by the ReadRarFiles result.
                            isDataExported = PelteNiaQuery.CallMnrPrcExeExportStartProc(subsecriberID);
                            if (!isDataExported)
                            {
                                _logger.LogError("CallMnrPrcExeExportStartProc error subsecriberID " + subsecriberID.ToString());

                            }

                            // GetRepFileExported returns a file name relative to OutPath. An empty
                            // name returns false before any upload is tried.
                            string rarPath = PelteNiaQuery.GetRepFileExported(subsecriberID);
                            if (string.IsNullOrEmpty(rarPath))
                            {
                                _logger.LogError("GetRepFileExported rarPath  is empty");
                                return  false;
                            }

                            rarPath = OutPath + "\\" + rarPath;
                            // ImageExporter is configured through static fields, so the logger and
                            // connection string are set just before the export.
                            ImageExporter._logger = _logger;
                            ImageExporter.connectionString = ConnectionString;
                            ImageExporter.ExportImagesToRar(rarPath);

                        }

                        // Continue to read rar files

                        isDataExported = await ReadRarFiles(PointExport, subsecriberID, OutPath, InPath, pelteNiaQuery);
                        _logger.LogInformation("after ReadRarFiles : isok" + isDataExported);

                        connection.Close();
                        return isDataExported;
                    }

                }
            }
            catch (Exception Ex)
            {
                _logger.LogError("prirevik web CallPack" + Ex.Message + " - " + Ex.InnerException?.ToString());
                return false;
            }
        }

        /// <summary>
        /// This uploads every .rar file in OutPath in the order Directory.GetFiles returns them.
        /// Each upload that succeeds is moved to DirIn\received and recorded. The first failed
        /// upload records a failed point and stops the loop, so later files wait for the next pass.
        /// The method returns false when an upload failed or an exception reaches the outer catch.
        /// </summary>
        private static async Task<bool> ReadRarFiles(int PointExport, Guid subsecriberID, string OutPath, string DirIn, PelteNiaQuery pelteNiaQuery)
        {
            bool isUploaded = true;
            try
            {

                // An empty OutPath skips the upload entirely, and the method returns true.
                if (!string.IsNullOrEmpty(OutPath))
                {

                    var files = Directory.GetFiles(OutPath, "*.rar").ToList();


                    foreach (var filePath in files)
                    {
                        ApiResponse<string> response = null;
                       response = await ElbeviaWebServiceApi.SendRarFile_Api(filePath, subsecriberID);



                        int successtryCount = 0;
                        // Uploaded files go to the received subfolder of DirIn under the same
                        // name. File.Move throws if a file of that name already exists there; that
                        // is only logged below.
                        string destinationFile = System.IO.Path.Combine(DirIn + "\\received", System.IO.Path.GetFileName(filePath));

                        if (response!=null && response.Success)
                        {
                            try
                            {
                                // The next-file values are read before the two deletes below and
                                // passed to InsertIntoNextFileImport after them.
                                var Nextdetails = await pelteNiaQuery.GetNextFileImportData(subsecriberID);
                                Guid curGuid = Nextdetails.Item1;
                                Guid ToSubGuid = Nextdetails.Item2;
                                Guid nextGuid = Nextdetails.Item3;
                                successtryCount = Nextdetails.Item4;
                                try
                                {
                                    File.Move(filePath, destinationFile);
                                }
                              catch (Exception Ex)
                                {
                                    _logger.LogError("error  File.Move(filePath, destinationFile); " + filePath + Ex.Message + " - " + Ex.InnerException?.ToString() + destinationFile);

                                }
                                // Bookkeeping runs even when the move failed, and each step's
                                // failure is only logged, so the file still counts as uploaded.
                                var issucceeded = await pelteNiaQuery.InsertIntoFileImported(subsecriberID, Path.GetFileName(filePath));
                                if (!issucceeded)
                                {
                                    _logger.LogError("error while inserting into FileImported");

                                }

                                issucceeded = await pelteNiaQuery.DeleteFromNextFileImported(subsecriberID);
                                if (!issucceeded)
                                {
                                    _logger.LogError("error while deleting from NextFileImported");

                                }

                                issucceeded = await pelteNiaQuery.DeleteFromNextFileImported(curGuid);
                                if (!issucceeded)
                                {
                                    _logger.LogError("error while inserting into DeleteFromNextFileImported");

                                }


                                issucceeded = await pelteNiaQuery.InsertIntoNextFileImport(curGuid, subsecriberID, ToSubGuid, nextGuid);
                                if (!issucceeded)
                                {
                                    _logger.LogError("error while inserting into NextFileImported");

                                }
                            }
                            catch (Exception Ex)
                            {
                                _logger.LogError("error while moving the rar file between in and out folder" + Ex.Message + " - " + Ex.InnerException?.ToString());
                            }

                        }
                        else
                        {
                            // A null or unsuccessful response marks the pass as failed, records
                            // the failed point and breaks. This file and all later ones stay in
                            // OutPath.
                            isUploaded = false;
                            try
                            {
                                var IsUpdated = await pelteNiaQuery.updateFailedPoint(subsecriberID, successtryCount);
                                if (!IsUpdated)
                                {
                                    _logger.LogError("error while updateing FileImported");


                                }
                                break; ;
                            }
                            catch (Exception Ex)
                            {
                                _logger.LogError("error while updateing FailedPoint" + Ex.Message + " - " + Ex.InnerException?.ToString());
                                break;
                            }
                        }

                    }

                    if (files != null)
                    {
                        files.Clear();
                    }

                }
                else
                {
                    _logger.LogInformation("subscriberPath is empty " + OutPath);
                }
            }
            catch (Exception Ex)
            {
                _logger.LogError("prirevik web ReadRarFiles" + Ex.Message + " - " + Ex.InnerException?.ToString() + OutPath);
                return false;
            }
            return isUploaded;
        }


        /// <summary>
        /// Reads PointExport from config.json in the startup folder. Returns an empty string when
        /// the file is missing.
        /// </summary>
        public static string GetPointExport()
        {
            string configFilePath = System.IO.Path.Combine(Application.StartupPath, "config.json");
            if (File.Exists(configFilePath))
            {
                string jsonText = File.ReadAllText(configFilePath);
                ConfigWrapper jsonData = JsonConvert.DeserializeObject<ConfigWrapper>(jsonText);

                return jsonData.PointExport;
            }
            else
            {
                _logger.LogError("Config file not found!");
                return "";
            }

        }

    }

}
