using ClassLibrary;
using MDSIntegration.ViewModels;
using MDSIntServiceApi;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ServiceSetting;
using static ServiceSetting.EfaturaEnums;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MdsIntService
{
    /// <summary>
    /// Runs one scheduled MDS pass on the database of Setting.json entry 3: log in to MDS with the
    /// mnrDistOptions user and the company of entry 0, export the tables changed since the last
    /// export, then import the bills MDS hands over. Each runs only when its interval since its last
    /// success has passed and the time is inside its window; MdsHistory.json records the result.
    /// </summary>
    public class MDSIntServiceSync
    {
        static RegKey regKeyobj = new RegKey();
        private static readonly int ImportFlag = 1;
        private static readonly int ExportFlag = 0;
        private static readonly int MdsId = 3;
        private static SynchTimeInfo SynchTimeInfoObj = new SynchTimeInfo();
        static public SemaphoreSlim _lock = new SemaphoreSlim(1);

        public static async Task MdsServiceIntSync(string MdsHistoryFilePath, ILogger logger, UserInfoDTO UserInfoobj)
        {
            await _lock.WaitAsync();
            CommonDll.MSQLConnection connection = null;
            try
            {
                FormInfo FormInfo = UserInfoobj.SettingInfoList[MdsId].FormInfo;
                string JsonData = File.Exists(MdsHistoryFilePath) ? RegKey.ReadFile(logger, MdsHistoryFilePath) : "";
                SynchTimeInfoObj = JsonData.Contains("SuccessExportLastRunTime") ? JsonConvert.DeserializeObject<SynchTimeInfo>(JsonData) : new SynchTimeInfo();

                bool export = DateTime.Now > DueTime(SynchTimeInfoObj.SuccessExportLastRunTime, FormInfo.ExportTime, FormInfo.ExportSyncInterval)
                    && Utility.CompareDateTime(DateTime.Now, FormInfo.ExportStartTime, FormInfo.ExportEndTime);
                bool import = DateTime.Now > DueTime(SynchTimeInfoObj.SuccessImportLastRunTime, FormInfo.ImportTime, FormInfo.ImportSyncInterval)
                    && Utility.CompareDateTime(DateTime.Now, FormInfo.ImportStartTime, FormInfo.ImportEndTime);
                if (!export && !import)
                    return;

                connection = DBConnection.MSQLConnection(logger, UserInfoobj.SettingInfoList[MdsId]);
                if (connection == null || !connection.Open(""))
                    throw new Exception("mds open connection faild");
                MdsIntServiceQuery._logger = logger;
                MdsIntServiceQuery.connection = connection;
                MdsIntServiceQuery query = new MdsIntServiceQuery();

                if (export)
                {
                    MdsTokenServiceApi api = new MdsTokenServiceApi();
                    UserAuthenticate UserAuthenticateObj = MdsIntServiceQuery.GetUserAuthenticate() ?? throw new Exception("mds user not read");
                    UserAuthenticateObj.company = UserInfoobj.SettingInfoList[0].FormInfo.CompanyName;
                    api.Token = await api.GetToken(UserAuthenticateObj, logger);
                    regKeyobj.Write(logger, api.Token != "" && await Export(query, api, logger) ? ExportFlag : 2, MdsHistoryFilePath, SynchTimeInfoObj);
                }
                if (import)
                    regKeyobj.Write(logger, await Import(query, logger) ? ImportFlag : 2, MdsHistoryFilePath, SynchTimeInfoObj);
            }
            catch (Exception ex)
            {
                logger.LogError("MdsServiceIntSync " + ex.Message);
                regKeyobj.Write(logger, 2, MdsHistoryFilePath, SynchTimeInfoObj);
            }
            finally
            {
                connection?.Close();
                _lock.Release();
            }
        }

        /// <summary>
        /// The last success plus the interval in its unit (0 minutes, 1 hours, 2 days, 3 months);
        /// no success yet counts from 1980, so the job is due at once.
        /// </summary>
        static DateTime DueTime(DateTime? LastRunTime, int Unit, int Interval)
        {
            DateTime time = LastRunTime ?? new DateTime(1980, 1, 1);
            switch (Unit)
            {
                case (int)SettingsSyncTimeEnum.MINUTE: return time.AddMinutes(Interval);
                case (int)SettingsSyncTimeEnum.HOUR: return time.AddHours(Interval);
                case (int)SettingsSyncTimeEnum.DAY: return time.AddDays(Interval);
                case (int)SettingsSyncTimeEnum.MONTH: return time.AddMonths(Interval);
            }
            return time;
        }

        /// <summary>
        /// Sends every table's rows changed since the last successful export in one MnrToMds body;
        /// false when a table could not be read or MDS does not accept the body.
        /// </summary>
        public static async Task<bool> Export(MdsIntServiceQuery query, MdsTokenServiceApi api, ILogger logger)
        {
            MdsIntServiceQuery.SuccessExportLastRunTime = SynchTimeInfoObj.SuccessExportLastRunTime ?? new DateTime(1980, 1, 1);
            MnrToMdsViewModel MnrToMdsObj = new MnrToMdsViewModel
            {
                DistQuizList = query.GetDistQuiz(),
                DistQuizItemList = query.GetDistQuizItem(),
                DistMultiAnswerList = query.GetDistMultiAnswer(),
                AccList = query.GetAcc(),
                AccItemList = query.GetAccItem(),
                QuizVisitAnswerList = query.GetQuizVisitAnswer(),
                DistUnitQuizList = query.GetDistUnitQuiz(),
                RackPortionList = query.GetRackPortion(),
                RackPortionItemList = query.GetRackPortionItem(),
                DistContGrpList = query.GetDistContGrp(),
                DistTermsList = query.GetDistTerms(),
                FileInfoList = query.GetFileInfo(),
                CurHistoryList = query.GetCurHistory(),
                FileOptionList = query.GetFileOption(),
                UserObjectList = query.GetUserObject(),
                UsersList = query.GetUsers(),
                UserDiscSecList = query.GetUserDiscSec(),
                ImageList = query.GetImage(),
                DistSMSList = query.GetDistSMS(),
                GrpList = query.GetGrp(),
                GrpItemList = query.GetGrpItem(),
                CheckAccList = query.GetCheckAcc(),
                DistUnitLocationList = query.GetDistUnitLocation(),
                StoreList = query.GetStore(),
                MdsversionList = query.GetMdsversion(),
                DistPathsList = query.GetDistPaths()
            };
            if (typeof(MnrToMdsViewModel).GetProperties().Any(p => p.GetValue(MnrToMdsObj) == null))
                return false;
            RequestResult result = await api.MnrToMds(JsonConvert.SerializeObject(MnrToMdsObj), logger);
            if (result?.Success != true)
                logger.LogError("MnrToMds not accepted " + result?.Message);
            return result?.Success == true;
        }

        /// <summary>
        /// Writes each batch of bills MDS hands over in one transaction, then its log rows; false
        /// when MDS could not be read or a batch was rolled back.
        /// </summary>
        public static async Task<bool> Import(MdsIntServiceQuery query, ILogger logger)
        {
            var MdsToMnrList = await new MDSServiceApi().MdsToMnr(logger);
            if (MdsToMnrList == null)
                return false;
            bool result = true;
            foreach (MdsToMnrViewModel MdsToMnrObj in MdsToMnrList)
                result = query.AddTotalBill(MdsToMnrObj) && query.AddLogFile(MdsToMnrObj) && result;
            return result;
        }
    }
}
