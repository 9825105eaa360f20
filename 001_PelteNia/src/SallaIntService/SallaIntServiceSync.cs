/*
 * Runs a scheduled two-way sync between a SQL Server database and a store API. Import pulls
 * invoices or orders page by page and turns them into bills. Export sends product quantities and
 * prices. Each entry point reads a JSON history file of last successful run times, adds the
 * configured interval and calls Import or Export only when that due time has passed and the clock
 * is inside the configured window; the history is then written back through RegKey with flag 1, 0
 * or 2. Import and Export build a connection, then load the logger, connection, settings and token
 * data into the static SallaIntServiceQuery and SallaServiceApi before any query or API call.
 */
using ClassLibrary;
using CommonDll;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SallaIntegration.Models;
using SallaIntServiceApi;
using ServiceSetting;
using static ServiceSetting.EfaturaEnums;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SallaIntService
{
    /// <summary>
    /// Runs the scheduled store sync. Import and export share one semaphore, so no import or
    /// export overlaps another: all state is static and is shared by every caller, the database
    /// connection of SallaIntServiceQuery included.
    /// </summary>
    public class SallaIntServiceSync
    {
        /// <summary>
        /// After the entry method runs, this holds the last export time plus the configured
        /// interval, that is the next due time, not the raw last run time; Export passes this
        /// shifted value on.
        /// </summary>
        public static DateTime SuccessExportLastRunTime;
        /// <summary>
        /// Same shift as the export field: last import time plus interval, used only for the
        /// due-time test in the import entry method.
        /// </summary>
        public static DateTime SuccessImportLastRunTime;
        /// <summary>
        /// Replaced by the logger of every entry call; Import, Export and Subscription_Details all
        /// log through whatever was set last.
        /// </summary>
        public static ILogger _logger;
        private static RegKey regKeyobj=new RegKey();
        /// <summary>
        /// Flags passed to RegKey.Write: 1 after a successful import, 0 after a successful export;
        /// the catch blocks pass 2.
        /// </summary>
        private static readonly int ImportFlag = 1;
        private static readonly int ExportFlag = 0;
        /// <summary>
        /// Holds the raw text of the history file read by the latest entry call.
        /// </summary>
        private static string JsonData = "";
        /// <summary>
        /// Parsed history of the latest entry call; Import reads its import time again, and every
        /// Write call receives it.
        /// </summary>
        private static SynchTimeInfo SynchTimeInfoObj = new SynchTimeInfo();
        /// <summary>
        /// Set by both entry methods before they call Import or Export, which read settings only
        /// from this field.
        /// </summary>
        public static UserInfoDTO _UserInfoObj;

        /// <summary>
        /// The export field points to this same instance, so waiting on either waits on one count
        /// of one; reassigning only one of the two fields would let imports and exports overlap.
        /// </summary>
        public static SemaphoreSlim _lockImport = new SemaphoreSlim(1);
        public static SemaphoreSlim _lockExport = _lockImport;
        private static readonly object Sallapadlock  = new object();
        /// <summary>
        /// Path of a text file holding the time of the last successful token refresh; it must be
        /// set before Import or Export runs.
        /// </summary>
        public static string SallaRefreshTokenFilePath;
        /// <summary>
        /// Loads the history, computes when the next import is due and runs Import only when it is
        /// due and inside the import window; on success the history is written with the import
        /// flag.
        /// </summary>
        public static async Task SallaServiceIntSyncImport(string SallaHistoryFilePath, ILogger logger, UserInfoDTO UserInfoObj)
        {
            try
            {
                // Taken before any static field is touched, so a concurrent call can't swap the
                // logger, settings or history under a running import.
                await _lockImport.WaitAsync();
                _logger = logger;
                _logger.LogInformation("SallaServiceIntSync import is working now ");
                _UserInfoObj = UserInfoObj;

                if (File.Exists(SallaHistoryFilePath))
                {
                    JsonData = RegKey.ReadFile(_logger, SallaHistoryFilePath);

                    if (!string.IsNullOrEmpty(JsonData))
                    {
                        // Text is parsed only if it contains the export key name; any other
                        // non-empty text is treated like a missing file, and all run times start
                        // fresh.
                        if (JsonData.Contains("SuccessExportLastRunTime"))
                        {
                            // The converter reads and writes dates to the minute, so seconds in
                            // the stored times are not kept.
                            SynchTimeInfoObj = JsonConvert.DeserializeObject<SynchTimeInfo>(JsonData, new JsonConverter[]
                                    { new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm" } });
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
                try
                {

                    // With no history object the base is 1980-01-01, so the first run is always
                    // past due. Example: last import at 10:00 with MINUTE and interval 30 gives a
                    // due time of 10:30, and a call at 10:20 does nothing.
                    SuccessImportLastRunTime = SynchTimeInfoObj?.SuccessImportLastRunTime ?? new DateTime(1980, 1, 1);
                    // An ImportTime value matching none of the four cases leaves the base
                    // unshifted, so the import is due as soon as the clock passes the last run
                    // time.
                    switch (UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.ImportTime)
                    {
                        case (int)SettingsSyncTimeEnum.MINUTE:
                            SuccessImportLastRunTime = SuccessImportLastRunTime.AddMinutes(UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.ImportSyncInterval);
                            break;
                        case (int)SettingsSyncTimeEnum.HOUR:
                            SuccessImportLastRunTime = SuccessImportLastRunTime.AddHours(UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.ImportSyncInterval);
                            break;
                        case (int)SettingsSyncTimeEnum.DAY:
                            SuccessImportLastRunTime = SuccessImportLastRunTime.AddDays(UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.ImportSyncInterval);
                            break;
                        case (int)SettingsSyncTimeEnum.MONTH:
                            SuccessImportLastRunTime = SuccessImportLastRunTime.AddMonths(UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.ImportSyncInterval);
                            break;
                    }


                    // Both tests must pass: the due time has passed and Utility.CompareDateTime
                    // accepts the current time against the configured start (passed as text) and
                    // end.
                    if (DateTime.Now > SuccessImportLastRunTime
                      && Utility.CompareDateTime(DateTime.Now, UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.ImportStartTime.ToString(), UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.ImportEndTime))
                    {
                        _logger.LogInformation("start salla import");
                        // Only a true result records the run; on false nothing is written, the
                        // stored time stays the same and the next call is due again at once.
                        if (await Import())
                        {
                            regKeyobj.Write(_logger, ImportFlag, SallaHistoryFilePath, SynchTimeInfoObj);
                        }
                        else
                            _logger.LogError("end salla import error appear orthere areno data  ");
                        _logger.LogInformation("end salla import");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("error in SallaServiceIntSync import" + ex.Message);
                    // An exception during the due-time test or the import records flag 2 with the
                    // history object as it was loaded.
                    regKeyobj.Write(_logger, 2, SallaHistoryFilePath, SynchTimeInfoObj);
                }
            }
            catch (Exception e)
            {
                // The outer catch also covers a failed file read or JSON parse; the history object
                // is static, so after a parse error it still holds the previous call's value when
                // it is written here.
                _logger.LogError(e.Message);
                regKeyobj.Write(_logger, 2, SallaHistoryFilePath, SynchTimeInfoObj);
            }
            finally
            {
                // Runs on every path, so the shared semaphore is given back even after an
                // exception.
                _lockImport.Release();
            }
        }
        /// <summary>
        /// Mirrors the import entry method with the export fields, interval unit, window and flag.
        /// </summary>
        public static async Task SallaServiceIntSyncExport(string SallaHistoryFilePath, ILogger logger, UserInfoDTO UserInfoObj)
        {

            try
            {
                await _lockExport.WaitAsync();

                _logger = logger;
                _logger.LogInformation("SallaServiceIntSync export is working now ");

                _UserInfoObj = UserInfoObj;

                if (File.Exists(SallaHistoryFilePath))
                {
                    JsonData = RegKey.ReadFile(_logger, SallaHistoryFilePath);

                    if (!string.IsNullOrEmpty(JsonData))
                    {
                        if (JsonData.Contains("SuccessExportLastRunTime"))
                        {
                            SynchTimeInfoObj = JsonConvert.DeserializeObject<SynchTimeInfo>(JsonData, new JsonConverter[]
                                    { new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm" } });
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

                try
                {

                    SuccessExportLastRunTime = SynchTimeInfoObj?.SuccessExportLastRunTime ?? new DateTime(1980, 1, 1);
                    switch (UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.ExportTime)
                    {
                        case (int)SettingsSyncTimeEnum.MINUTE:
                            SuccessExportLastRunTime = SuccessExportLastRunTime.AddMinutes(UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.ExportSyncInterval);
                            break;
                        case (int)SettingsSyncTimeEnum.HOUR:
                            SuccessExportLastRunTime = SuccessExportLastRunTime.AddHours(UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.ExportSyncInterval);
                            break;
                        case (int)SettingsSyncTimeEnum.DAY:
                            SuccessExportLastRunTime = SuccessExportLastRunTime.AddDays(UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.ExportSyncInterval);
                            break;
                        case (int)SettingsSyncTimeEnum.MONTH:
                            SuccessExportLastRunTime = SuccessExportLastRunTime.AddMonths(UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.ExportSyncInterval);
                            break;
                    }
                    // The clock is read once, so the due-time test and the window test judge the
                    // same instant.
                    DateTime now = DateTime.Now;
                    bool InTimeWindow = Utility.CompareDateTime(now, UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.ExportStartTime, UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.ExportEndTime);

                    if (now > SuccessExportLastRunTime
                        && InTimeWindow)
                    {
                        _logger.LogInformation("start salla export");
                        if (await Export())
                        {
                            regKeyobj.Write(_logger, ExportFlag, SallaHistoryFilePath, SynchTimeInfoObj);
                        }
                        else
                            _logger.LogError("end salla export error appear");
                        _logger.LogInformation("end salla export");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("error in SallaServiceIntSync export" + ex.Message);
                    regKeyobj.Write(_logger, 2, SallaHistoryFilePath, SynchTimeInfoObj);
                }
            }
            catch (Exception e)
            {
                _logger.LogError("export error " + e.Message);
                regKeyobj.Write(_logger, 2, SallaHistoryFilePath, SynchTimeInfoObj);
            }
            finally
            {
                _lockExport.Release();
            }
        }

        /// <summary>
        /// Opens a connection from the stored settings, loads the static query and API classes,
        /// refreshes the token when it is old, then fetches invoices or orders from a start date
        /// and writes them as bills in batches. Returns true only when the last bill write
        /// succeeded and every page was fetched.
        /// </summary>
        public static async Task<bool> Import()
        {
            bool successimport = false;
            // Set when a page after the first can't be fetched; the run then counts as failed.
            bool pageFailed = false;

            CommonDll.MSQLConnection SallaSinstance_Connection = null;
            try
            {
                string connectionstring = "";

                // The stored password is kept encrypted and is decrypted only to build the
                // connection string.
                string decPassword = Cryptography.DecryptCipherTextToPlainText(_UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.Password);

                string IntegratedSecurity = "false";
                // The two branches differ only in the Integrated Security value: true when
                // ConnectionType is true, false otherwise; user ID and password are put in the
                // string in both cases.
                if (_UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.ConnectionType == true)
                {
                    IntegratedSecurity = "true";
                    connectionstring = "Data Source=" + _UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.Servername + ";Initial Catalog=" +
                                       _UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.DbSql + ";Integrated Security=" + IntegratedSecurity + ";Persist Security Info=false;User ID=" + _UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.Username
                                       + ";Password= '" + decPassword + "' ;" +
                                      ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;  MultipleActiveResultSets=True;ApplicationIntent=ReadWrite;";

                }
                else
                {
                    connectionstring = "Data Source=" + _UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.Servername + ";Initial Catalog=" +
                                    _UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.DbSql + ";Integrated Security=" + IntegratedSecurity + ";Persist Security Info=false;User ID=" + _UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.Username
                                    + ";Password= '" + decPassword + "' ;" +
                                   ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;  MultipleActiveResultSets=True;ApplicationIntent=ReadWrite;";
                }
                SallaSinstance_Connection = new CommonDll.MSQLConnection(connectionstring);
                if (!SallaSinstance_Connection.Open(""))
                {
                    _logger.LogError("salla import open connection faild");
                    successimport = false;
                }

                // The logger, connection and settings are handed to the query class before its
                // first call below reads the stored token response.
                SallaServiceApi._logger = SallaIntServiceQuery._logger = _logger;
                SallaIntServiceQuery.connection = SallaSinstance_Connection;
                SallaIntServiceQuery.JsonSettingInfoobj = _UserInfoObj.SettingInfoList[(int)ids.SallaId];
                SallaServiceApi.OAuth2TokenDataObj = SallaIntServiceQuery.GetOAuth2Response();

                SallaServiceApi.SallaOAuth2Obj = _UserInfoObj.SallaOAuth2;
                // Store settings are loaded into the query class from the database before any
                // bills are written.
                SallaIntServiceQuery.SettingData = Utility.GetMnrStoresSetting(_logger, SallaSinstance_Connection);

                // The refresh time defaults to 1980-01-01 when the file is missing; if its text
                // can't be parsed, TryParse leaves the minimum date. Either way the ten-day test
                // below is passed and a refresh is attempted.
                DateTime temptime = new DateTime(1980, 1, 1);
                if (File.Exists(SallaRefreshTokenFilePath))
                {
                    DateTime.TryParse(RegKey.ReadFile(_logger, SallaRefreshTokenFilePath), out var lastdate);
                    temptime = lastdate;
                }

                temptime = temptime.AddDays(10);
                // Example: a refresh recorded at noon on day 1 makes the next one due at noon on
                // day 11 or on the first run after it.
                if (DateTime.Now >= temptime)
                {
                    _logger.LogInformation("salla refresh token in import func");
                    // Only a successful refresh stores the new token and rewrites the date file,
                    // so a failed refresh is retried on the next run.
                    if (await SallaServiceApi.OAuth2RefreshTokenApiAsync())
                    {
                        SallaIntServiceQuery.UpdateSallaOAuth2Response(SallaServiceApi.OAuth2TokenDataObj);
                        // Written with the current culture's default format, which is the same
                        // culture the TryParse above reads it with.
                        File.WriteAllText(SallaRefreshTokenFilePath, DateTime.Now.ToString());
                    }
                    else
                        _logger.LogError("OAuth2RefreshTokenApiAsync faild coulntrefresh token :");
                }

                ImportData ImportRec = Utility.GetMnrImport(_logger, SallaSinstance_Connection);
                SallaIntServiceQuery.ImportRec = ImportRec;
                SallaServiceApi.BillStatusList = SallaIntServiceQuery.GetBillStatusList();
                // At least one of sales bills or return bills must be enabled; the bill type of a
                // disabled kind stays null when passed to GenmnrBills.
                if ((ImportRec.bSellBill == true || ImportRec.bReturnBill == true))
                {
                    BillType BillTypeObj = null;
                    BillType BillReturnTypeObj = null;
                    if (ImportRec.bSellBill == true)
                    {
                        BillTypeObj = Utility.GetmnrBillType(_logger, ImportRec, (int)BillTypeIndex.SallBill, SallaSinstance_Connection);
                    }
                    if (ImportRec.bReturnBill == true)
                    {
                        BillReturnTypeObj = Utility.GetmnrBillType(_logger, ImportRec, (int)BillTypeIndex.SallBillReturn, SallaSinstance_Connection);
                    }
                    // The fetch start is the later of the configured start date and the raw last
                    // successful import time (without the interval). Example: start date day 1 and
                    // last import day 20 give day 20; with no history the start date is used.
                    DateTime time = new DateTime(1980, 1, 1);
                    DateTime InvoiceImportDate = ImportRec.DateStartSync;
                    SallaServiceApi.SuccessImportLastRunTime = SynchTimeInfoObj?.SuccessImportLastRunTime ?? time;
                    if (SallaServiceApi.SuccessImportLastRunTime != time)
                    {
                        if (DateTime.Compare(ImportRec.DateStartSync, SallaServiceApi.SuccessImportLastRunTime) < 0)
                            InvoiceImportDate = SallaServiceApi.SuccessImportLastRunTime;
                    }
                    // An empty bill status list selects the invoice path; otherwise orders are
                    // fetched.
                    if (SallaServiceApi.BillStatusList.Count == 0)
                    {
                        // Page 1 is fetched first to learn the page count. Bills are built from
                        // SallaServiceApi.OrdersDataList, not from the response objects returned
                        // here.
                        var InvoiceResponseobj = await SallaServiceApi.GetOrderInvoices(1, InvoiceImportDate);
                        if (InvoiceResponseobj != null)
                        {
                            if (InvoiceResponseobj.data != null && InvoiceResponseobj.data.Count > 0)
                            {
                                // i counts iterations and j is the page number. Example:
                                // totalPages 4 fetches pages 2, 3 and 4, and 1 or 0 fetches
                                // nothing more. The bound is read from the latest response each
                                // time.
                                for (int i = 1, j = 2; i < InvoiceResponseobj.pagination.totalPages; i++)
                                {
                                    try
                                    {

                                        // Once more than five entries have gathered, they are
                                        // written before the next page is fetched, so a batch
                                        // holds the data of one or more pages.
                                        if (SallaServiceApi.OrdersDataList.Count > 5)
                                        {
                                            // successimport is overwritten by each batch, so it
                                            // reflects only the latest GenmnrBills call.
                                            successimport = SallaIntServiceQuery.GenmnrBills(1, SallaServiceApi.OrdersDataList, BillTypeObj, BillReturnTypeObj);
                                            SallaServiceApi.OrdersDataList.Clear();
                                        }
                                        // A failed page is logged and skipped, and the loop moves
                                        // on to the next page number. The run then counts as
                                        // failed, so the next run starts from the same date and
                                        // fetches that page again.
                                        InvoiceResponseobj = await SallaServiceApi.GetOrderInvoices(j++, InvoiceImportDate);
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.LogError("GetOrderInvoices " + i + ex.Message);
                                        pageFailed = true;
                                    }
                                }
                            }
                            // Writes whatever is left after the last page, including the only
                            // batch when there was just one page.
                            if (SallaServiceApi.OrdersDataList.Count > 0)
                            {
                                successimport = SallaIntServiceQuery.GenmnrBills(1, SallaServiceApi.OrdersDataList, BillTypeObj, BillReturnTypeObj);
                                SallaServiceApi.OrdersDataList.Clear();
                            }

                        }
                        else
                        {
                            // A null first response means nothing was fetched, and the import
                            // counts as failed.
                            successimport = false;
                            _logger.LogError("GetOrderInvoices InvoiceResponseobj  is null flag=1");
                        }
                    }

                    else
                    {
                        // The order path takes the same start date; its batches are written with
                        // the sales bill index rather than 1.
                        var Order_ResponseObj = await SallaServiceApi.GetOrders(1, InvoiceImportDate);
                        if (Order_ResponseObj != null)
                        {
                            if (Order_ResponseObj.data != null && Order_ResponseObj.data.Count > 0)
                            {
                                // This check runs only once, after page 1; pages fetched in the
                                // loop below are not flushed until the loop ends.
                                if (SallaServiceApi.OrdersDataList.Count > 5)
                                {
                                    successimport = SallaIntServiceQuery.GenmnrBills((int)BillTypeIndex.SallBill, SallaServiceApi.OrdersDataList, BillTypeObj, BillReturnTypeObj);
                                    SallaServiceApi.OrdersDataList.Clear();
                                }
                                // Same paging as the invoice loop: page j runs from 2 to
                                // totalPages, and a thrown fetch marks the run failed and moves
                                // on.
                                for (int i = 1, j = 2; i < Order_ResponseObj.pagination.totalPages; i++)
                                {
                                    try
                                    {
                                        Order_ResponseObj = await SallaServiceApi.GetOrders(j++, InvoiceImportDate);
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.LogError("salla GetOrders " + i + " from Order_ResponseObj.pagination.totalPages:" + Order_ResponseObj.pagination.totalPages + ex.Message);
                                        pageFailed = true;
                                    }
                                }
                            }
                            // Writes all remaining orders, possibly every page after the first, in
                            // one GenmnrBills call.
                            if (SallaServiceApi.OrdersDataList.Count > 0)
                            {
                                successimport = SallaIntServiceQuery.GenmnrBills((int)BillTypeIndex.SallBill, SallaServiceApi.OrdersDataList, BillTypeObj, BillReturnTypeObj);
                                SallaServiceApi.OrdersDataList.Clear();
                            }
                        }
                    }
                }
                else
                {
                    _logger.LogError("bSellBill & bReturnBill is false");
                    successimport = false;
                }

                // Closed on the normal path; the catch closes it on the error path.
                SallaSinstance_Connection.Close();
            }
            catch (Exception e)
            {
                // The connection is null if the exception came before it was created, hence the
                // null-conditional call.
                SallaSinstance_Connection?.Close();
                _logger.LogError("salla import error " + e.Message);
                return false;
            }
            // Example: every batch written but page 3 failed gives false, so the history is not
            // advanced and the same start date is used again next time.
            return successimport && !pageFailed;
        }
        /// <summary>
        /// Same connection, static setup and token refresh as Import, then sends product quantities
        /// and prices; returns the result of that single call, or false on any exception.
        /// </summary>
        public static async Task<bool> Export()
        {
            CommonDll.MSQLConnection connection = null;
            bool ResultSendProductQtyAPi = false;
            try
            {
                string connectionstring = "";

                string decPassword = Cryptography.DecryptCipherTextToPlainText(_UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.Password);

                string IntegratedSecurity = "false";
                if (_UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.ConnectionType == true)
                {
                    IntegratedSecurity = "true";
                    connectionstring = "Data Source=" + _UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.Servername + ";Initial Catalog=" +
                                       _UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.DbSql + ";Integrated Security=" + IntegratedSecurity + ";Persist Security Info=false;User ID=" + _UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.Username
                                       + ";Password= '" + decPassword + "' ;" +
                                      ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;  MultipleActiveResultSets=True;ApplicationIntent=ReadWrite;";

                }
                else
                {
                    connectionstring = "Data Source=" + _UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.Servername + ";Initial Catalog=" +
                                    _UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.DbSql + ";Integrated Security=" + IntegratedSecurity + ";Persist Security Info=false;User ID=" + _UserInfoObj.SettingInfoList[(int)ids.SallaId].FormInfo.Username
                                    + ";Password= '" + decPassword + "' ;" +
                                   ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;  MultipleActiveResultSets=True;ApplicationIntent=ReadWrite;";
                }

                connection = new CommonDll.MSQLConnection(connectionstring);
                if (!connection.Open(""))
                {
                    ResultSendProductQtyAPi = false;
                    _logger.LogError("salla export open connection faild");
                }

                SallaServiceApi._logger = SallaIntServiceQuery._logger = _logger;
                SallaIntServiceQuery.connection = connection;
                SallaIntServiceQuery.JsonSettingInfoobj = _UserInfoObj.SettingInfoList[(int)ids.SallaId];
                SallaServiceApi.OAuth2TokenDataObj = SallaIntServiceQuery.GetOAuth2Response();
                SallaServiceApi.SallaOAuth2Obj = _UserInfoObj.SallaOAuth2;

                SallaIntServiceQuery.SettingData = Utility.GetMnrStoresSetting(_logger, connection);

                DateTime temptime = new DateTime(1980, 1, 1);
                if (File.Exists(SallaRefreshTokenFilePath))
                {
                    DateTime.TryParse(RegKey.ReadFile(_logger, SallaRefreshTokenFilePath), out var lastdate);
                    temptime = lastdate;
                }

                temptime = temptime.AddDays(10);
                if (DateTime.Now >= temptime)
                {
                    _logger.LogInformation("salla refresh token in export func");
                    if (await SallaServiceApi.OAuth2RefreshTokenApiAsync())
                    {
                        SallaIntServiceQuery.UpdateSallaOAuth2Response(SallaServiceApi.OAuth2TokenDataObj);
                        File.WriteAllText(SallaRefreshTokenFilePath, DateTime.Now.ToString());
                    }
                    else
                        _logger.LogError("salla couldnt refresh token in export func");
                }

                // Receives the due time computed by the export entry method. Example: last export
                // at 08:00 with HOUR and interval 2 passes 10:00, not 08:00.
                SallaIntServiceQuery.SuccessExportLastRunTime = SuccessExportLastRunTime;
                ResultSendProductQtyAPi = await SallaIntServiceQuery.SendProductsQty_Price();
                _logger.LogInformation("finish update prices and qty");
                connection.Close();
            }
            catch (Exception e)
            {
                connection?.Close();
                _logger.LogError("salla export  error " + e.Message);
                return false;
            }

            // False when the send reports failure; a refresh failure alone doesn't change this
            // result.
            return ResultSendProductQtyAPi;
        }

        /// <summary>
        /// Sets none of the static fields itself, so it uses the logger and API state left by the
        /// latest Import or Export.
        /// </summary>
        public static async Task<bool> Subscription_Details()
        {
            try
            {
                var response = await SallaServiceApi.Subscriptions();
                if (response != null)
                {
                    // A response whose Data is null or empty skips every check and ends in true.
                    if (response.Data != null && response.Data.Count > 0)
                    {
                        // A null End_Date becomes a non-empty fallback, so it reaches the parse
                        // below; only an empty string takes the else branch.
                        if (!string.IsNullOrEmpty(response.Data[0]?.End_Date ?? "1980-1-1"))
                        {
                            // A null or unparseable End_Date leaves endDate at the minimum date,
                            // which is always in the past, so the method returns false.
                            DateTime.TryParse(response.Data[0].End_Date, out var endDate);
                            if (DateTime.Now > endDate)
                            {
                                // Logs the parsed end date along with the expiry message.
                                _logger.LogInformation("انتهاء الاشتراك أو الفترة التجريبية  ضمن تطبيق سلة حتى تاريخ " + endDate.ToString());
                                return false;
                            }
                        }
                        else
                        {
                            _logger.LogInformation("انتهاء الاشتراك أو الفترة التجريبية  ضمن تطبيق سلة ");
                            return false;
                        }
                    }
                }
                else
                {
                    _logger.LogInformation("انتهاء الاشتراك أو الفترة التجريبية  ضمن تطبيق سلة , Subscriptions فشل");
                    return false;
                }
            }
            catch (Exception e)
            {
                _logger.LogError("salla Subscription_Details  error " + e.Message);
                return false;
            }
            // Reached when the first end date lies in the future or no subscription data came
            // back.
            return true;
        }

    }

}
