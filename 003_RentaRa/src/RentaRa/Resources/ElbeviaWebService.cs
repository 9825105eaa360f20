/*
 * Drives a WinForms settings panel for a SQL Server sync service: it fills the controls from
 * stored settings, collects them back into a fresh settings object, and shows the last run status
 * read from a JSON history file. The static JsonSettingInfo is the shared state; most change
 * handlers copy a control's value into it and then call UpdateConnectionString, which rebuilds the
 * connection string and publishes it to the ConnectionStringNotifier singleton under serviceName.
 * Database names are read from master on demand and cached in DatabasesList, which server and
 * connection-type changes clear so the next click reads them again. InitializeFile_Click opens the
 * chosen database, fetches a token and runs a fixed sequence of stored procedures, with two
 * further steps that run only after a yes/no prompt.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using ClassLibrary;
using CommonDll;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServiceSetting;

namespace RentaRa.Resources
{
    public partial class ElbeviaWebService : UserControl
    {
        /// <summary>
        /// Static, so every instance of this control and outside callers share one object.
        /// SaveElbeviaWebPage swaps in a new instance, and references to the old object taken
        /// earlier no longer see later edits.
        /// </summary>
        public static JsonSettingInfo JsonSettingInfo = new JsonSettingInfo();
        /// <summary>
        /// Cache of names read from sys.databases. An empty list is the signal that makes
        /// DatabasecomboBox_Click query the server again.
        /// </summary>
        public static List<object> DatabasesList = new List<object>();
        /// <summary>
        /// Key for publishing connection strings. GetServiceName overwrites it with the runtime
        /// type name, and the constructor calls it.
        /// </summary>
        public static string serviceName = "ElbeviaWebService";
        private readonly IConnectionStringNotifier _notifier = ConnectionStringNotifier.Instance;
        /// <summary>
        /// Static and overwritten by each constructor, so the most recently created control
        /// supplies the logger that the static GetToken writes to.
        /// </summary>
        public static ILogger _logger;
        /// <summary>
        /// Last-run times read from ElbeviaWebHistoryFilePath. Both load and refresh replace it.
        /// </summary>
        public static SynchTimeInfo SynchTimeInfoObj;
        public string GetServiceName()
        {
            return serviceName = this.GetType().Name;
        }
        public string _connectionString { get; set; }

        /// <summary>
        /// The existing entry for this service is removed before anything else, so the list never
        /// holds two strings for it. When server or database is empty, nothing is added back and
        /// the service has no entry at all. The password is taken in plain text from textPassword,
        /// not from the stored cipher text. For example, Servername "SRV", DbSql "Shop" and a
        /// checked ConnectionType give "Data Source=SRV;Initial Catalog=Shop;Integrated
        /// Security=true;..." followed by the user, password and pool options.
        /// </summary>
        public void UpdateConnectionString()
        {
            //updated at , when change connection string from any child form , the it's updated at this common place 
            ConnectionStringNotifier.Instance.ConnectionStrings.RemoveAll(cs => cs.ServiceName == "ElbeviaWebService");
            if (JsonSettingInfo.FormInfo.Servername != "" && JsonSettingInfo.FormInfo.DbSql != "")
            {
                // The two branches below build the same string; only this flag differs between
                // them.
                string IntegratedSecurity = "false";
                if (JsonSettingInfo.FormInfo.ConnectionType == true)
                {
                    IntegratedSecurity = "true";
                    _connectionString = "Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo.FormInfo.DbSql + ";Integrated Security=" + IntegratedSecurity + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Password= '" + textPassword.Text + "' ;Max Pool Size = 80;Packet Size=4096; Connect Timeout=10;  MultipleActiveResultSets=True;";
                }
                else
                {

                    _connectionString = "Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo.FormInfo.DbSql + ";Integrated Security=" + IntegratedSecurity + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Password= '" +
                        textPassword.Text +
                        "' ;Max Pool Size = 80;Packet Size=4096; Connect Timeout=10;  MultipleActiveResultSets=True;";
                }
                // Publishes the string with DbSql as the database name, so listeners receive the
                // same text that _connectionString now holds.
                _notifier.NotifyConnectionStringChanged(serviceName, JsonSettingInfo.FormInfo.DbSql, _connectionString);
            }
        }

        /// <summary>
        /// The logger is stored first so that handlers fired during setup can log.
        /// InitializeComponent must run before any control is touched.
        /// </summary>
        public ElbeviaWebService(ILogger plogger)
        {
            _logger = plogger;
            InitializeComponent();
            GetServiceName();

            // Masks the password box. The text itself stays plain and is read directly by
            // UpdateConnectionString.
            textPassword.PasswordChar = '*';
            // Each picker's format is set twice. The final state is Custom with "hh:mm tt", a
            // 12-hour time with AM/PM, which matches the designer.
            ExportStartTime.Format = DateTimePickerFormat.Time;
            ExportStartTime.Format = DateTimePickerFormat.Custom;
            ExportStartTime.CustomFormat = "hh:mm tt";
            ExportEndTime.Format = DateTimePickerFormat.Time;
            ExportEndTime.Format = DateTimePickerFormat.Custom;
            ExportEndTime.CustomFormat = "hh:mm tt";
        }
        /// <summary>
        /// Path of the JSON history file with the success and failure times. Load and refresh both
        /// create the file at this path when it is missing.
        /// </summary>
        public static string ElbeviaWebHistoryFilePath;
        /// <summary>
        /// ElbeviaWebHistoryFilePath must be set before this runs. File.Exists(null) is false, and
        /// the write below then throws; the catch logs it, and the status and the connection string
        /// update are skipped.
        /// </summary>
        public void LoadElbeviaWebPage()
        {
            try
            {



                // The list order defines the stored number: 0 Minutes, 1 Hours, 2 days, 3 Months.
                // SaveElbeviaWebPage stores SelectedIndex against this same order.
                string[] Intervals = { "Minutes", "Hours", "days", "Months" };
                ExportTime.ResetText();
                ExportTime.Items.Clear();

                ExportTime.Items.AddRange(Intervals);
                // A negative stored value falls back to Minutes. A value above 3 makes the
                // SelectedIndex setter throw, and the catch then skips every later step of the
                // load.
                if (JsonSettingInfo.FormInfo.ExportTime >= 0)
                {
                    ExportTime.SelectedIndex = JsonSettingInfo.FormInfo.ExportTime;
                }
                else
                {
                    ExportTime.SelectedIndex = 0;
                }
                ExportStartTime.Format = DateTimePickerFormat.Custom;
                ExportStartTime.CustomFormat = "hh:mm tt";
                // The stored value is TimeSpan text, such as "14:30:00", parsed as the .NET Framework
                // picker's Text does (Mono's parses only its custom format); empty means now.
                ExportStartTime.Value = JsonSettingInfo.FormInfo.ExportStartTime == "" ? DateTime.Now : DateTime.Parse(JsonSettingInfo.FormInfo.ExportStartTime);
                ExportEndTime.Format = DateTimePickerFormat.Custom;
                ExportEndTime.CustomFormat = "hh:mm tt";
                ExportEndTime.Value = JsonSettingInfo.FormInfo.ExportEndTime == "" ? DateTime.Now : DateTime.Parse(JsonSettingInfo.FormInfo.ExportEndTime);
                // The chained assignment also sets StoreService.Program.CompanyName, which
                // GetToken sends as subscribeName.
                CompanyNameTxt.Text = StoreService.Program.CompanyName = JsonSettingInfo.FormInfo.CompanyName;
                textUsername.Text = JsonSettingInfo.FormInfo.Username;
                // Setting Text fires textPassword_TextChanged when the value differs. That handler
                // re-encrypts the password into the settings and republishes the connection
                // string; the username box behaves the same way.
                textPassword.Text = Cryptography.DecryptCipherTextToPlainText(JsonSettingInfo.FormInfo.Password);
                textSyncExport.Text = JsonSettingInfo.FormInfo.ExportSyncInterval.ToString();
                ServerComboBox.Text = JsonSettingInfo.FormInfo.Servername;
                DatabasecomboBox.Text = JsonSettingInfo.FormInfo.DbSql;
                // Set after the server box, whose text the changed handler copies into the settings.
                ConnectionType.Checked = JsonSettingInfo.FormInfo.ConnectionType;

                // A missing history file is created with a default SynchTimeInfo, so the read
                // below always finds a file.
                if (!File.Exists(ElbeviaWebHistoryFilePath))
                {
                    SynchTimeInfoObj = new SynchTimeInfo();
                    string json = JsonConvert.SerializeObject(SynchTimeInfoObj);
                    File.WriteAllText(ElbeviaWebHistoryFilePath, json);
                }

                // The object is deserialized again even right after creation, so both paths leave
                // SynchTimeInfoObj holding what is on disk.
                SynchTimeInfoObj = JsonConvert.DeserializeObject<SynchTimeInfo>(RegKey.ReadFile(ElbeviaWebHistoryFilePath));

                //check status ok or not 
                int compare = DateTime.Compare(SynchTimeInfoObj.SuccessExportLastRunTime ?? new DateTime(1980, 01, 01), SynchTimeInfoObj.FailedLastRunTime ?? new DateTime(1980, 01, 01));
                // A missing time counts as 1980-01-01. For example, a success at 10:00 and a
                // failure at 11:00 compare as earlier, so the panel shows red with the failure
                // time and the error button. With both times missing they are equal, giving blue
                // and an empty date.
                if (compare == -1)
                {
                    ServiceStatusImage.Image = Properties.Resources.Red;
                    // ErrorMsg_Click parses this text back into a date to pick a log file. The
                    // blue branch leaves it empty.
                    ServiceDate.Text = SynchTimeInfoObj.FailedLastRunTime.ToString();
                    ErrorMsg.Visible = true;

                }
                else if (compare == 1)
                {
                    ServiceStatusImage.Image = Properties.Resources.Green;
                    ServiceDate.Text = SynchTimeInfoObj.SuccessExportLastRunTime.ToString();
                    ErrorMsg.Visible = false;
                }
                else if (compare == 0)
                {
                    ServiceStatusImage.Image = Properties.Resources.Blue;
                    ServiceDate.Text = "";
                    ErrorMsg.Visible = false;
                }
                // Runs last, after every field has been loaded, so the published string reflects
                // the whole stored configuration.
                UpdateConnectionString();
            }
            catch (Exception ex)
            {
                // Only logged. When this fires, controls set before the failure keep their new
                // values and the rest keep their old ones.
                _logger.LogError("elbevia web LoadElbeviaWebPage" + ex.Message);
            }
        }

        /// <summary>
        /// Same status logic as LoadElbeviaWebPage, without reloading settings. Keep the two in
        /// step.
        /// </summary>
        public void Refreshbutton_Click()
        {
            try
            {
                if (!File.Exists(ElbeviaWebHistoryFilePath))
                {
                    // The notice appears only on refresh; the load path creates the file silently.
                    MessageBox.Show("create file Syrian history", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    SynchTimeInfoObj = new SynchTimeInfo();
                    string json = JsonConvert.SerializeObject(SynchTimeInfoObj);
                    File.WriteAllText(ElbeviaWebHistoryFilePath, json);
                }

                SynchTimeInfoObj = JsonConvert.DeserializeObject<SynchTimeInfo>(RegKey.ReadFile(ElbeviaWebHistoryFilePath));

                //check status ok or not 
                int compare = DateTime.Compare(SynchTimeInfoObj.SuccessExportLastRunTime ?? new DateTime(1980, 01, 01), SynchTimeInfoObj.FailedLastRunTime ?? new DateTime(1980, 01, 01));
                if (compare == -1)
                {
                    ServiceStatusImage.Image = Properties.Resources.Red;
                    ServiceDate.Text = SynchTimeInfoObj.FailedLastRunTime.ToString();
                    ErrorMsg.Visible = true;

                }
                else if (compare == 1)
                {
                    ServiceStatusImage.Image = Properties.Resources.Green;
                    ServiceDate.Text = SynchTimeInfoObj.SuccessExportLastRunTime.ToString();
                    ErrorMsg.Visible = false;
                }
                else if (compare == 0)
                {
                    ServiceStatusImage.Image = Properties.Resources.Blue;
                    ServiceDate.Text = "";
                    ErrorMsg.Visible = false;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("elbevia web RefreshbuttonClick" + ex.Message);
            }

        }
        /// <summary>
        /// This replaces the shared settings object with a fresh one, so anything not copied here
        /// is reset to its defaults. When the interval is not a whole number, the interval of the
        /// object held before (the entry last loaded or saved) is kept.
        /// </summary>
        public JsonSettingInfo SaveElbeviaWebPage()
        {
            // The old object is kept only so the sync interval has a fallback value below.
            JsonSettingInfo SavedJsonSettingInfo = JsonSettingInfo;
            JsonSettingInfo = new JsonSettingInfo();
            try
            {
                JsonSettingInfo.FormInfo.CompanyName = CompanyNameTxt.Text.Trim();
                JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
                JsonSettingInfo.FormInfo.Username = textUsername.Text;

                // Stored encrypted. LoadElbeviaWebPage decrypts it when it fills the box again.
                JsonSettingInfo.FormInfo.Password = Cryptography.EncryptPlainTextToCipherText(textPassword.Text);
                JsonSettingInfo.FormInfo.DbSql = DatabasecomboBox.Text;
                // SelectedIndex is -1 when nothing is chosen, and that case is stored as 0,
                // Minutes.
                if (ExportTime.SelectedIndex >= 0)
                {
                    JsonSettingInfo.FormInfo.ExportTime = ExportTime.SelectedIndex;
                }
                else
                {
                    JsonSettingInfo.FormInfo.ExportTime = 0;
                }
                // Empty or non-numeric text keeps the interval held before.
                JsonSettingInfo.FormInfo.ExportSyncInterval = int.TryParse(textSyncExport.Text, out int interval) ? interval : SavedJsonSettingInfo.FormInfo.ExportSyncInterval;
                // TimeOfDay text, such as 23:59 giving "23:59:00", is the form LoadElbeviaWebPage
                // feeds back into the picker.
                JsonSettingInfo.FormInfo.ExportStartTime = ExportStartTime.Value.TimeOfDay.ToString();
                JsonSettingInfo.FormInfo.ExportEndTime = ExportEndTime.Value.TimeOfDay.ToString();
                JsonSettingInfo.FormInfo.ConnectionType = ConnectionType.Checked;

            }
            catch (Exception ex)
            {
                // If a step throws, the returned object keeps the fields set before it and
                // defaults for the rest, and it is already the shared JsonSettingInfo.
                _logger.LogError("SaveElbeviaWebPage :" + ex.Message);
            }
            return JsonSettingInfo;
        }
        /// <summary>
        /// Opens the dated log file under the executable's Logs folder. The date comes from the
        /// ServiceDate label, not from the history object.
        /// </summary>
        private void ErrorMsg_Click(object sender, EventArgs e)
        {
            try
            {

                string filepath = Path.GetDirectoryName(Application.ExecutablePath) + "/Logs/";
                // The label holds the ToString of a nullable DateTime, parsed back with the
                // current culture. An empty label from the blue status throws here, and the catch
                // logs it.
                DateTime Servicedate = DateTime.Parse(ServiceDate.Text);
                // Builds a name of the form log followed by the date as yyyy-MM-dd and the .txt
                // extension. Only the date part of the label is used.
                filepath += string.Format("log{0}.txt", Servicedate.Date.ToString("yyyy-MM-dd"));
                Process.Start("notepad.exe", filepath);

            }
            catch (Exception ex)
            {
                _logger.LogError("elbevia web page ErrorMsgClick  :" + ex.Message);
            }

        }
        /// <summary>
        /// When the box is checked, integrated security is used, so the login fields are disabled.
        /// Either way the database cache is cleared, since the visible databases can depend on the
        /// login.
        /// </summary>
        private void ConnectionType_CheckedChanged(object sender, EventArgs e)
        {
            if (ConnectionType.Checked)
            {
                JsonSettingInfo.FormInfo.ConnectionType = true;
                textUsername.Enabled = false;
                textPassword.Enabled = false;
                label1.Enabled = false;
                label3.Enabled = false;

            }
            else
            {
                JsonSettingInfo.FormInfo.ConnectionType = false;
                textUsername.Enabled = true;
                textPassword.Enabled = true;
                label1.Enabled = true;
                label3.Enabled = true;
            }
            DatabasecomboBox.Items.Clear();
            DatabasesList.Clear();
            // The current server text is copied in so the republished string uses it even if the
            // server box changed without raising its own event.
            JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
            UpdateConnectionString();

        }

        private void textUsername_TextChanged(object sender, EventArgs e)
        {
            // Username edits are published at once; there is no separate apply step.
            JsonSettingInfo.FormInfo.Username = textUsername.Text;
            UpdateConnectionString();
        }

        private void textPassword_TextChanged(object sender, EventArgs e)
        {
            // The settings keep only cipher text. TestConnect and InitializeFile decrypt it again
            // when they build their connection strings.
            JsonSettingInfo.FormInfo.Password = Cryptography.EncryptPlainTextToCipherText(textPassword.Text);
            UpdateConnectionString();
        }
        private void DatabasecomboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The server text is copied too, so a database picked after typing a server name pairs
            // the two correctly.
            JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
            JsonSettingInfo.FormInfo.DbSql = DatabasecomboBox.Text;
            UpdateConnectionString();
        }

        /// <summary>
        /// Rebuilds the server list from Utility.GetDataSources each time the dropdown opens. The
        /// database list, the cache and _connectionString are cleared, but nothing is republished
        /// to the notifier.
        /// </summary>
        private void ServerComboBox_DropDown(object sender, EventArgs e)
        {
            try
            {
                ServerComboBox.Items.Clear();
                List<string> serveNames = Utility.GetDataSources();
                for (int i = 0; i < serveNames.Count; i++)
                {
                    ServerComboBox.Items.Add(serveNames[i]);
                }
                DatabasesList.Clear();
                DatabasecomboBox.Items.Clear();
                _connectionString = "";
            }
            catch (Exception ex) { _logger.LogError("ServerComboBoxDropDown" + ex.Message); }

        }
        /// <summary>
        /// Draws only a one-pixel light gray top edge, which separates this panel from the one
        /// above it.
        /// </summary>
        private void TimePanel_Paint(object sender, PaintEventArgs e)
        {

            ControlPaint.DrawBorder(e.Graphics,
                              TimePanel.ClientRectangle,
                              Color.LightGray, 1, ButtonBorderStyle.None, //left
                              Color.LightGray, 1, ButtonBorderStyle.Solid,//top
                              Color.LightGray, 1, ButtonBorderStyle.None, //right
                              Color.LightGray, 1, ButtonBorderStyle.None);//bottom
        }

        /// <summary>
        /// A new server invalidates the cached database names, so the next database click queries
        /// again.
        /// </summary>
        private void ServerComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            DatabasecomboBox.Items.Clear();
            DatabasesList.Clear();
            JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
            UpdateConnectionString();
        }

        /// <summary>
        /// Tests a login against master, not the chosen database. This way a server can be checked
        /// before any database is picked.
        /// </summary>
        private void TestConnect_Click(object sender, EventArgs e)
        {
            Form loadingForm = new Form();
            try
            {

                loadingForm.Text = "Loading data...";
                loadingForm.Size = new System.Drawing.Size(300, 75);
                loadingForm.FormBorderStyle = FormBorderStyle.FixedDialog;
                loadingForm.StartPosition = FormStartPosition.CenterScreen;
                loadingForm.MinimizeBox = false;
                loadingForm.MaximizeBox = false;

                //Label 
                Label loadingLabel = new Label();
                loadingLabel.Text = "Connecting to server , Please wait...";
                loadingLabel.Dock = DockStyle.Fill;
                loadingLabel.Visible = true;
                loadingLabel.Location = new Point(10, 10);
                loadingForm.Controls.Add(loadingLabel);



                // Show the loading form
                loadingForm.Show();
                // Forces the loading form to paint now, since Open below blocks the UI thread;
                // Connect Timeout=10 in the string caps that wait.
                loadingForm.Refresh();


                JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
                JsonSettingInfo.FormInfo.ConnectionType = ConnectionType.Checked;
                // A JSON round trip makes a deep copy, so changing DbSql to master does not alter
                // the shared settings. _connectionString, however, is left pointing at master
                // until the next UpdateConnectionString.
                JsonSettingInfo JsonSettingInfo_temp = JsonConvert.DeserializeObject<JsonSettingInfo>(JsonConvert.SerializeObject(JsonSettingInfo));
                JsonSettingInfo_temp.FormInfo.DbSql = "master";
                // Decrypts the stored cipher text, which textPassword_TextChanged keeps in step
                // with the box.
                string DecryptPassword = Cryptography.DecryptCipherTextToPlainText(JsonSettingInfo_temp.FormInfo.Password);

                string IntegratedSecurity = "false";
                if (JsonSettingInfo_temp.FormInfo.ConnectionType == true)
                {
                    IntegratedSecurity = "true";
                    _connectionString = "Data Source=" + JsonSettingInfo_temp.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo_temp.FormInfo.DbSql + ";Integrated Security=" + IntegratedSecurity + ";Persist Security Info=false;User ID=" + JsonSettingInfo_temp.FormInfo.Username + ";Password= '" + DecryptPassword + "' ;Max Pool Size = 80;Packet Size=4096; Connect Timeout=10;  MultipleActiveResultSets=True;";

                }
                else
                {
                    _connectionString = "Data Source=" + JsonSettingInfo_temp.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo_temp.FormInfo.DbSql + ";Integrated Security=" + IntegratedSecurity + ";Persist Security Info=false;User ID=" + JsonSettingInfo_temp.FormInfo.Username + ";Password= '" + DecryptPassword + "' ;Max Pool Size = 80;Packet Size=4096; Connect Timeout=10;  MultipleActiveResultSets=True;";
                }

                // The using block closes the connection even if the message box call throws.
                using (SqlConnection DbConection = new SqlConnection(_connectionString))
                {
                    DbConection.Open();
                    loadingForm.Hide();
                    MessageBox.Show("Connection successful!");
                    DbConection.Close();
                }
            }
            catch (Exception ex)
            {
                loadingForm.Hide();
                // A malformed connection string fails here too, as a failed connection.
                MessageBox.Show("Connection failed. Error: " + ex.Message);
            }

        }

        /// <summary>
        /// Fills the database list only once per cache. A non-empty DatabasesList skips the query,
        /// and server or connection-type changes empty it. The guard checks the server name in the
        /// settings, not the text in the box.
        /// </summary>
        private void DatabasecomboBox_Click(object sender, EventArgs e)
        {
            if (!(string.IsNullOrEmpty(JsonSettingInfo.FormInfo.Servername)))
            {
                if (DatabasesList.Count <= 0)
                {
                    DatabasecomboBox.Items.Clear();
                    DatabasecomboBox.Text = "";
                    JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
                    JsonSettingInfo.FormInfo.ConnectionType = ConnectionType.Checked;
                    SqlConnection Con = new SqlConnection();
                    try
                    {
                        // The same deep copy as in TestConnect_Click, so querying master leaves
                        // the chosen database in the shared settings unchanged.
                        JsonSettingInfo JsonSettingInfo_temp = JsonConvert.DeserializeObject<JsonSettingInfo>(JsonConvert.SerializeObject(JsonSettingInfo));
                        JsonSettingInfo_temp.FormInfo.DbSql = "master";
                        DBConnection.Syrianinstance = null;
                        Con = DBConnection.SqlConnection(_logger, 4, JsonSettingInfo_temp);
                        Con.Open();
                        SqlCommand cmd = new SqlCommand("SELECT Name from sys.databases", Con);

                        using (SqlDataReader sqlDataReader = cmd.ExecuteReader())
                        {
                            string DatabaseName = string.Empty;
                            while (sqlDataReader.Read())
                            {
                                // Each name goes into both the box and the cache, which keeps the
                                // two identical.
                                DatabaseName = sqlDataReader["Name"].ToString();
                                DatabasecomboBox.Items.Add(DatabaseName);
                                DatabasesList.Add(DatabaseName);
                            }
                            sqlDataReader.Close();
                        }
                        Con.Close();
                    }
                    catch (Exception ex)
                    {
                        // If the read fails partway, the names read so far stay cached, and later
                        // clicks do not query again until something clears the list.
                        Con.Close();
                        MessageBox.Show(ex.Message);
                        _logger.LogError("AllsqlDatabaseName  " + ex.Message);
                    }
                }
            }
            else
            {
                MessageBox.Show("you should firstly determine server name ");
            }
        }

        /// <summary>
        /// Returns (true, "") on every call and never uses its arguments; the catch cannot be
        /// reached by the code inside the try.
        /// </summary>
        private static async Task<Tuple<bool, string>> CheckVersions(string Token, CommonDll.MSQLConnection connection, ILogger logger)
        {
            try
            {
                return new Tuple<bool, string>(true, "");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                logger.LogError("CheckVersions  " + ex.Message);
                return new Tuple<bool, string>(false, "");
            }
        }

        /// <summary>
        /// Returns the access token, or "" on any failure. The base address comes from config.json
        /// in the startup folder. Without that file BaseAddress stays unset, the relative GetAsync
        /// throws, and the catch returns "".
        /// </summary>
        public static async Task<string> GetToken()
        {
            try
            {
                HttpClient _client = new HttpClient();

                // Configuring the httpclient 
                string configPath = Path.Combine(Application.StartupPath, "config.json");
                if (File.Exists(configPath))
                {

                    string jsonFromConfig = File.ReadAllText(configPath);
                    RalvaRex_Integration_Service.ConfigWrapper config = JsonConvert.DeserializeObject<RalvaRex_Integration_Service.ConfigWrapper>(jsonFromConfig);

                    _client.BaseAddress = new Uri(config.CureentServer.TokenBaseAddress);
                }
                else
                {
                    MessageBox.Show("Config file not found!");
                }
                // Calling to get User access Token 
                var response = await _client.GetAsync("api/User/GetUserToken?subscribeName=" + StoreService.Program.CompanyName);

                var resonseAsString = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    var json = JObject.Parse(resonseAsString);

                    // Check if success is true and return the token
                    string JSuccessString = json.ContainsKey("success") && json["success"] != null ? json["success"].ToString() : string.Empty;

                    // A JSON true converts to the text "True", which the case-insensitive
                    // comparison accepts. For example,
                    // {"success":true,"data":[{"accessToken":"abc"}]} gives "abc". Any other shape
                    // returns "".
                    if (json.TryGetValue("success", out JToken success)) { if (string.Equals(success?.ToString(), "True", StringComparison.OrdinalIgnoreCase)) { return json["data"][0]["accessToken"].ToString(); } }
                    return "";
                }
                else
                {
                    _logger.LogError(response.StatusCode.ToString() + "get token API not OK response    " + resonseAsString);
                    return "";
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("get token ERROR " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Stores this form's logger in PelteNiaQuery, which the null-value check
        /// below uses.
        /// </summary>
        private async void InitializeFile_Click(object sender, EventArgs e)
        {
            // Set before the try, so the logger is in place even if validation fails.
            PelteNia.PelteNiaQuery._logger = _logger;
            try
            {
                JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
                JsonSettingInfo.FormInfo.ConnectionType = ConnectionType.Checked;
                // This is the same object, not a copy. The DbSql assignment on the next line
                // therefore changes both it and the shared settings.
                JsonSettingInfo JsonSettingInfo_temp = JsonSettingInfo;
                JsonSettingInfo.FormInfo.DbSql = DatabasecomboBox.Text;

                // Both names are required; the method stops here before any connection is opened.
                if (
                    string.IsNullOrEmpty(JsonSettingInfo.FormInfo.Servername)
                    ||
                    string.IsNullOrEmpty(JsonSettingInfo.FormInfo.DbSql)
                    )
                {
                    MessageBox.Show("you should firstly determine server name and database name ");
                    return;
                }

                // Decrypted from the stored cipher text, not read from the password box.
                string DecryptPassword = Cryptography.DecryptCipherTextToPlainText(JsonSettingInfo_temp.FormInfo.Password);

                string IntegratedSecurity = "false";
                if (JsonSettingInfo_temp.FormInfo.ConnectionType == true)
                {
                    IntegratedSecurity = "true";
                    _connectionString = "Data Source=" + JsonSettingInfo_temp.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo_temp.FormInfo.DbSql + ";Integrated Security=" + IntegratedSecurity + ";Persist Security Info=false;User ID=" + JsonSettingInfo_temp.FormInfo.Username + ";Password= '" + DecryptPassword + "' ;Max Pool Size = 80;Packet Size=4096; Connect Timeout=10;  MultipleActiveResultSets=True;";

                }
                else
                {
                    _connectionString = "Data Source=" + JsonSettingInfo_temp.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo_temp.FormInfo.DbSql + ";Integrated Security=" + IntegratedSecurity + ";Persist Security Info=false;User ID=" + JsonSettingInfo_temp.FormInfo.Username + ";Password= '" + DecryptPassword + "' ;Max Pool Size = 80;Packet Size=4096; Connect Timeout=10;  MultipleActiveResultSets=True;";
                }

                using (CommonDll.MSQLConnection connection = new CommonDll.MSQLConnection(_connectionString))
                {
                    try
                    {
                        connection.Open("");

                        // PelteNiaQuery uses this connection for the null-value maintenance step
                        // below.
                        PelteNia.PelteNiaQuery.connection = connection;
                        try
                        {
                            // The token is stored before any procedure runs. A failed fetch leaves
                            // "" and the procedures still run.
                            StoreService.Program.Token = await GetToken();
                            // The procedures run in this fixed order. ExecuteStoredProcedureMSQL
                            // catches its own errors, so one failure does not stop the later
                            // calls; each call shows its own message box.
                            ExecuteStoredProcedureMSQL(connection, JsonSettingInfo_temp, "dbo.mnrPrcInitTblMain");

                            ExecuteStoredProcedureMSQL(connection, JsonSettingInfo_temp, "dbo.mnrPrcExtraInitTblMain");

                            ExecuteStoredProcedureMSQL(connection, JsonSettingInfo_temp, "dbo.mnrPrcCreateTmpTblRep");

                            ExecuteStoredProcedureMSQL(connection, JsonSettingInfo_temp, "dbo.mnrPrcCreateTmpTblMain");

                            ExecuteStoredProcedureMSQL(connection, JsonSettingInfo_temp, "dbo.mnrRepInitTblsTrigger");

                            ExecuteStoredProcedureMSQL(connection, JsonSettingInfo_temp, "dbo.mnrPrcAddSubsecriber");


                            // The full data transfer runs only after the user answers Yes to this
                            // prompt.
                            if (MessageBox.Show(" هل تريد نقل جميع بيانات الجداول ", "Elbevia Sync", MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                ExecuteStoredProcedureMSQL(connection, JsonSettingInfo_temp, "dbo.mnrPrcWebSynchInitialize");
                                MessageBox.Show("تم بنجاح ");
                            }
                            // The null-value maintenance check runs only after a Yes here, with
                            // argument 1.
                            if (MessageBox.Show("هل تريد إجراء صيانة للداتا فحص القيم الخالية؟ : ", "Elbevia Sync", MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                PelteNia.PelteNiaQuery.CallMnrPrcCheckData_NulValProc(1);
                                MessageBox.Show(" بنجاح تم إجراء صيانة للداتا فحص القيم الخالية : ");
                            }

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("InitializeFile_Click CheckVersions : " + ex.Message);
                            _logger.LogError("InitializeFile_Click  CheckVersions : " + ex.Message);
                        }


                        // Shown whenever the connection opened, even if an inner step failed,
                        // since the inner catch handles those failures.
                        MessageBox.Show("تمت تهيئة قاعدة البيانات بنجاح");


                        return;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("حدث خطأ: " + ex.Message);
                        return;
                    }
                    finally
                    {
                        // Runs on both return paths, before the using block disposes the
                        // connection.
                        connection.Close(); // تأكد من إغلاق الاتصال
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("InitializeFile_Click : " + ex.Message);
                _logger.LogError("InitializeFile_Click  : " + ex.Message);
            }
        }

        /// <summary>
        /// Runs one stored procedure over an already open connection. It reports the result to both
        /// the log and a message box, and swallows its own exceptions.
        /// </summary>
        private void ExecuteStoredProcedureMSQL(CommonDll.MSQLConnection connection, JsonSettingInfo JsonSettingInfo_temp, string procedureName)
        {
            try
            {
                // Decrypted on every call, though only the subscriber procedure uses it.
                string decryptedPassword = Cryptography.DecryptCipherTextToPlainText(JsonSettingInfo_temp.FormInfo.Password);

                // إنشاء الأمر واستدعاء الإجراء
                using (var command = new CommonDll.MSQLCommand(connection, procedureName))
                {
                    // إضافة المعاملات إذا كانت مطلوبة
                    if (procedureName == "dbo.mnrPrcAddSubsecriber")
                    {
                        // Only dbo.mnrPrcAddSubsecriber takes parameters, the login and the plain
                        // password. The other procedures run with none.
                        command.AddParam("Login", JsonSettingInfo_temp.FormInfo.Username);
                        command.AddParam("Password", decryptedPassword);
                    }

                    // تنفيذ الإجراء
                    bool result = command.ExecuteProc();

                    // التحقق من النتيجة والإبلاغ عن النتيجة
                    _logger.LogInformation("Stored Procedure executed -  | procedureName: " + procedureName + " | Status: " + (result ? "Success" : "Failed"));
                    // The user must dismiss one box per procedure, which makes six in a row for a
                    // full initialize.
                    MessageBox.Show("Stored Procedure executed -  | procedureName: " + procedureName + " | Status: " + (result ? "Success" : "Failed"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("ExecuteStoredProcedureMSQL : " + ex.Message);
                _logger.LogError("ExecuteStoredProcedureMSQL  : " + ex.Message);
            }

        }

        /// <summary>
        /// Same top-edge border as TimePanel_Paint, drawn for the database panel.
        /// </summary>
        private void DatabasePanel_Paint(object sender, PaintEventArgs e)
        {
            ControlPaint.DrawBorder(e.Graphics,
                              DatabasePanel.ClientRectangle,
                              Color.LightGray, 1, ButtonBorderStyle.None, //left
                              Color.LightGray, 1, ButtonBorderStyle.Solid,//top
                              Color.LightGray, 1, ButtonBorderStyle.None, //right
                              Color.LightGray, 1, ButtonBorderStyle.None);//bottom
        }

    }
} 
