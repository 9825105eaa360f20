/*
 * Runs a scheduled two-phase sync between a SQL Server database and an external API.
 * VertexServiceIntSync reads the last-run times from a JSON history file and decides whether
 * import and export are due. It then calls Import and Export and records each outcome through
 * RegKey.Write. Import and Export each build a connection string from the form settings, open a
 * connection and hand it, with the logger, to the static VertexIntServiceQuery,
 * VertexIntServiceSql and VertexIntServiceApi classes before calling them. All state lives in
 * static fields, and a one-slot semaphore makes overlapping calls wait for each other.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ClassLibrary;
using ServiceSetting;
using static ServiceSetting.EfaturaEnums;
using VertexIntClassLibrary;


namespace VertexIntService
{
   

    public class VertexIntServiceSync
    {
        /// <summary>
        /// Writes the run outcome and the timing object back to the history file after each phase.
        /// </summary>
        static RegKey regKeyobj = new RegKey();
        /// <summary>
        /// Flag passed to Write after a successful import; ExportFlag below is the one passed after
        /// a successful export.
        /// </summary>
        private static int ImportFlag = 1;
        private static int ExportFlag = 0;
        private static string JsonData = "";
        /// <summary>
        /// Replaced on every call, either by the deserialized history or by a fresh object whose
        /// times are null.
        /// </summary>
        private static SynchTimeInfo SynchTimeInfoObj = new SynchTimeInfo();

        /// <summary>
        /// Must be assigned before the first sync, because Import and Export copy it into the three
        /// helper classes.
        /// </summary>
        static public ILogger _logger;
        /// <summary>
        /// Despite the name, after the interval switch this holds the next due time (last success
        /// plus interval), not the last run itself.
        /// </summary>
        static public DateTime SuccessImportLastRunTime;
        /// <summary>
        /// Same as above for export; Export also passes this due time on to VertexIntServiceApi.
        /// </summary>
        static public DateTime SuccessExportLastRunTime;
        /// <summary>
        /// One slot, so a second call waits until the running one releases it on either the normal
        /// or the catch path.
        /// </summary>
        static public SemaphoreSlim _lock = new SemaphoreSlim(1);
        /// <summary>
        /// Shared by the import run and handed to the helper classes; Export uses its own local
        /// connection instead.
        /// </summary>
        public static SqlConnection Vertexinstance_Connection = null;
        static readonly object Vertexpadlock = new object();

        /// <summary>
        /// Performs one scheduling pass: loads history, runs the import if it is due and inside its
        /// time window, then does the same for export. Import failures come back as false; Export
        /// failures are rethrown and reach the catch here, which still records flag 2 and releases
        /// the lock.
        /// </summary>
        public static async Task VertexServiceIntSync(string VertexHistoryFilePath, JsonSettingInfo JsonSettingInfo)
        {
            try
            {
                await _lock.WaitAsync();
                // History is trusted only if the file exists, is non-empty and mentions
                // SuccessExportLastRunTime; anything else starts from a blank object, so both
                // phases count as never run.
                if (File.Exists(VertexHistoryFilePath))
                {
                    JsonData = RegKey.ReadFile(_logger, VertexHistoryFilePath);
                    if (!string.IsNullOrEmpty(JsonData))
                    {
                        if (JsonData.Contains("SuccessExportLastRunTime"))
                            SynchTimeInfoObj = JsonConvert.DeserializeObject<SynchTimeInfo>(JsonData);
                        else
                            SynchTimeInfoObj = new SynchTimeInfo();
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
                // A missing time falls back to 1980-01-01, so the due time is far in the past and
                // the phase runs at the next pass that falls inside its window.
                SuccessImportLastRunTime = SynchTimeInfoObj.SuccessImportLastRunTime ?? new DateTime(1980, 1, 1); ;
                // Adds the configured interval in the configured unit. Example: last import at
                // 10:00, unit HOUR, interval 2 gives a due time of 12:00, so a pass at 12:05
                // inside the window runs the import. An unrecognized unit adds nothing, leaving
                // the phase due immediately after its last run.
                switch (JsonSettingInfo.FormInfo.ImportTime)
                {
                    case (int)SettingsSyncTimeEnum.MINUTE:
                        SuccessImportLastRunTime = SuccessImportLastRunTime.AddMinutes(JsonSettingInfo.FormInfo.ImportSyncInterval);
                        break;
                    case (int)SettingsSyncTimeEnum.HOUR:
                        SuccessImportLastRunTime = SuccessImportLastRunTime.AddHours(JsonSettingInfo.FormInfo.ImportSyncInterval);
                        break;
                    case (int)SettingsSyncTimeEnum.DAY:
                        SuccessImportLastRunTime = SuccessImportLastRunTime.AddDays(JsonSettingInfo.FormInfo.ImportSyncInterval);
                        break;
                    case (int)SettingsSyncTimeEnum.MONTH:
                        SuccessImportLastRunTime = SuccessImportLastRunTime.AddMonths(JsonSettingInfo.FormInfo.ImportSyncInterval);
                        break;
                }
                DateTime ImportCurrentTime = DateTime.Now;
                Boolean InImportWindow = Utility.CompareDateTime(DateTime.Now, JsonSettingInfo.FormInfo.ImportStartTime.ToString(), JsonSettingInfo.FormInfo.ImportEndTime);
                // Both conditions are required: the due time must have strictly passed, and
                // Utility.CompareDateTime must accept the current time against the configured
                // start and end times.
                if (ImportCurrentTime > SuccessImportLastRunTime && InImportWindow)
                {
                    // A failed import records flag 2, so the next due time still counts from
                    // the last successful import, as for the export below.
                    if (await Import(JsonSettingInfo))
                    {
                        regKeyobj.Write(_logger, ImportFlag, VertexHistoryFilePath, SynchTimeInfoObj);
                    }
                    else
                    {
                        regKeyobj.Write(_logger, 2, VertexHistoryFilePath, SynchTimeInfoObj);
                    }
                }
                // Export scheduling is computed independently from the same loaded history object,
                // so an import run in this pass does not stop an export from running in the same
                // pass.
                SuccessExportLastRunTime = SynchTimeInfoObj.SuccessExportLastRunTime ?? new DateTime(1980, 1, 1);
                switch (JsonSettingInfo.FormInfo.ExportTime)
                {
                    case (int)SettingsSyncTimeEnum.MINUTE:
                        SuccessExportLastRunTime = SuccessExportLastRunTime.AddMinutes(JsonSettingInfo.FormInfo.ExportSyncInterval);
                        break;
                    case (int)SettingsSyncTimeEnum.HOUR:
                        SuccessExportLastRunTime = SuccessExportLastRunTime.AddHours(JsonSettingInfo.FormInfo.ExportSyncInterval);
                        break;
                    case (int)SettingsSyncTimeEnum.DAY:
                        SuccessExportLastRunTime = SuccessExportLastRunTime.AddDays(JsonSettingInfo.FormInfo.ExportSyncInterval);
                        break;
                    case (int)SettingsSyncTimeEnum.MONTH:
                        SuccessExportLastRunTime = SuccessExportLastRunTime.AddMonths(JsonSettingInfo.FormInfo.ExportSyncInterval);
                        break;
                }
                DateTime ExportCurrentTime = DateTime.Now;
                Boolean InExportWindow = Utility.CompareDateTime(ExportCurrentTime, JsonSettingInfo.FormInfo.ExportStartTime, JsonSettingInfo.FormInfo.ExportEndTime);
                if (ExportCurrentTime > SuccessExportLastRunTime && InExportWindow)
                {
                    if (await Export(JsonSettingInfo))
                    {
                        regKeyobj.Write(_logger, ExportFlag, VertexHistoryFilePath, SynchTimeInfoObj);
                    }
                    else
                    {
                        regKeyobj.Write(_logger, 2, VertexHistoryFilePath, SynchTimeInfoObj);
                    }
                }
                _lock.Release();
            }
            catch (Exception ex)
            {
                // Any exception, including one rethrown by Export, is recorded as a failure, and
                // the lock is released here because the normal release above is skipped.
                regKeyobj.Write(_logger, 2, VertexHistoryFilePath, SynchTimeInfoObj);
                _logger.LogError(ex.Message);
                _lock.Release();
            }
        }
        /// <summary>
        /// Opens the database, loads settings and languages, then optionally syncs customers and
        /// sales bills from the API. Returns false on any null API result or exception, which the
        /// caller records as flag 2.
        /// </summary>
        public static async Task<bool> Import(JsonSettingInfo JsonSettingInfo)
        {
            string connectionstring = "";

            try
            {
                var password = Cryptography.DecryptCipherTextToPlainText(JsonSettingInfo.FormInfo.Password);
                string IntegratedSecurity = "false";
                // ConnectionType true selects Windows integrated security; otherwise the user ID
                // and decrypted password are used.
                if (JsonSettingInfo.FormInfo.ConnectionType == true)
                {
                    IntegratedSecurity = "true";
                    connectionstring = "Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo.FormInfo.DbSql + ";Integrated Security=" + IntegratedSecurity + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Password= '" + password + "' ;Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;  MultipleActiveResultSets=True;";
                }
                else
                {
                    // This string is the same as the integrated-security branch except for the
                    // flag. Connect Timeout=30 gives up on an unreachable server after 30 seconds.
                    connectionstring = "Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo.FormInfo.DbSql + ";Integrated Security=" + IntegratedSecurity + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Password= '" + password + "' ;Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;  MultipleActiveResultSets=True;";
                }

                // The helper classes read these static fields, so they must be assigned before any
                // helper call below; MultipleActiveResultSets lets all of them keep readers open
                // on this one connection.
                Vertexinstance_Connection = new SqlConnection(connectionstring);
                Vertexinstance_Connection.Open();
                VertexIntServiceQuery.connection = Vertexinstance_Connection;
                VertexIntServiceQuery._logger = _logger;
                VertexIntServiceSql.connection = Vertexinstance_Connection;
                VertexIntServiceSql._logger = _logger;
                VertexIntServiceApi.connection = Vertexinstance_Connection;
                VertexIntServiceApi._logger = _logger;


                // Settings are loaded first; they are also passed to GenmnrBills when orders are
                // processed.
                VertexIntServiceApi.SettingData = VertexIntServiceSql.GetVrtxSetting();
                List<Lang> LangList = await VertexIntServiceApi.GetAllLanguages();
                if (LangList == null)
                {
                    Vertexinstance_Connection.Close();
                    _logger.LogError("LangList  is null GetAllLanguages()");
                    return false; ;
                }
                // The chosen language ID is sent with the customer and order requests.
                string LangID = VertexIntServiceQuery.GetBasicLang(LangList);

                ImportData ImportData = VertexIntServiceSql.GetVrtxImport();
                // Uses the import record's user ID with the open connection before any customer or
                // bill work starts.
                Utility.Extended_Option(_logger, ImportData.UserID, Vertexinstance_Connection);
                // Customers are fetched and compared only when the import settings enable them;
                // the account info is read into ImportData before the comparison uses it.
                if (ImportData.bCustomers)
                {
                    List<Customer> CustList = await VertexIntServiceApi.GetCustomers(LangID);
                    if (CustList == null)
                    {
                        Vertexinstance_Connection.Close();
                        _logger.LogError("CustList  is null GetCustomers()");
                        return false; ;
                    }

                    VertexIntServiceSql.GetCustAccInfo(ImportData);
                    VertexIntServiceQuery.CompareCust(ImportData, CustList, JsonSettingInfo);
                }

                // Set before GetOrders is called, as a four-digit-year, month, day string
                // separated by dashes, taken from the import settings.
                VertexIntServiceApi.ImportDateStartSync = ImportData.DateStartSync.ToString("yyyy-MM-dd");
                if (ImportData.bSellBill == true)
                {
                    List<VertexBill> OrderList = await VertexIntServiceApi.GetOrders(LangID);
                    if (OrderList == null)
                    {
                        Vertexinstance_Connection.Close();
                        _logger.LogError("OrderList  is null GetOrders()");
                        return false; ;
                    }

                    // An empty order list skips bill generation but still counts as a successful
                    // import.
                    if (OrderList.Count > 0)
                    {
                        VertexIntServiceQuery.GenmnrBills(OrderList, ImportData, VertexIntServiceApi.SettingData, 0, JsonSettingInfo);


                    }
                }

                Vertexinstance_Connection.Close();

            }
            catch (Exception ex)
            {
                // Closing an already-closed SqlConnection has no effect, so this is harmless when
                // the failure came after an earlier close.
                _logger.LogError("error in vertex import" + ex.Message);
                Vertexinstance_Connection.Close();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Opens its own connection, loads settings, languages, export settings, stores and custom
        /// languages, then hands them all to GetGrp_Mat_From_SQL. A null list returns false, while
        /// an exception is logged and rethrown to the caller.
        /// </summary>
        public static async Task<bool> Export(JsonSettingInfo JsonSettingInfo)
        {
            SqlConnection connection = null;
            string connectionstring = "";
            try
            {
                var password = Cryptography.DecryptCipherTextToPlainText(JsonSettingInfo.FormInfo.Password);
                string IntegratedSecurity = "false";
                if (JsonSettingInfo.FormInfo.ConnectionType == true)
                {
                    IntegratedSecurity = "true";
                    connectionstring = "Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo.FormInfo.DbSql + ";Integrated Security=" + IntegratedSecurity + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Password= '" + password + "' ;Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;  MultipleActiveResultSets=True;";
                }
                else
                {
                    connectionstring = "Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo.FormInfo.DbSql + ";Integrated Security=" + IntegratedSecurity + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Password= '" + password + "' ;Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;  MultipleActiveResultSets=True;";
                }
                connection = new SqlConnection(connectionstring);
                connection.Open();
                VertexIntServiceQuery.connection = connection;
                VertexIntServiceQuery._logger = _logger;
                VertexIntServiceSql.connection = connection;
                VertexIntServiceSql._logger = _logger;
                VertexIntServiceApi.connection = connection;
                VertexIntServiceApi._logger = _logger;

                VertexIntServiceApi.SettingData = VertexIntServiceSql.GetVrtxSetting();
                List<Lang> LangList = await VertexIntServiceApi.GetAllLanguages();
                if (LangList == null)
                {
                    connection.Close();
                    _logger.LogError("LangList  is null GetAllLanguages()");
                    return false; ;
                }
                string LangID = VertexIntServiceQuery.GetBasicLang(LangList);


                ImportData ImportData2 = VertexIntServiceSql.GetVrtxImport();
                // Export settings come from an instance of VertexIntServiceSql, which still reads
                // the static connection assigned above.
                ExportData ExportData = new VertexIntServiceSql().GetVrtxExport();



                // The store list is fetched from the API using the export settings and is required
                // before the main export step.
                List<StoreRec> StoreList = await VertexIntServiceApi.GetStoreAPI(ExportData);


                if (StoreList == null)
                {
                    connection.Close();
                    _logger.LogError("StoreList  is null GetStoreAPI");
                    return false; ;
                }


                List<CustomLang> CustomLangList = new VertexIntServiceQuery().GetCustomLang();
                if (CustomLangList == null)
                {
                    _logger.LogError("CustomLangList  is null");
                    connection.Close();
                    return false;
                }
                // The next-due export time computed by the caller is passed on before the export
                // runs.
                VertexIntServiceApi.SuccessExportLastRunTime = SuccessExportLastRunTime;
                await VertexIntServiceApi.GetGrp_Mat_From_SQL(LangList, CustomLangList, ExportData, LangID, StoreList);




                connection.Close();

            }
            catch (Exception ex)
            {
                _logger.LogError("error in vertex export ");
                // The null-conditional close covers a failure that happens before the connection
                // object is created.
                connection?.Close();
                throw ex;
            }
            return true;
        }
    }
}
