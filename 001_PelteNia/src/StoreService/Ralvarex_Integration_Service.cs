/*
 * Runs as a Windows service whose timer fires every ten seconds. On each tick it builds the
 * install-folder paths once, makes sure a settings file exists and loads that file once into a
 * static object. It then reads the saved subscription from the authorization file under a
 * semaphore and asks the subscription API for a fresh one when the last check is three or more
 * days old. The tick stops there if the subscription demands a newer app version. Otherwise it
 * starts each integration whose OId code the subscription lists; these integrations share the
 * static settings object and path fields, and each logs its own errors.
 */
using System;
using MdsIntService;
using VertexIntService;
using SaudiIntService;
using SallaIntService;
using SyrianIntService_Stage2;
using PelteNia;
using System.IO;
using System.Net;
using ClassLibrary;
using DTTSIntService;
using Newtonsoft.Json;
using ServiceSetting;
using WindowsServiceTest;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Globalization;

namespace StoreService
{
    public class Ralvarex_Integration_Service : System.ServiceProcess.ServiceBase
    {

        private static String CurrentPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "/Data/";
        private static String FilePath = "";
        /// <summary>
        /// Filled in on the first tick from FilePath; the integration methods read them, so they
        /// stay empty until Process has run once.
        /// </summary>
        private static string VertexHistoryFilePath, DttsHistoryFilePath, MdsHistoryFilePath, SallaHistoryFilePath, SallaRefreshTokenFilePath, SaudiHistoryFilePath, SyrianHistoryFilePath, ElbeviaWebHistoryFilePath, AuthFilePath;
        private static string SettingFilePath = "";

        /// <summary>
        /// Compared with the subscription's minorVersion before the integrations start, and sent
        /// with the subscription request.
        /// </summary>
        private static double AppVersion = 9.1;

        private System.ComponentModel.IContainer components;
        private System.Threading.Timer _timer;
        /// <summary>
        /// OnStop sets this on the service control thread, and timer callbacks read it on pool
        /// threads; volatile makes each read see the latest value.
        /// </summary>
        private volatile bool bStopFlag = false;
        /// <summary>
        /// Loaded from the settings file only while null, so edits to the file take effect only
        /// after a restart. Every integration receives this same object, and SallaService writes
        /// its OAuth fields into it.
        /// </summary>
        private static UserInfoDTO UserInfoobj = null;
        private Guid TenantID = Guid.Empty;
        /// <summary>
        /// Replaced on each tick from the authorization file when that file has usable content, or
        /// by the API result during a refresh.
        /// </summary>
        private static Subscribe _subscribe = null;
        /// <summary>
        /// Kept for the process lifetime once the first refresh obtains it; later refreshes skip
        /// the API and only move the check date.
        /// </summary>
        private static string AuthToken = "";
        private readonly ILogger<Ralvarex_Integration_Service> _logger;
        private static Apis Api = new Apis();
        /// <summary>
        /// Has one slot, so only one tick at a time reads the authorization file and may rewrite
        /// it. Ticks can overlap because the timer does not wait for Process.
        /// </summary>
        public static SemaphoreSlim _authpadlock = new SemaphoreSlim(1);
        public static bool UpgradeDatabase = false;

        public Ralvarex_Integration_Service(ILogger<Ralvarex_Integration_Service> logger)
        {
            _logger = logger;
            InitializeComponent();
        }

        public void onDebug()
        {
            // Lets the service start from a debugger or console without the service control
            // manager; OnStart does not use the arguments.
            OnStart(null);
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                bStopFlag = false;

                // Due time 0 and period 10000 ms: the first tick runs at once, then every ten
                // seconds on a pool thread, whether or not the previous tick has finished.
                _timer = new System.Threading.Timer(new System.Threading.TimerCallback(Process), null, 0, 10000);
            }
            catch (Exception ex)
            {
                _logger.LogError("in OnStart  " + ex.Message);
                bStopFlag = false;

            }
        }


