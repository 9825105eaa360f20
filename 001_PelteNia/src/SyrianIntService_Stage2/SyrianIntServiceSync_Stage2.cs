/*
 * Schedules and runs the bill export. SyrianServiceIntSync uses the saved history file and the
 * export settings to decide whether a pass is due, then runs CallPack once per configured
 * database. CallPack builds a connection string, opens the connection and hands it and the logger
 * to the query and API classes through their static fields. It then loads the company settings,
 * logs in if no token is cached, sends each unsent bill and records each successful reply. The
 * semaphore keeps passes from overlapping, and every pass that runs rewrites the history file,
 * with flag 2 on failure.
 */
using ClassLibrary;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using static ServiceSetting.EfaturaEnums;

namespace SyrianIntService_Stage2
{

    public static class SyrianIntServiceSync_Stage2
    {
        /// <summary>
        /// Flag written to the history after a good pass and passed to CallPack as SyncFlag;
        /// nothing here changes it from 0.
        /// </summary>
        private static int ExportFlag = 0;
        static ServiceSetting.RegKey regKeyobj = new ServiceSetting.RegKey();
        private static SynchTimeInfo SynchTimeInfoObj = new SynchTimeInfo();
        private static string JsonData = "";
        /// <summary>
        /// One-slot gate, so overlapping calls wait instead of sharing the static connection and
        /// token.
        /// </summary>
        public static SemaphoreSlim _lock = new SemaphoreSlim(1);
        public static SqlConnection Syrianinstance_Connection = null;
        private static readonly object Syrianpadlock = new object();
        /// <summary>
        /// Built from settings by CallPack when empty; each database's pass empties it first.
        /// </summary>
        public static string connectionString = "";

        /// <summary>
        /// Returns true when no pass is due or every database's pass succeeded. It returns false
        /// when any pass failed or an exception was caught.
        /// </summary>
        public static async Task<bool> SyrianServiceIntSync(string SyrianHistoryFilePath, ILogger _logger, JsonSettingInfo JsonSettingInfo)
        {
            try
            {
                await _lock.WaitAsync();
                // A missing or empty history file leaves no last run time, so the 1980 default
                // below lets the interval check pass.
                if (File.Exists(SyrianHistoryFilePath))
                {
                    JsonData = ServiceSetting.RegKey.ReadFile(_logger, SyrianHistoryFilePath);
                    if (!string.IsNullOrEmpty(JsonData))
                        SynchTimeInfoObj = JsonConvert.DeserializeObject<SynchTimeInfo>(
                    JsonData,
                    new JsonConverter[] { new IsoDateTimeConverter() { DateTimeFormat = "yyyy-MM-dd HH:mm" }
                });
                    else
                        SynchTimeInfoObj = new SynchTimeInfo();
                }
                else
                {
                    SynchTimeInfoObj = new SynchTimeInfo();
                }


                // With a last success at 10:00, MINUTE and an interval of 15, NextTimeToRun is
                // 10:15, and a pass runs only after that. An unknown ExportTime adds nothing, so
                // any time after the last success qualifies.
                DateTime NextTimeToRun = SynchTimeInfoObj.SuccessExportLastRunTime ?? new DateTime(1980, 1, 1);
                switch (JsonSettingInfo.FormInfo.ExportTime)
                {
                    case (int)SettingsSyncTimeEnum.MINUTE:
                        NextTimeToRun = NextTimeToRun.AddMinutes(JsonSettingInfo.FormInfo.ExportSyncInterval);
                        break;
                    case (int)SettingsSyncTimeEnum.HOUR:
                        NextTimeToRun = NextTimeToRun.AddHours(JsonSettingInfo.FormInfo.ExportSyncInterval);
                        break;
                    case (int)SettingsSyncTimeEnum.DAY:
                        NextTimeToRun = NextTimeToRun.AddDays(JsonSettingInfo.FormInfo.ExportSyncInterval);
                        break;
                    case (int)SettingsSyncTimeEnum.MONTH:
                        NextTimeToRun = NextTimeToRun.AddMonths(JsonSettingInfo.FormInfo.ExportSyncInterval);
                        break;
                    default:
                        break;
                }
                bool isOk = true;
                // A pass runs only once the interval is over and inside the time window.
                if (DateTime.Now > NextTimeToRun && ClassLibrary.Utility.CompareDateTime(DateTime.Now, JsonSettingInfo.FormInfo.ExportStartTime, JsonSettingInfo.FormInfo.ExportEndTime))
                {
                    // Each database of the list is a company of its own (connection, tax account
                    // and token); an empty list falls back to the single DbSql database.
                    if (JsonSettingInfo.FormInfo.DatabaseList.Count == 0)
                        JsonSettingInfo.FormInfo.DatabaseList.Add(new Database() { DatabaseName = JsonSettingInfo.FormInfo.DbSql });
                    foreach (Database database in JsonSettingInfo.FormInfo.DatabaseList)
                    {
                        // CallPack takes the catalog from DbSql, so this points the pass at the
                        // current database.
                        JsonSettingInfo.FormInfo.DbSql = database.DatabaseName;
                        connectionString = SyrianIntServiceApi_Stage2.token = "";
                        // The &= lets later databases still run after one fails, while the final
                        // result stays false.
                        isOk &= await CallPack(_logger, ExportFlag, JsonSettingInfo);
                    }
                    // CallPack reports failure by return value rather than by throwing, so a failed
                    // database writes flag 2 to the history, as a throw below does.
                    regKeyobj.Write(_logger, isOk ? ExportFlag : 2, SyrianHistoryFilePath, SynchTimeInfoObj);
                }
                // Reached whether or not a pass ran; when no pass is due, the history file is left
                // unchanged.
                _lock.Release();
                return isOk;
            }
            catch (Exception ex)
            {
                // An exception anywhere above, including from the history read, records flag 2.
                regKeyobj.Write(_logger, 2, SyrianHistoryFilePath, SynchTimeInfoObj);
                _logger.LogError(ex.Message);
                _lock.Release();
                return false;
            }
        }

