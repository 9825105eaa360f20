/*
 * Serves as the settings window and tray controller for the Windows service named in serviceName.
 * The constructor builds the data file paths and the eight module pages. Load reads the
 * subscription (auth) file into SubscribeGlobal and the settings file into UserInfoobj, fills each
 * subscribed page and gives it a tab. SaveSettings writes every page's entry back in a fixed
 * order, with credentials encrypted. The rest starts, stops and restarts the service through
 * ServiceController, and hides the form to the tray instead of closing it. userControls,
 * UserInfoobj, SubscribeGlobal and TabsCount are shared by all of these steps.
 */
using RentaRa.Properties;
using RentaRa.Resources;
using RentaRa.Resources.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ServiceSetting;
using StoreService;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Forms;

namespace RentaRa
{
    public partial class SettingForm : Form
    {
        /// <summary>
        /// Used in every catch block here, and passed into each module page so the pages log to the
        /// same place.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Reads and writes the JSON settings file at SettingFilePath, and creates it when it is
        /// absent.
        /// </summary>
        private RegKey regKeyobj = new RegKey();
        /// <summary>
        /// Base folder for every data file. All the other paths are built by appending a file name,
        /// so it must end with a separator.
        /// </summary>
        static string FilePath = "";
        static string SettingFilePath = "";
        /// <summary>
        /// Built once in InitializeNavigationControl. The typed fields below are filled by casting
        /// entries from this list, so the two always refer to the same controls.
        /// </summary>
        private List<UserControl> userControls; 
        /// <summary>
        /// Starts as a fresh Subscribe. If the auth file is missing, or its text has no "Name",
        /// this default stays in place for Load, refresh and reset.
        /// </summary>
        static ClassLibrary.Subscribe  SubscribeGlobal = new ClassLibrary.Subscribe();
        /// <summary>
        /// These fields are reassigned by casting from userControls in both Load and SaveSettings,
        /// so they hold no state beyond the list entries.
        /// </summary>
        private GeneralService GeneralService;
        private VertexService VertexService;
        private DTTSService DTTSService;
        private MDSService MDSService;
        private SallaService SallaService;
        private SaudiService SaudiService;
        private SyrianService SyrianService;
        private ElbeviaWebService ElbeviaWebService;
        /// <summary>
        /// Passed to the General page and shown with the "0.00" format, so 9.1 is displayed as
        /// "9.10".
        /// </summary>
        static double AppVersion = 9.1;

        /// <summary>
        /// Per-module sync history files. Resetting writes a new default SynchTimeInfo into each
        /// one, and the pages read them on load and refresh.
        /// </summary>
        static string VertexHistoryFilePath;
        static string DttsHistoryFilePath;
        static string MdsHistoryFilePath;
        static string SallaHistoryFilePath;
        static string SaudiHistoryFilePath;
        static string SyrianHistoryFilePath;
        static string ElbeviaWebHistoryFilePath;
        static string AuthFilePath;
        /// <summary>
        /// Used by StartService(bool) and UpdateStatusMenu. The parameterless start, stop and
        /// restart methods repeat the same name as a literal.
        /// </summary>
        static string serviceName = "ElbeviaIntService";

        /// <summary>
        /// Replaced as a whole by ReadJsonInfo in Load. The DTTS and Salla pages receive this
        /// object by reference, so their edits land here directly.
        /// </summary>
        private ClassLibrary.UserInfoDTO UserInfoobj = new ClassLibrary.UserInfoDTO();
        /// <summary>
        /// Index of the next tab page that AddPanelToTab fills. It starts at 1 because page 0 is
        /// the designer's General tab.
        /// </summary>
        int TabsCount = 1;
        /// <summary>
        /// Set at the end of Load, even after a caught failure. Resize hides the form to the tray
        /// only once this is true.
        /// </summary>
        bool IsLoaded;
        /// <summary>
        /// Last service status read by UpdateStatusMenu. A failed status read counts as not
        /// running.
        /// </summary>
        bool serviceRunning;