        /// <summary>
        /// Async void because it is the TimerCallback, so the timer never sees its completion; all
        /// its work sits in try blocks that log instead of throwing.
        /// </summary>
        private async void Process(Object state)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            if (bStopFlag == false)
            {
                try
                {

                    // Runs on the first tick only. Every data file sits in the fixed install
                    // folder, and the auth path, settings path and version are copied into Config
                    // for code outside this class.
                    if (string.IsNullOrEmpty(FilePath))
                    {
                        FilePath = @"C:\Program Files (x86)\Ralvarex Integration/";

                        RalvaRex_Integration_Service.Config.Pathes.FilePath = FilePath;
                        VertexHistoryFilePath = FilePath + "VertexHistory.json";
                        DttsHistoryFilePath = FilePath + "DttsHistory.json";
                        MdsHistoryFilePath = FilePath + "MdsHistory.json";
                        SallaHistoryFilePath = FilePath + "SallaHistory.json";
                        SallaRefreshTokenFilePath = FilePath + "SallaRefreshToken.json";
                        SaudiHistoryFilePath = FilePath + "SaudiHistory.json";
                        SyrianHistoryFilePath = FilePath + "SyrianHistory.json";
                        ElbeviaWebHistoryFilePath = FilePath + "ElbeviaWebHistory.json";
                        RalvaRex_Integration_Service.Config.Pathes.AuthFilePath = AuthFilePath = FilePath + "Authorize.json";
                        RalvaRex_Integration_Service.Config.Pathes.SettingFilePath = SettingFilePath = FilePath + "Setting.json";
                        RalvaRex_Integration_Service.Config.AppVersion = AppVersion;

                    }


                    // Seeds defaults so ReadJsonInfo has a file to load; if CreateFile fails it
                    // only logs, and the read then logs its own failure.
                    if (!File.Exists(SettingFilePath))
                    {
                        RegKey.CreateFile(_logger, SettingFilePath);
                    }

                    if (UserInfoobj == null)
                        UserInfoobj = RegKey.ReadJsonInfo(_logger, SettingFilePath);

                    // Reads entry 0 of the settings list; a null settings object or an empty list
                    // throws here, and the outer catch ends the tick.
                    var companyname = UserInfoobj.SettingInfoList[0].FormInfo.CompanyName;
                    //  Here Authorization


                    try
                    {
                        // Every path out of the try below calls Release, both after the refresh
                        // logic and in the catch.
                        await _authpadlock.WaitAsync();

                        if (File.Exists(AuthFilePath))
                        {
                            try
                            {
                                using (var fileStream = new FileStream(AuthFilePath, FileMode.Open,
                                 FileAccess.Read, FileShare.Read))
                                using (var reader = new StreamReader(fileStream))
                                {
                                    var content = reader.ReadToEnd();


                                    // A file that is empty or lacks the text Name leaves
                                    // _subscribe as it was, which on the first tick is null. The
                                    // dereference below then throws, the catch releases the
                                    // semaphore, and the null check further down skips the
                                    // integrations.
                                    if (!string.IsNullOrEmpty(content) && content.Contains("Name"))
                                    {
                                        _subscribe = JsonConvert.DeserializeObject<Subscribe>(content);
                                    }
                                }
                            }
                            catch (IOException ioEx)
                            {

                                _logger?.LogError(ioEx, "File locked or inaccessible: {0}", AuthFilePath);
                            }
                        }
                        else
                        {
                            // With no authorization file, an empty Subscribe is used; the file is
                            // first written when the refresh block below saves it.
                            _subscribe = new Subscribe();

                        }



                        var CheckAuthorizeDateobj = _subscribe.CheckAuthorizeDate;


                        // Reading Value throws when no date is set; the catch below logs it, and
                        // no refresh is tried on that tick.
                        DateTime targetDate = CheckAuthorizeDateobj.Value;
                        // A refresh is due three days after the last check: a check at 10:00 on
                        // day 1 makes the first tick at or after 10:00 on day 4 refresh.
                        DateTime newDate = targetDate.AddDays(3);

                        // Compare with how many days differ
                        if (DateTime.Now >= newDate)
                        {

                            _logger.LogInformation("CheckAuthorizeDate " + targetDate);
                            _logger.LogInformation("we will call manager api to refresh ");
                            _logger.LogInformation("companyname " + companyname);

                            // With no company name nothing is written, so the check date stays old
                            // and this block is entered again on every tick.
                            if (!string.IsNullOrEmpty(companyname))
                            {
                                if (string.IsNullOrEmpty(AuthToken))
                                {
                                    // The token is requested only when none is cached; an empty
                                    // result leaves the check date unchanged, so the next tick
                                    // tries again.
                                    AuthToken = await Api.ApiAuth(_logger, UserInfoobj);

                                    if (!string.IsNullOrEmpty(AuthToken))
                                    {
                                        var result = await Api.GetSubscriptionsByName(_logger, UserInfoobj.SettingInfoList[0], AppVersion, AuthToken);
                                        if (result != null)
                                        {
                                            // A result with no OId codes is dropped, and the file,
                                            // _subscribe and the check date stay as they were.
                                            if (result.OId != null && result.OId.Count > 0)
                                            {
                                                //Reset CheckAuthorizeDate

                                                result.CheckAuthorizeDate = DateTime.Now;
                                                // The new subscription carries the reset date and
                                                // replaces both the in-memory copy and the file.
                                                var Authfile = JsonConvert.SerializeObject(result);
                                                _subscribe = result;
                                                System.IO.File.WriteAllText(AuthFilePath, Authfile);
                                            }

                                        }
                                        else
                                        {
                                            // A null result still resets and saves the date, so
                                            // the API is not asked again for three days.
                                            _subscribe.CheckAuthorizeDate = DateTime.Now;
                                            var Authfile = JsonConvert.SerializeObject(_subscribe);
                                            System.IO.File.WriteAllText(AuthFilePath, Authfile);
                                        }

                                    }
                                }
                                else
                                {
                                    // Reached when a token was cached on an earlier tick. No API
                                    // call is made; the current subscription's date is reset and
                                    // saved, which pushes the next check three days out.
                                    _subscribe.CheckAuthorizeDate = DateTime.Now;
                                    var Authfile = JsonConvert.SerializeObject(_subscribe);
                                    System.IO.File.WriteAllText(AuthFilePath, Authfile);
                                    _logger.LogError("AuthToken name is empty");

                                }
                            }
                            else
                            {
                                _logger.LogError("company name is empty");

                            }
                        }

                        _authpadlock.Release();
                    }
                    catch (Exception ex)
                    {
                        _authpadlock.Release();
                        _logger.LogError("in Main thrid CheckAuthorizeDate " + ex.Message);
                    }
                    if (_subscribe != null)
                    {
                        if (_subscribe.OId != null && _subscribe.OId.Count > 0)
                        {
                            // A subscription that lists codes and requires a higher version ends
                            // the tick before any integration starts. With AppVersion 9.1 and
                            // minorVersion 9.2, only the log entry is made, and this repeats on
                            // every tick.
                            if (AppVersion < _subscribe.minorVersion && _subscribe.minorVersion != null)
                            {

                                _logger.LogError("يرجى تحديث التطبيق إلى النسخة {RequiredVersion} أو أحدث. النسخة الحالية: {CurrentVersion}.", _subscribe.minorVersion, AppVersion);
                                return;
                            }
                        }

                        // A null OId list throws here, and the outer catch logs it.
                        if (_subscribe.OId.Count > 0)
                        {
                            // Parallel.Invoke waits for every lambda, but each integration method
                            // is async void and returns at its first await. The syncs therefore
                            // keep running after Process finishes and may still be running when
                            // the next tick starts them again.
                            System.Threading.Tasks.Parallel.Invoke(
                            () =>
                            {
                                // OId codes map to integrations: 1001 Vertex, 1002 DTTS, 1004
                                // Syrian stage 1, 1005 Saudi, 1006 MDS, 1007 Salla, 1009
                                // ElbeviaWeb.
                                if (_subscribe.OId.Contains(int.Parse("1001")))
                                {
                                    VertexService(UserInfoobj);
                                }


                            },
                            () =>
                            {

                                if (_subscribe.OId.Contains(int.Parse("1002")))
                                {
                                    DTTSService(_subscribe, UserInfoobj);
                                }

                            },
                                () =>
                                {

                                    if (_subscribe.OId.Contains(int.Parse("1004")))
                                    {
                                        SyrianService_Stage1(UserInfoobj);
                                    }

                                },
                                () =>
                                {

                                    if (_subscribe.OId.Contains(int.Parse("1005")))
                                    {
                                        SaudiService(UserInfoobj);
                                    }

                                },
                                () =>
                                {

                                    if (_subscribe.OId.Contains(int.Parse("1006")))
                                    {
                                        MDSService(UserInfoobj);
                                    }

                                },
                                () =>
                                {

                                    if (_subscribe.OId.Contains(int.Parse("1007")))
                                    {
                                        try
                                        {
                                            SallaService(_subscribe, UserInfoobj);

                                        }
                                        catch (Exception ex)
                                        {

                                            _logger.LogError("SallaService " + ex.Message);

                                        }
                                    }

                                },
                                () =>
                                {

                                    if (_subscribe.OId.Contains(int.Parse("1009")))
                                    {
                                        ElbeviaWebService(UserInfoobj);
                                    }

                                }

                        );
                        }
                        else
                        {
                            // Logged on every tick while the subscription lists no codes.
                            _logger.LogError("there is zero subsecriber _subscribe.OId.Count =0");

                        }
                    }
                }
                catch (Exception ex)
                {

                    _logger.LogError("in Main thrid " + ex.Message);

                }

            }


        }




        /// <summary>
        /// Exceptions of an async void method are not seen by the catch blocks in Process, so each
        /// integration catches and logs its own.
        /// </summary>
        private async void VertexService(UserInfoDTO UserInfoobj)
        {
            try
            {
                VertexIntServiceSync._logger = _logger;
                // Settings entry 1 holds the Vertex configuration; the logger reaches the sync
                // class through a static field set just before the call.
                await VertexIntServiceSync.VertexServiceIntSync(VertexHistoryFilePath, UserInfoobj.SettingInfoList[1]);
            }
            catch (Exception ex)
            {
                _logger.LogError("VertexService " + ex.Message);
            }
        }
        private async void DTTSService(Subscribe _subscribe, UserInfoDTO UserInfoobj)
        {
            try
            {
                // Reading userCount.Value throws when the subscription has no count, and DTTS then
                // does not start on this tick; its settings are entry 2.
                DTTSIntServiceSync.userCount = _subscribe.userCount.Value;
                DTTSIntServiceSync.EmailTo = _subscribe.email;
                await DTTSIntServiceSync.DTTSServiceIntSync(DttsHistoryFilePath, _logger, UserInfoobj.SettingInfoList[2]);
            }
            catch (Exception ex)
            {
                _logger.LogError("DTTSService " + ex.Message);
            }
        }

        private async void SyrianService_Stage1(UserInfoDTO UserInfoobj)
        {
            try
            {
                // Started for code 1004 and reads settings entry 6.
                await SyrianIntServiceSync_Stage2.SyrianServiceIntSync(SyrianHistoryFilePath, _logger, UserInfoobj.SettingInfoList[6]);
            }
            catch (Exception ex)
            {
                _logger.LogError("SyrianService_Stage1 " + ex.Message);
            }
        }

        private async void SyrianService_Stage2(UserInfoDTO UserInfoobj)
        {
            try
            {
                await SyrianIntServiceSync_Stage2.SyrianServiceIntSync(SyrianHistoryFilePath, _logger, UserInfoobj.SettingInfoList[6]);
            }
            catch (Exception ex)
            {
                _logger.LogError("SyrianService_Stage2 " + ex.Message);
            }
        }
        private async void SaudiService(UserInfoDTO UserInfoobj)
        {
            try
            {
                _logger.LogInformation("FilePath" + FilePath);
                // Points the Saudi sync at the Data folder inside the install folder, which the
                // first tick has set by now; its settings are entry 5.
                SaudiIntServiceSync.CurrentPath = FilePath + "Data/";
                await SaudiIntServiceSync.SaudiServiceIntSync(SaudiHistoryFilePath, _logger, UserInfoobj.SettingInfoList[5]);
            }
            catch (Exception ex)
            {
                _logger.LogError("SaudiService " + ex.Message);
            }
        }

        private async void MDSService(UserInfoDTO UserInfoobj)
        {
            try
            {
                // Receives the whole settings object instead of a single entry.
                await MDSIntServiceSync.MdsServiceIntSync(MdsHistoryFilePath, _logger, UserInfoobj);
            }
            catch (Exception ex)
            {
                _logger.LogError("MDSService " + ex.Message);
            }
        }

        private async void SallaService(Subscribe _subscribe, UserInfoDTO UserInfoobj)
        {
            try
            {
                // Copies the subscription's OAuth client id, secret and callback URL into the
                // shared settings object in memory on every run; the settings file is not
                // rewritten here.
                UserInfoobj.SallaOAuth2.client_id = _subscribe.clientId;
                UserInfoobj.SallaOAuth2.client_secret = _subscribe.secretKey;
                UserInfoobj.SallaOAuth2.redirectUri = _subscribe.callBackUrl;
                _logger.LogInformation("redirectUri " + _subscribe.callBackUrl);

                SallaIntServiceSync.SallaRefreshTokenFilePath = SallaRefreshTokenFilePath;
                SallaIntServiceSync._logger = _logger;

                // Import and export have separate try blocks, so a failed import still lets export
                // run; export starts only after import has completed.
                try
                {
                    await SallaIntServiceSync.SallaServiceIntSyncImport(SallaHistoryFilePath, _logger, UserInfoobj);
                }
                catch (Exception ex)
                {

                    _logger.LogError("SallaService import" + ex.Message);
                }

                try
                {
                    await SallaIntServiceSync.SallaServiceIntSyncExport(SallaHistoryFilePath, _logger, UserInfoobj);
                }
                catch (Exception ex)
                {

                    _logger.LogError("SallaService export" + ex.Message);
                }
            }
            catch (Exception error)
            {
                _logger.LogError("SallaService " + error.Message);
            }

        }
        private async void ElbeviaWebService(UserInfoDTO UserInfoobj)
        {
            try
            {
                // PelteNiaSync takes its inputs through static properties, so they are set before
                // the call; it gets the same settings object as the other integrations.
                PelteNiaSync.ElbeviaWebHistoryFilePath = ElbeviaWebHistoryFilePath;
                PelteNiaSync.UserInfoObj = UserInfoobj;
                PelteNiaSync._logger = _logger;
                await PelteNiaSync.ElbeviaWebServiceIntSync();
            }
            catch (Exception ex)
            {
                _logger.LogError("ElbeviaWebService " + ex.Message);
            }
        }
        protected override void OnStop()
        {
            // The timer keeps firing, but each later tick returns at once; a tick already past the
            // flag check runs to its end.
            bStopFlag = true;
        }


        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

            this.ServiceName = "ElbeviaIntService";

        }
        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            // Disposes the components container only on explicit disposal, then lets ServiceBase
            // release its own resources.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

    }
}