        /// <summary>
        /// Runs the export for the database named in DbSql. It returns true when the pass completed
        /// and false after logging any exception; SyncFlag is not read.
        /// </summary>
        public static async Task<bool> CallPack(ILogger _logger, int SyncFlag, JsonSettingInfo JsonSettingInfo)
        {
            try
            {
                if (string.IsNullOrEmpty(connectionString))
                {
                    // The stored password is decrypted for the connection string. Both branches
                    // build the same string except for the Integrated Security value.
                    string passwordWindows = Cryptography.DecryptCipherTextToPlainText(JsonSettingInfo.FormInfo.Password);
                    string isIntegratedString = "false";
                    if (JsonSettingInfo.FormInfo.ConnectionType)
                    {
                        isIntegratedString = "true";
                        connectionString = "Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo.FormInfo.DbSql + ";Integrated Security=" + isIntegratedString + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Password= '" +
                          passwordWindows + "' ;Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;  MultipleActiveResultSets=True;";
                    }
                    else
                    {
                        connectionString = "Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo.FormInfo.DbSql + ";Integrated Security=" + isIntegratedString + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Password= '" +
                          passwordWindows + "' ;Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;  MultipleActiveResultSets=True;";
                    }
                }

                // A new connection on each call, closed at the end of the pass; the static
                // references below point at it.
                Syrianinstance_Connection = new SqlConnection(connectionString);
                Syrianinstance_Connection.Open();

                SyrianIntServiceQuery.connection = Syrianinstance_Connection;
                SyrianIntServiceQuery._logger = _logger;
                SyrianIntServiceApi_Stage2._logger = _logger;

                SyrianIntServiceQuery syrianIntServiceQuery = new SyrianIntServiceQuery();
                // The same settings object goes to both classes so they share one URL, tax number
                // and name. The call also updates the DateStartSync used by the bill query.
                SyrianIntServiceQuery.companyInformation = SyrianIntServiceApi_Stage2.companyInformation = syrianIntServiceQuery.GetCompanyInfo();

                SyrianIntClassLibrary_Stage2.LoginInfo loginInfo = new SyrianIntClassLibrary_Stage2.LoginInfo
                {
                    userName = SyrianIntServiceApi_Stage2.companyInformation.Account,
                    passWord = SyrianIntServiceApi_Stage2.companyInformation.Password,
                    taxNumber = SyrianIntServiceApi_Stage2.companyInformation.TaxNum,
                };
                // The token is cached statically and only fetched when empty; each database's pass
                // empties it first.
                if (string.IsNullOrEmpty(SyrianIntServiceApi_Stage2.token))
                {
                    SyrianIntServiceApi_Stage2.token = await SyrianIntServiceApi_Stage2.LoginOnSyrianTaxSys(loginInfo);
                }
                // An empty token means the login failed; nothing is sent, and the pass still
                // returns true.
                if (SyrianIntServiceApi_Stage2.token != "")
                {

                    System.Collections.Generic.List<SyrianIntClassLibrary_Stage2.BillRequest> Bills = await syrianIntServiceQuery.GetAllmnrBillNotSync();
                    // Bills are sent one at a time. A null or non-OK response gets no integration
                    // row, and AddBillIntegration's result does not affect the pass result.
                    for (int i = 0; i < Bills.Count; i++)
                    {
                        SyrianIntClassLibrary_Stage2.BillResponse billResponse = await SyrianIntServiceApi_Stage2.SendBillApi(Bills[i]);
                        if (billResponse != null && billResponse.IsOK)
                        {
                            syrianIntServiceQuery.AddBillIntegration(Bills[i], billResponse);
                        }
                    }
                }
                else
                {
                    _logger.LogError("token is empty " + loginInfo.userName + " " + loginInfo.taxNumber);
                }
                Syrianinstance_Connection.Close();
            }
            catch (Exception ex)
            {
                _logger.LogError("error syrian CallPack" + ex.Message);
                Syrianinstance_Connection.Close();
                return false;
            }
            return true;
        }


    }
}