        /// <summary>
        /// The paths are set before InitializeComponent. InitializeComponent must run before
        /// GeneralPanel is used, and InitializeNavigationControl must run before userControls[0] is
        /// read.
        /// </summary>
        public SettingForm(ILogger<SettingForm> logger)
        {
            try
            {

                _logger = logger;
                FilePath = "C:\\Program Files (x86)\\Ralvarex Integration/";
                // Shares the base folder with the integration service's static config, so both
                // read the same files.
                RalvaRex_Integration_Service.Config.Pathes.FilePath = FilePath;

                VertexHistoryFilePath = FilePath + "VertexHistory.json";
                DttsHistoryFilePath = FilePath + "DttsHistory.json";
                MdsHistoryFilePath = FilePath + "MdsHistory.json";
                SallaHistoryFilePath = FilePath + "SallaHistory.json";
                SaudiHistoryFilePath = FilePath + "SaudiHistory.json";
                SyrianHistoryFilePath = FilePath + "SyrianHistory.json";
                ElbeviaWebHistoryFilePath = FilePath + "ElbeviaWebHistory.json";
                AuthFilePath = FilePath + "Authorize.json";
                // The auth and settings paths are copied into the same shared config as the base
                // folder.
                RalvaRex_Integration_Service.Config.Pathes.AuthFilePath = AuthFilePath;
                SettingFilePath = FilePath + "Setting.json";
                RalvaRex_Integration_Service.Config.Pathes.SettingFilePath = SettingFilePath;

                InitializeComponent();
                InitializeNavigationControl();
                // Only the General page is placed here. The module pages go into their own tabs
                // during Load or a General check.
                AddUserControlToPanel(userControls[0], GeneralPanel); // Initial control
                SynchTrayIcon.Text = "Ralvarex Integration";
            }
       
            catch (Exception ex)
            {
                // Any failure is logged and shown in a message box, and construction still
                // finishes, so the form opens either way.
                _logger.LogError("in RentaRa dlg SettingForm : " + ex.Message);
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Dock Fill makes the page resize with its panel. WinForms removes a control from its old
        /// parent when it is added to a new one, so placing a page again moves it rather than
        /// copying it.
        /// </summary>
        private void AddUserControlToPanel(UserControl uControl, Panel panel)
        {
            uControl.Dock = DockStyle.Fill; // Fill the panel
            panel.Controls.Add(uControl);   // Add UserControl to Panel
        }
        /// <summary>
        /// The other seven pages live only in the list here. Their typed fields are first set by
        /// the casts in Load.
        /// </summary>
        private void InitializeNavigationControl()
        {
            // The order of this list is the index used by AddPanelToTab, SaveSettings and the load
            // code. Keep it aligned with the SettingInfoList positions. The General page is kept in
            // its field from here, since the end of SettingForm_Load uses it even when the load fails.
            userControls = new List<UserControl>
            {
                (GeneralService = new GeneralService(AppVersion,_logger)),
                new VertexService(_logger),
                new DTTSService(_logger),
                new MDSService(_logger),
                new SallaService(_logger),
                new SaudiService(_logger),
                new SyrianService(_logger),
                new ElbeviaWebService(_logger)
            };
        }

        /// <summary>
        /// The subscription is read fresh from the auth file into SubscribeTemp, not taken from
        /// SubscribeGlobal, so the file as it is now decides which pages are saved. A module that
        /// is not subscribed gets an empty JsonSettingInfo, so the later positions do not shift.
        /// Any exception is logged and shown, and the method returns without rethrowing.
        /// </summary>
        public void SaveSettings()
        {
            // The list is rebuilt from scratch on every save. Entry positions are a contract with
            // SettingForm_Load: 0 General, 1 Vertex, 2 DTTS, 3 MDS, 4 Salla, 5 Saudi, 6 Syrian, 7
            // Elbevia Web.
            UserInfoobj.SettingInfoList.Clear();
            try
            {
                ClassLibrary.JsonSettingInfo setting;
                // Stays at its default when the auth file is missing or does not pass the check
                // below.
                ClassLibrary.Subscribe SubscribeTemp = new ClassLibrary.Subscribe();
                if (File.Exists(AuthFilePath))
                {
                    string Str_Subscribe = RegKey.ReadFile(AuthFilePath);
                    // Same check as Load: the text must be non-empty and contain "Name" before it
                    // is deserialized.
                    if (Str_Subscribe != "" && Str_Subscribe.Contains("Name"))
                    {
                        SubscribeTemp = JsonConvert.DeserializeObject<ClassLibrary.Subscribe>(Str_Subscribe);
                    }
                }

                // The credentials are encrypted in place on UserInfoobj for the file and turned back
                // into plain text after it is written, since the form stays open.
                UserInfoobj.Authentication.userName = ClassLibrary.Cryptography.EncryptPlainTextToCipherText(UserInfoobj.Authentication.userName);
                UserInfoobj.Authentication.password = ClassLibrary.Cryptography.EncryptPlainTextToCipherText(UserInfoobj.Authentication.password);

                // The casts depend on the list order set in InitializeNavigationControl. If that
                // order changes, these throw InvalidCastException.
                GeneralService = (GeneralService)userControls[0];
                setting = GeneralService.SaveGeneralPage();
                UserInfoobj.SettingInfoList.Add(setting);
                // Entry 0's BaseUrl is encrypted for the file along with the credentials, then
                // decrypted after the write.
                UserInfoobj.SettingInfoList[0].FormInfo.BaseUrl = ClassLibrary.Cryptography.EncryptPlainTextToCipherText(UserInfoobj.SettingInfoList[0].FormInfo.BaseUrl);

                VertexService = (VertexService)userControls[1];
                // Module ids used throughout this form: 1001 Vertex, 1002 DTTS, 1006 MDS, 1007
                // Salla, 1005 Saudi, 1004 Syrian, 1009 Elbevia Web.
                if (SubscribeTemp.OId.Contains(1001))
                {
                    // Each page builds and returns its own entry, which is appended at the next
                    // position.
                    setting = VertexService.SaveVertexPage();
                    UserInfoobj.SettingInfoList.Add(setting);
                }
                else
                {
                    // An empty entry keeps entry 2 at position 2 when Vertex is not subscribed.
                    UserInfoobj.SettingInfoList.Add(new ClassLibrary.JsonSettingInfo());
                }

                DTTSService = (DTTSService)userControls[2];
                if (SubscribeTemp.OId.Contains(1002))
                {
                    setting = DTTSService.SaveDTTSPage();
                    UserInfoobj.SettingInfoList.Add(setting);
                }
                else
                {
                    UserInfoobj.SettingInfoList.Add(new ClassLibrary.JsonSettingInfo());
                }

                MDSService = (MDSService)userControls[3];
                if (SubscribeTemp.OId.Contains(1006))
                {
                    setting = MDSService.SaveMDSPage();
                    UserInfoobj.SettingInfoList.Add(setting);
                }
                else
                {
                    UserInfoobj.SettingInfoList.Add(new ClassLibrary.JsonSettingInfo());
                }

                SallaService = (SallaService)userControls[4];
                if (SubscribeTemp.OId.Contains(1007))
                {
                    // Unlike the other pages, the Salla page writes into UserInfoobj through ref
                    // and returns nothing. Its client id and secret are then encrypted in place.
                    SallaService.SaveSallaPage(ref UserInfoobj);
                    UserInfoobj.SallaOAuth2.client_id = ClassLibrary.Cryptography.EncryptPlainTextToCipherText(UserInfoobj.SallaOAuth2.client_id);
                    UserInfoobj.SallaOAuth2.client_secret = ClassLibrary.Cryptography.EncryptPlainTextToCipherText(UserInfoobj.SallaOAuth2.client_secret);
                }
                else
                {
                    // Empty entry used when Salla is not subscribed.
                    UserInfoobj.SettingInfoList.Add(new ClassLibrary.JsonSettingInfo());
                }
                SaudiService = (SaudiService)userControls[5];
                if (SubscribeTemp.OId.Contains(1005))
                {
                    setting = SaudiService.SaveSaudiPage();
                    UserInfoobj.SettingInfoList.Add(setting);
                }
                else
                {
                    UserInfoobj.SettingInfoList.Add(new ClassLibrary.JsonSettingInfo());
                }
                SyrianService = (SyrianService)userControls[6];
                if (SubscribeTemp.OId.Contains(1004))
                {
                    setting = SyrianService.SaveSyrianPage();
                    UserInfoobj.SettingInfoList.Add(setting);
                }
                else
                {
                    UserInfoobj.SettingInfoList.Add(new ClassLibrary.JsonSettingInfo());
                }
                ElbeviaWebService = (ElbeviaWebService)userControls[7];
                if (SubscribeTemp.OId.Contains(1009))
                {
                    setting = ElbeviaWebService.SaveElbeviaWebPage();
                    UserInfoobj.SettingInfoList.Add(setting);
                }
                else
                {
                    UserInfoobj.SettingInfoList.Add(new ClassLibrary.JsonSettingInfo());
                }

                // Writes the whole object, with its encrypted fields, to the settings file. If
                // this throws, the decryption lines below are skipped and the catch runs.
                regKeyobj.SaveUserInfo(UserInfoobj, SettingFilePath);
                UserInfoobj.Authentication.userName = ClassLibrary.Cryptography.DecryptCipherTextToPlainText(UserInfoobj.Authentication.userName);
                UserInfoobj.Authentication.password = ClassLibrary.Cryptography.DecryptCipherTextToPlainText(UserInfoobj.Authentication.password);
                UserInfoobj.SettingInfoList[0].FormInfo.BaseUrl = ClassLibrary.Cryptography.DecryptCipherTextToPlainText(UserInfoobj.SettingInfoList[0].FormInfo.BaseUrl);
                // Decrypts under the same subscription test as the encryption above, so each
                // encrypt has its matching decrypt.
                if (SubscribeTemp.OId.Contains(1007))
                {
                    UserInfoobj.SallaOAuth2.client_id = ClassLibrary.Cryptography.DecryptCipherTextToPlainText(UserInfoobj.SallaOAuth2.client_id);
                    UserInfoobj.SallaOAuth2.client_secret = ClassLibrary.Cryptography.DecryptCipherTextToPlainText(UserInfoobj.SallaOAuth2.client_secret);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("in RentaRa dlg SaveSettings: " + ex.Message);
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Handles GeneralService.check_Clicked, which Load subscribes to. The module tabs are
        /// rebuilt from the General page's flags. Each TabPages.Add is followed by AddPanelToTab,
        /// which fills page TabsCount. For example, with Vertex off and DTTS on, DTTS becomes page
        /// 1, userControls[2] goes into it, and TabsCount becomes 2.
        /// </summary>
        private void General_UserControlButtonClicked(object sender, EventArgs e)
        {
            // Module tabs are placed from page 1 onward, because page 0 is General. Visibility
            // here follows the General page's authorization flags, not SubscribeGlobal. The module
            // pages added before (by load or an earlier check) are removed first, so none is doubled.
            while (tabControl1.TabPages.Count > 1) tabControl1.TabPages.RemoveAt(1);
            // Restarts the page counter to match the tabs that were just removed.
            TabsCount = 1;
            if (GeneralService.IsVertexAuthorization)
            {
                VertexService.Visible = true;
                tabControl1.TabPages.Add("Vertex");
                AddPanelToTab(new Panel(), 1);
                // Vertex, MDS, Saudi and Syrian get their entry by position. DTTS and Salla get
                // the whole shared UserInfoobj instead.
                VertexService.LoadVertexPage(_logger, UserInfoobj.SettingInfoList[1], VertexHistoryFilePath);
            }
            else
                VertexService.Visible = false;
            if (GeneralService.IsDttsAuthorization)
            {
                DTTSService.Visible = true;
                tabControl1.TabPages.Add("DTTS");
                AddPanelToTab(new Panel(), 2);
                // The DTTS page runs LoadDTTAccDetermine, then takes the shared object, then loads
                // its page.
                DTTSService.LoadDTTAccDetermine();
                DTTSService.UserInfoobj = UserInfoobj;
                DTTSService.LoadDTTSPage(_logger, DttsHistoryFilePath);
            }
            else
                DTTSService.Visible = false;
            if (GeneralService.IsMdsAuthorization)
            {
                MDSService.Visible = true;
                tabControl1.TabPages.Add("MDS");
                AddPanelToTab(new Panel(), 3);
                MDSService.LoadMDSPage(_logger, UserInfoobj.SettingInfoList[3], MdsHistoryFilePath);
            }
            else
                MDSService.Visible = false;
            if (GeneralService.IsSallaAuthorization)
            {
                SallaService.Visible = true;
                tabControl1.TabPages.Add("Salla");
                AddPanelToTab(new Panel(), 4);
                SallaService.UserInfoobj = UserInfoobj;
                SallaService.LoadSallaPage(_logger, SallaHistoryFilePath);
            }
            else
                SallaService.Visible = false;
            if (GeneralService.IsSaudiAuthorization)
            {
                SaudiService.Visible = true;
                tabControl1.TabPages.Add("Saudi");
                AddPanelToTab(new Panel(), 5);
                // Positions 5 and 6 must match the order SaveSettings writes in.
                SaudiService.LoadSaudiPage(_logger, UserInfoobj.SettingInfoList[5], SaudiHistoryFilePath);
            }
            else
                SaudiService.Visible = false;
            if (GeneralService.IsSyrianAuthorization)
            {
                SyrianService.Visible = true;
                tabControl1.TabPages.Add("Syrian");
                AddPanelToTab(new Panel(), 6);
                SyrianService.LoadSyrianPage(_logger, UserInfoobj.SettingInfoList[6], SyrianHistoryFilePath);
            }
            else
                SyrianService.Visible = false;


            if (GeneralService.IsElbeviaWebAuthorization)
            {
                ElbeviaWebService.Visible = true;
                tabControl1.TabPages.Add("Elbevia Web");
                AddPanelToTab(new Panel(), 7);
                // The properties must be set before LoadElbeviaWebPage, which takes its logger,
                // history path and entry from them.
                ElbeviaWebService._logger = _logger;
                ElbeviaWebService.ElbeviaWebHistoryFilePath = ElbeviaWebHistoryFilePath;
                ElbeviaWebService.JsonSettingInfo = UserInfoobj.SettingInfoList[7];
                ElbeviaWebService.LoadElbeviaWebPage();
            }
            else
                ElbeviaWebService.Visible = false;
        }

        /// <summary>
        /// Positions the window, reads the subscription and settings files, loads each subscribed
        /// page, then gives each one a tab. The four statements after the try run even when the try
        /// throws, so the tray state and status icons are always updated.
        /// </summary>
        private void SettingForm_Load(object sender, EventArgs e)
        {
            try
            {    
                Screen firstScreen = Screen.AllScreens[0];
                // Centers the form horizontally on the first screen's working area, with the top
                // fixed at 250 pixels.
                Left = firstScreen.WorkingArea.Right/2 - this.Width/2;
                Top = 250;
                this.StartPosition = FormStartPosition.CenterScreen;
                // The icon is rescaled to 20x20 so it fits beside the button text.
                Start_Service.Image = new Bitmap(Properties.Resources.Ampeross_Qetto_2_Sync, new Size(20, 20));
                Start_Service.ImageAlign = ContentAlignment.TopLeft;
                Start_Service.TextImageRelation = TextImageRelation.ImageBeforeText;
                version.Text = AppVersion.ToString("0.00");

                if (File.Exists(AuthFilePath))
                {
                    string Str_Subscribe = RegKey.ReadFile(AuthFilePath);
                    // The auth text is parsed only when it is non-empty and contains "Name".
                    // Otherwise it is logged and SubscribeGlobal keeps its default.
                    if (Str_Subscribe != "" && Str_Subscribe.Contains("Name"))
                    {
                        // Dates are parsed as DateTimeOffset, so the offset stored in the file is
                        // kept.
                        JsonSerializerSettings jsonSettings = new JsonSerializerSettings
                        {
                            DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffffffzzz" , // Ensures full format
                            DateParseHandling = DateParseHandling.DateTimeOffset
                        };
                        SubscribeGlobal = JsonConvert.DeserializeObject<ClassLibrary.Subscribe>(Str_Subscribe, jsonSettings);
                    }
                    else
                    {
                        _logger.LogError("error Str_Subscribe in load setting _subscribe: " + Str_Subscribe);
                    }
                }
                if (!File.Exists(SettingFilePath))
                {
                    // Creates the settings file first, so ReadJsonInfo always has a file to open.
                    regKeyobj.CreateFile(SettingFilePath);
                }
                // Replaces the object built by the field initializer. Any page that receives
                // UserInfoobj after this point holds this new instance.
                UserInfoobj = regKeyobj.ReadJsonInfo(SettingFilePath);
                // Index 7 is the Elbevia Web entry. The file must hold at least eight entries, as
                // SaveSettings writes them. Otherwise this throws, and the catch skips the rest of
                // the load.
                StoreService.Program.CompanyName = UserInfoobj.SettingInfoList[7].FormInfo.CompanyName;
                 
                GeneralService = (GeneralService)userControls[0];
                // Subscribed once per Load, so a single check click rebuilds the tabs a single
                // time.
                GeneralService.check_Clicked += new EventHandler(General_UserControlButtonClicked);
             
                GeneralService.LoadGeneralPage(UserInfoobj);
                // Entry 0's company name is taken from the static _CompanyName of the
                // GeneralService class after the General page has loaded.
                UserInfoobj.SettingInfoList[0].FormInfo.CompanyName = Resources.Services.GeneralService._CompanyName;

                VertexService = (VertexService)userControls[1];
                if (SubscribeGlobal.OId.Contains(1001))
                    VertexService.LoadVertexPage(_logger, UserInfoobj.SettingInfoList[1], VertexHistoryFilePath);
                DTTSService = (DTTSService)userControls[2];
                if (SubscribeGlobal.OId.Contains(1002))
                {
                    DTTSService.UserInfoobj = UserInfoobj;
                    DTTSService.LoadDTTSPage(_logger, DttsHistoryFilePath);
                }
                MDSService = (MDSService)userControls[3];
                if (SubscribeGlobal.OId.Contains(1006))
                    MDSService.LoadMDSPage(_logger, UserInfoobj.SettingInfoList[3], MdsHistoryFilePath);
                SallaService = (SallaService)userControls[4];
                if (SubscribeGlobal.OId.Contains(1007))
                {
                    SallaService.UserInfoobj = UserInfoobj;
                    SallaService.LoadSallaPage(_logger, SallaHistoryFilePath);
                }

                SaudiService = (SaudiService)userControls[5];
                if (SubscribeGlobal.OId.Contains(1005))
                    SaudiService.LoadSaudiPage(_logger, UserInfoobj.SettingInfoList[5], SaudiHistoryFilePath);
                SyrianService = (SyrianService)userControls[6];
                if (SubscribeGlobal.OId.Contains(1004))
                    SyrianService.LoadSyrianPage(_logger, UserInfoobj.SettingInfoList[6], SyrianHistoryFilePath);
                ElbeviaWebService = (ElbeviaWebService)userControls[7];
                if (SubscribeGlobal.OId.Contains(1009))
                {
                    ElbeviaWebService._logger = _logger;
                    ElbeviaWebService.ElbeviaWebHistoryFilePath = ElbeviaWebHistoryFilePath;
                    ElbeviaWebService.JsonSettingInfo = UserInfoobj.SettingInfoList[7];
                    ElbeviaWebService.LoadElbeviaWebPage();
                }

                // With no module ids, every module page is hidden and no tab is added, so only
                // General is shown.
                if (SubscribeGlobal == null || SubscribeGlobal.OId.Count == 0)
                {
                    VertexService.Visible = DTTSService.Visible = MDSService.Visible = SallaService.Visible = SaudiService.Visible = SyrianService.Visible = ElbeviaWebService.Visible = false;                 
                }
                else
                {
                    // Tabs are added in list order, and TabsCount follows along. For example, with
                    // only 1002 and 1009, DTTS becomes page 1 and Elbevia Web becomes page 2,
                    // holding userControls[2] and userControls[7].
                    if (SubscribeGlobal.OId.Contains(1001))
                    {
                        VertexService.Visible = true;
                        tabControl1.TabPages.Add("Vertex");
                        AddPanelToTab(new Panel(), 1);
                        
                    }
                    if (SubscribeGlobal.OId.Contains(1002))
                    {
                        DTTSService.Visible = true;
                        tabControl1.TabPages.Add("DTTS");
                        AddPanelToTab(new Panel(), 2);
                        // The company name is set again before the DTTS page takes the shared
                        // object.
                        UserInfoobj.SettingInfoList[0].FormInfo.CompanyName = Resources.Services.GeneralService._CompanyName;
                        DTTSService.UserInfoobj = UserInfoobj;
                        DTTSService.LoadDTTAccDetermine();
                    }

                    if (SubscribeGlobal.OId.Contains(1006))
                    {
                        MDSService.Visible = true;
                        tabControl1.TabPages.Add("MDS");
                        AddPanelToTab(new Panel(), 3);
                    }
                    if (SubscribeGlobal.OId.Contains(1007))
                    {
                        SallaService.Visible = true;
                        tabControl1.TabPages.Add("Salla");
                        AddPanelToTab(new Panel(), 4);
                    }
                    if (SubscribeGlobal.OId.Contains(1005))
                    {
                        SaudiService.Visible = true;
                        tabControl1.TabPages.Add("Saudi");
                        AddPanelToTab(new Panel(), 5);
                    }

                    if (SubscribeGlobal.OId.Contains(1004))
                    {
                        SyrianService.Visible = true;
                        tabControl1.TabPages.Add("Syrian");
                        AddPanelToTab(new Panel(), 6);
                    }
                    if (SubscribeGlobal.OId.Contains(1009))
                    {
                        ElbeviaWebService.Visible = true;
                        tabControl1.TabPages.Add("Elbevia Web");
                        AddPanelToTab(new Panel(), 7);
                    }                   
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("in load RentaRa dlg: " + ex.Message);
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            // The tray icon is visible by default in the designer, so it is hidden here while the
            // form is on screen.
            SynchTrayIcon.Visible = false;
            IsLoaded = true;
            UpdateStatusMenu();
            // GeneralService was set in InitializeNavigationControl, so it is non-null here even
            // if Load threw before its cast.
            GeneralService.UpdateServiceStatusIcon();
        }

        /// <summary>
        /// Puts userControls[userControlIndex] into a new 779x404 panel on page TabsCount, then
        /// advances TabsCount. The page at TabsCount must already exist, or the indexer throws.
        /// </summary>
        private void AddPanelToTab(Panel panel, int userControlIndex)
        {
            panel.Location = new Point(0, 0);
            panel.Size = new Size(779, 404);
            tabControl1.TabPages[TabsCount].Controls.Add(panel);
            AddUserControlToPanel(userControls[userControlIndex], panel);   // Add new UserControl
            TabsCount++;
        }

        /// <summary>
        /// Saves, shows the confirmation, then closes. Close goes through FormClosing, which
        /// decides between hiding and exiting.
        /// </summary>
        private void OkBtn_Click(object sender, EventArgs e)
        {
            SaveSettings();
            System.Windows.Forms.MessageBox.Show("Changes Saved Successfully", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Information);
            Close();
        }

        /// <summary>
        /// Writes the same default history to all seven files and refreshes every page, whether or
        /// not the module is subscribed.
        /// </summary>
        private void ResetDateBtn_Click(object sender, EventArgs e)
        {
            try
            {
                // One serialized default SynchTimeInfo, indented, is reused for every file.
                string SynchTimeInfostr = JsonConvert.SerializeObject(new ClassLibrary.SynchTimeInfo(), Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(VertexHistoryFilePath, SynchTimeInfostr);
                VertexService.Refreshbutton_Click();
                File.WriteAllText(DttsHistoryFilePath, SynchTimeInfostr);
                DTTSService.Refreshbutton_Click();
                File.WriteAllText(MdsHistoryFilePath, SynchTimeInfostr);
                MDSService.Refreshbutton_Click();
                File.WriteAllText(SallaHistoryFilePath, SynchTimeInfostr);
                SallaService.Refreshbutton_Click();
                File.WriteAllText(SaudiHistoryFilePath, SynchTimeInfostr);
                SaudiService.Refreshbutton_Click();
                File.WriteAllText(SyrianHistoryFilePath, SynchTimeInfostr);
                SyrianService.Refreshbutton_Click();
                File.WriteAllText(ElbeviaWebHistoryFilePath, SynchTimeInfostr);
                ElbeviaWebService.Refreshbutton_Click();
            }
            catch (Exception ex)
            {
                _logger.LogError("ResetDateBtn_Click: " + ex.Message);
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Uses reflection to read Control's non-public static EventClick key and the button's
        /// non-public Events list, then removes the delegate stored under that key, which drops
        /// every Click handler on the button. If the field cannot be found, f1 is null and GetValue
        /// throws.
        /// </summary>
        private void RemoveClickEvent(Button b)
        {
            System.Reflection.FieldInfo f1 = typeof(Control).GetField("EventClick",
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            object obj = f1.GetValue(b);
            System.Reflection.PropertyInfo pi = b.GetType().GetProperty("Events",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            EventHandlerList list = (EventHandlerList)pi.GetValue(b, null);
            list.RemoveHandler(obj, list[obj]);
        }

        /// <summary>
        /// Wired to the Reset Time button. Only subscribed modules get their history file rewritten
        /// and their page refreshed. The write comes before the refresh, so the page shows the
        /// reset values.
        /// </summary>
        private void ResetDateBtn_Click_1(object sender, EventArgs e)
        {
            try
            {
                string SynchTimeInfostr = JsonConvert.SerializeObject(new ClassLibrary.SynchTimeInfo(), Newtonsoft.Json.Formatting.Indented);
                if (SubscribeGlobal.OId.Contains(1001))
                {
                    File.WriteAllText(VertexHistoryFilePath, SynchTimeInfostr);
                    VertexService.Refreshbutton_Click();
                }
                if (SubscribeGlobal.OId.Contains(1002))
                {
                    File.WriteAllText(DttsHistoryFilePath, SynchTimeInfostr);
                    DTTSService.Refreshbutton_Click();
                }
                if (SubscribeGlobal.OId.Contains(1006))
                {
                    File.WriteAllText(MdsHistoryFilePath, SynchTimeInfostr);
                    MDSService.Refreshbutton_Click();
                }
                if (SubscribeGlobal.OId.Contains(1007))
                {
                    File.WriteAllText(SallaHistoryFilePath, SynchTimeInfostr);
                    SallaService.Refreshbutton_Click();
                }
                if (SubscribeGlobal.OId.Contains(1005))
                {
                    File.WriteAllText(SaudiHistoryFilePath, SynchTimeInfostr);
                    SaudiService.Refreshbutton_Click();
                }
                if (SubscribeGlobal.OId.Contains(1004))
                {
                    File.WriteAllText(SyrianHistoryFilePath, SynchTimeInfostr);
                    SyrianService.Refreshbutton_Click();
                }
                if (SubscribeGlobal.OId.Contains(1009))
                {
                    File.WriteAllText(ElbeviaWebHistoryFilePath, SynchTimeInfostr);
                    ElbeviaWebService.Refreshbutton_Click();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("ResetDateBtn_Click: " + ex.Message);
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        private void RefreshDate_Click(object sender, EventArgs e)
        {
            RefreshDate_Click();
        }
        /// <summary>
        /// Updates the General page's service icon first, then refreshes each subscribed page. The
        /// first exception ends the loop, is logged and is shown.
        /// </summary>
        private void RefreshDate_Click()
        {
            try
            {
                GeneralService.UpdateServiceStatusIcon();
                if (SubscribeGlobal.OId.Contains(1001))
                {
                    VertexService.Refreshbutton_Click();
                }
                if (SubscribeGlobal.OId.Contains(1002))
                {
                    DTTSService.Refreshbutton_Click();
                }
                if (SubscribeGlobal.OId.Contains(1006))
                {
                    MDSService.Refreshbutton_Click();
                }
                if (SubscribeGlobal.OId.Contains(1007))
                {
                    SallaService.Refreshbutton_Click();
                }
                if (SubscribeGlobal.OId.Contains(1005))
                {
                    SaudiService.Refreshbutton_Click();
                }
                if (SubscribeGlobal.OId.Contains(1004))
                {
                    SyrianService.Refreshbutton_Click();
                }
                if (SubscribeGlobal.OId.Contains(1009))
                {
                    ElbeviaWebService.Refreshbutton_Click();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("RefreshDate_Click: " + ex.Message);
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The button passes false, so the outcome is reported in a message box.
        /// </summary>
        private void Start_Service_Click(object sender, EventArgs e)
        {
            StartService(false);
        }

        /// <summary>
        /// A running service is stopped and started again. A stopped one is just started. Any other
        /// state, such as pending or paused, is left alone. Each wait lasts up to 10 seconds, and
        /// WaitForStatus throws a timeout exception, which the catch shows. FromTrayIcon only turns
        /// off the success and state messages. Errors are still shown.
        /// </summary>
        private void StartService(bool FromTrayIcon)
        {
            ServiceController Service = new ServiceController(serviceName);
            TimeSpan TimeOut = TimeSpan.FromSeconds(10);
            try
            {
                // Reading Status throws when the service is not installed, so that case goes
                // straight to the catch.
                if (Service.Status.Equals(ServiceControllerStatus.Running))
                {
                    Service.Stop();
                    Service.WaitForStatus(ServiceControllerStatus.Stopped, TimeOut);
                    // Service is now stopped                    
                    Service.Start();
                    Service.WaitForStatus(ServiceControllerStatus.Running, TimeOut);
                    // Service is now running
                    if(!FromTrayIcon)
                        System.Windows.Forms.MessageBox.Show("Service restarted successfully.");
                }
                else if (Service.Status.Equals(ServiceControllerStatus.Stopped))
                {
                    // Service is stopped, so start it now 
                    Service.Start();
                    Service.WaitForStatus(ServiceControllerStatus.Running, TimeOut);
                    // Service is now running
                    if (!FromTrayIcon)
                        System.Windows.Forms.MessageBox.Show("Service started successfully.");
                }
                else
                {
                    // Service is not stopped, so it will not work well after attempt to start... 
                    if (!FromTrayIcon)
                        System.Windows.Forms.MessageBox.Show($"Service is in {Service.Status.ToString()} state. Please try again later.");
                }
                // The menu and icon are refreshed only on the path without an exception.
                UpdateStatusMenu();
                GeneralService.UpdateServiceStatusIcon();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Brings the hidden form back. The tray icon is hidden because the window is visible
        /// again.
        /// </summary>
        private void SynchTrayIcon_DoubleClick(object sender, EventArgs e)
        {
            Show();
            this.WindowState = FormWindowState.Normal;
            BringToFront();
            SynchTrayIcon.Visible = false;
        }

        private void Exit_Click(object sender, EventArgs e)
        {
            // The icon is hidden before exiting, so it does not stay in the tray after the process
            // ends.
            SynchTrayIcon.Visible = false;
            Application.Exit();
        }
        /// <summary>
        /// Minimizing hides the window and shows the tray icon, with a balloon given a 500 ms
        /// timeout. The IsLoaded check stops resizes during construction and Load from sending the
        /// form to the tray.
        /// </summary>
        private void SettingForm_Resize(object sender, EventArgs e)
        {
            if (IsLoaded && this.WindowState == FormWindowState.Minimized)
            {
                Hide();
                SynchTrayIcon.Visible = true;
                SynchTrayIcon.ShowBalloonTip(500, "App minimized", "Running in system tray", ToolTipIcon.Info);
            }
            else if(this.WindowState== FormWindowState.Normal)
            {
                SynchTrayIcon.Visible = false;
            }
        }
        /// <summary>
        /// A close from the user, such as the title bar close button, is cancelled and the form is
        /// hidden in the tray. Closes for other reasons, such as Application.Exit, which reports
        /// ApplicationExitCall, go ahead.
        /// </summary>
        private void SettingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
                SynchTrayIcon.Visible = true;
            }
            UpdateStatusMenu();
        }
        private void SettingForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Removes the tray icon once the form is really closed.
            SynchTrayIcon.Visible = false;
            UpdateStatusMenu();
        }
        private void Open_Click(object sender, EventArgs e)
        {
            // ShowMainForm restores the window. The status submenu is then rebuilt from the
            // current service state.
            ShowMainForm();
            UpdateStatusMenu();
        }
        private void trayContextMenu_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// The same restore steps as a double-click on the tray icon: show, set normal state, bring
        /// to front, hide the icon.
        /// </summary>
        private void ShowMainForm()
        {
            Show();
            this.WindowState = FormWindowState.Normal;
            BringToFront();
            SynchTrayIcon.Visible = false;
        }
        private void trayContextMenu_DoubleClick(object sender, EventArgs e)
        {
            ShowMainForm();
        }
        private void startServiceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Passes true, so a click here starts or restarts the service without the success or
            // state message boxes.
            StartService(true);
        }
        /// <summary>
        /// Clears and rebuilds the Status submenu on every call, so its items are never doubled.
        /// The text, image and sub-items follow the service state read just before.
        /// </summary>
        private void UpdateStatusMenu()
        {
            ServiceController Service = new ServiceController(serviceName);
            startServiceToolStripMenuItem.DropDownItems.Clear();
            // A service the service manager does not know reads as stopped, as on the General page.
            try { serviceRunning = Service.Status.Equals(ServiceControllerStatus.Running); }
            catch (Exception ex) { serviceRunning = false; _logger.LogError("Error checking service: " + ex.Message); }
            if (serviceRunning)
            {
                startServiceToolStripMenuItem.Text = "Status (Running)";
                startServiceToolStripMenuItem.Image = Properties.Resources.service_running;

                ToolStripMenuItem stopItem = new ToolStripMenuItem("Stop");
                // Each sub-item action sets serviceRunning and then calls UpdateStatusMenu, which
                // reads the status again. The menu therefore shows the real state after the
                // action, not the assumed one.
                stopItem.Click += (s, e) => { StopService(); serviceRunning = false; UpdateStatusMenu(); GeneralService.UpdateServiceStatusIcon(); };
                startServiceToolStripMenuItem.DropDownItems.Add(stopItem);

                ToolStripMenuItem restartItem = new ToolStripMenuItem("Restart");
                restartItem.Click += (s, e) => { RestartService(); serviceRunning = true; UpdateStatusMenu(); GeneralService.UpdateServiceStatusIcon(); };
                startServiceToolStripMenuItem.DropDownItems.Add(restartItem);
            }
            else
            {
                startServiceToolStripMenuItem.Text = "Status (Stopped)";
                startServiceToolStripMenuItem.Image = Properties.Resources.service_stopped;

                ToolStripMenuItem startItem = new ToolStripMenuItem("Start");
                // Calls the parameterless StartService, which reports through message boxes even
                // when used from the tray.
                startItem.Click += (s, e) => { StartService(); serviceRunning = true; UpdateStatusMenu(); GeneralService.UpdateServiceStatusIcon(); };
                startServiceToolStripMenuItem.DropDownItems.Add(startItem);
            }
        }
        /// <summary>
        /// زر يقوم بتشغيل الخدمة
        /// </summary>
        private void StartService()
        {
            try
            {
                // The controller is disposed by using. A service that is already running gets a
                // message and an early return, and Start is not called.
                using (ServiceController service = new ServiceController("ElbeviaIntService"))
                {
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        System.Windows.Forms.MessageBox.Show("Service is already running.");
                        return;
                    }

                    // Waits up to 10 seconds for Running. A timeout throws and is shown as a
                    // failed start.
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                    System.Windows.Forms.MessageBox.Show("Service started successfully.");
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Failed to start service: " + ex.Message);
            }
        }
        /// <summary>
        /// زر يقوم بإيقاف الخدمة
        /// </summary>
        private void StopService()
        {
            try
            {
                // A service that is already stopped gets a message and an early return. Otherwise
                // Stop is called and the code waits up to 10 seconds for Stopped.
                using (ServiceController service = new ServiceController("ElbeviaIntService"))
                {
                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        System.Windows.Forms.MessageBox.Show("Service is already stopped.");
                        return;
                    }

                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
                    System.Windows.Forms.MessageBox.Show("Service stopped successfully.");
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Failed to stop service: " + ex.Message);
            }
        }
        /// <summary>
        /// زر يقوم بتشغيل جديد للخدمة
        /// </summary>
        private void RestartService()
        {
            // Skips Stop only when the service is already Stopped, then starts it. Each of the two
            // waits lasts up to 10 seconds.
            ServiceController Service = new ServiceController("ElbeviaIntService");
            TimeSpan TimeOut = TimeSpan.FromSeconds(10);
            try
            {
                if (Service.Status != ServiceControllerStatus.Stopped)
                {
                    Service.Stop();
                    Service.WaitForStatus(ServiceControllerStatus.Stopped, TimeOut);
                }
                Service.Start();
                Service.WaitForStatus(ServiceControllerStatus.Running, TimeOut);
                System.Windows.Forms.MessageBox.Show("Service restarted successfully!");
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show($"Failed to restart service: " + ex.Message);
            }
        }
        private void ExitBtn_Click(object sender, EventArgs e)
        {
            // Application.Exit closes the form with ApplicationExitCall, so FormClosing does not
            // cancel it and FormClosed hides the tray icon.
            Application.Exit();
        }
    }

}
