/*
 * Backs a settings page that loads one sync configuration entry into its controls, lets the user
 * edit it, and returns a newly built settings object on save. LoadDTTSPage must run first: it
 * fills the controls from UserInfoobj and stores the history file path in a static field that
 * Refreshbutton_Click later reads. Edit handlers mirror changes into the JsonSettingInfo field,
 * and Databaserefresh_Click uses that object to connect to the server's master database and list
 * its databases. The status icon comes from comparing the last success time with the last failure
 * time in a JSON history file.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ClassLibrary;
using WindowsServiceTest;
using System.IO;
using RentaRa.Properties;
using ServiceSetting;

namespace RentaRa.Resources
{
    public partial class DTTSService : UserControl
    {

        private readonly ILogger _logger;
        /// <summary>
        /// Working copy of the connection settings. The edit handlers write into it, and the
        /// database listing connects with it. SaveDTTSPage replaces it with a new object built from
        /// the controls.
        /// </summary>
        private JsonSettingInfo JsonSettingInfo = new JsonSettingInfo();

        /// <summary>
        /// Static, so every instance of the page shares the last history read.
        /// </summary>
        private  static SynchTimeInfo SynchTimeInfoObj;
        /// <summary>
        /// Static and set only by LoadDTTSPage, so Refreshbutton_Click needs that call to have run
        /// first.
        /// </summary>
        private static string _DttsHistoryFilePath;
        /// <summary>
        /// The entry last loaded or saved; SaveDTTSPage keeps its number when a number box does not
        /// hold a whole number.
        /// </summary>
        private JsonSettingInfo _SavedJsonSettingInfo = new JsonSettingInfo();
        private static double _AppVersion;
        /// <summary>
        /// Must be assigned before LoadDTTSPage or LoadDTTAccDetermine, because both index its
        /// SettingInfoList.
        /// </summary>
        public UserInfoDTO UserInfoobj;
        public DTTSService(ILogger plogger)
        {
            this._logger = plogger;
            InitializeComponent();

            // Masks the decrypted password that LoadDTTSPage writes into this box.
            textPassword.PasswordChar = '*';
            this.ExportStartTime.Format = DateTimePickerFormat.Time;
            this.ExportStartTime.Format = DateTimePickerFormat.Custom;
            // The format "hh:mm tt" is a 12-hour clock with AM/PM, so 14:30 shows as 02:30 PM.
            // Only the time part of each picker is saved.
            this.ExportStartTime.CustomFormat = "hh:mm tt";

            this.ExportEndTime.Format = DateTimePickerFormat.Time;
            this.ExportEndTime.Format = DateTimePickerFormat.Custom;
            this.ExportEndTime.CustomFormat = "hh:mm tt";

            this.ImportStartTime.Format = DateTimePickerFormat.Time;
            this.ImportStartTime.Format = DateTimePickerFormat.Custom;
            this.ImportStartTime.CustomFormat = "hh:mm tt";


           
            this.ImportEndTime.Format = DateTimePickerFormat.Time;
            this.ImportEndTime.Format = DateTimePickerFormat.Custom;
            this.ImportEndTime.CustomFormat = "hh:mm tt";

        }


        public void LoadDTTSPage(ILogger _logger, string DttsHistoryFilePath)
        {
            try
            {
                // Index 2 is the entry this page edits. A null UserInfoobj or a shorter list
                // throws here, and the catch at the end only logs it, so the controls stay empty.
                var DTTSSetting = _SavedJsonSettingInfo = UserInfoobj.SettingInfoList[2];

                _DttsHistoryFilePath = DttsHistoryFilePath;
                this.textUsername.Text = DTTSSetting.FormInfo.Username;
                // Setting Text raises textPassword_TextChanged, which encrypts the text again into
                // the JsonSettingInfo field.
                this.textPassword.Text = Cryptography.DecryptCipherTextToPlainText(DTTSSetting.FormInfo.Password);
                this.textSyncExport.Text = DTTSSetting.FormInfo.ExportSyncInterval.ToString();
                this.textSyncImport.Text = DTTSSetting.FormInfo.ImportSyncInterval.ToString();


                // The position in this array is the stored unit index: 0 is Minutes and 3 is
                // Months. SaveDTTSPage writes SelectedIndex back, so the order must not change.
                var timesClocks = new string[] { "Minutes", "Hours", "days", "Months" };
                this.ExportTime.Items.AddRange(timesClocks);
                this.ImportTime.Items.AddRange(timesClocks);
                // A negative stored index falls back to 0. That covers a save made with nothing
                // selected, when SelectedIndex is -1.
                if (DTTSSetting.FormInfo.ExportTime >= 0)
                {
                    this.ExportTime.SelectedIndex = DTTSSetting.FormInfo.ExportTime;
                }
                else
                {
                    this.ExportTime.SelectedIndex = 0;

                }


                if (DTTSSetting.FormInfo.ImportTime >= 0)
                {
                    this.ImportTime.SelectedIndex = DTTSSetting.FormInfo.ImportTime;
                }
                else
                {
                    this.ImportTime.SelectedIndex = 0;

                }




                //Start at 
                this.ExportStartTime.Format = DateTimePickerFormat.Custom;
                this.ExportStartTime.CustomFormat = "hh:mm tt";
                // The stored value is a TimeOfDay string such as 14:30:00, written by
                // SaveDTTSPage. It is parsed as the Text setter does on Windows ("" keeps now),
                // since Mono's Text setter accepts only the custom format.
                this.ExportStartTime.Value = DTTSSetting.FormInfo.ExportStartTime == "" ? DateTime.Now : DateTime.Parse(DTTSSetting.FormInfo.ExportStartTime);

                //End at
                this.ExportEndTime.Format = DateTimePickerFormat.Custom;
                this.ExportEndTime.CustomFormat = "hh:mm tt";
                this.ExportEndTime.Value = DTTSSetting.FormInfo.ExportEndTime == "" ? DateTime.Now : DateTime.Parse(DTTSSetting.FormInfo.ExportEndTime);

                //Start at Import

                this.ImportStartTime.Format = DateTimePickerFormat.Custom;
                this.ImportStartTime.CustomFormat = "hh:mm tt";
                this.ImportStartTime.Value = DTTSSetting.FormInfo.ImportStartTime == "" ? DateTime.Now : DateTime.Parse(DTTSSetting.FormInfo.ImportStartTime);


                //End at Import
                this.ImportEndTime.Format = DateTimePickerFormat.Custom;
                this.ImportEndTime.CustomFormat = "hh:mm tt";
                this.ImportEndTime.Value = DTTSSetting.FormInfo.ImportEndTime == "" ? DateTime.Now : DateTime.Parse(DTTSSetting.FormInfo.ImportEndTime);


                
                // Assigning Checked raises ConnectionType_CheckedChanged when the value changes.
                // That handler enables or disables the login fields and clears the database list.
                // It runs before the server and database names are written below.
                this.ConnectionType.Checked = DTTSSetting.FormInfo.ConnectionType;


                this.ServerComboBox.Text = DTTSSetting.FormInfo.Servername;
                this.DatabasecomboBox.Text = DTTSSetting.FormInfo.DbSql;
                this.textAccDetermined.Text = DTTSSetting.FormInfo.AccDetermined.ToString();
               



                //Last service result
                if (!File.Exists(DttsHistoryFilePath))
                {
                    SynchTimeInfoObj = new SynchTimeInfo();
                    var json = JsonConvert.SerializeObject(SynchTimeInfoObj);
                    File.WriteAllText(_DttsHistoryFilePath, json);
                }
                string ser = RegKey.ReadFile(DttsHistoryFilePath);
                _logger.LogError(ser);
                SynchTimeInfoObj = JsonConvert.DeserializeObject<SynchTimeInfo>(ser);
                // A missing time is replaced by one fixed early date on both sides, so a recorded
                // run always compares as later than a missing one.
                DateTime DTTSLastRunTime = SynchTimeInfoObj.SuccessExportLastRunTime ?? new DateTime(1980, 1, 1);
                DateTime DTTSFailedLastRunTime = SynchTimeInfoObj.FailedLastRunTime ?? new DateTime(1980, 1, 1);

                // If only a failure is recorded, the success side takes the fallback and is
                // earlier, so the result is negative and the icon is red. If neither is recorded,
                // both sides are the fallback, so the result is 0 and the icon is blue with an
                // empty date.
                int result = DateTime.Compare(DTTSLastRunTime, DTTSFailedLastRunTime);


                if (result < 0)
                {
                    ServiceStatusImage.Image = Properties.Resources.Red;
                    ServiceDate.Text = SynchTimeInfoObj.FailedLastRunTime.ToString();
                    // The error button is shown only in the red case. Its click handler parses
                    // ServiceDate to find the matching log.
                    ErrorMsg.Visible = true;

                    // time1 is earlier than time2
                }
                else if (result > 0)
                {
                    ServiceStatusImage.Image = Properties.Resources.Green;
                    ServiceDate.Text = SynchTimeInfoObj.SuccessExportLastRunTime.ToString();
                    ErrorMsg.Visible = false;
                    // time1 is later than time2
                }
                else if (result == 0)
                {

                    ServiceStatusImage.Image = Properties.Resources.Blue;
                    ServiceDate.Text = "";
                    ErrorMsg.Visible = false;
                    // same time
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

            }



        }

        /// <summary>
        /// Runs as async void, so callers cannot await it, and failures surface only through the
        /// message box and log. When it is started on the UI thread, the awaits resume there, so
        /// updating textAccDetermined runs on the control's thread.
        /// </summary>
        public async void LoadDTTAccDetermine()
        {
            try
            {

                var UserToken = await new Apis().ApiAuth(_logger, UserInfoobj);
                // Uses the token from ApiAuth and the entry at index 0 of SettingInfoList, not the
                // one at index 2 that this page edits.
                Subscribe AccWrappermodel = await new Apis().GetSubscriptionsByName(_logger, UserInfoobj.SettingInfoList[0], _AppVersion, UserToken);
                // The shown count changes only when a subscription came back, its OId list is
                // non-empty and that list contains 1002. Otherwise the saved value stays.
                if (AccWrappermodel != null && AccWrappermodel.OId.Count > 0 && AccWrappermodel.OId.Contains(1002))
                {
                    textAccDetermined.Text = AccWrappermodel.userCount.ToString();

                }


            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
                _logger.LogError("in RentaRa  dlg LoadDTTAccDetermine : " + ex.Message);

            }

        }
        /// <summary>
        /// Repeats the status logic of LoadDTTSPage without its try/catch, so a read or parse error
        /// reaches the caller.
        /// </summary>
        public void Refreshbutton_Click()
        {

            if (!File.Exists(_DttsHistoryFilePath))
            {
                MessageBox.Show("create file dtts history", "Elbevia Synch",
                                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                SynchTimeInfoObj = new SynchTimeInfo();
                var json = JsonConvert.SerializeObject(SynchTimeInfoObj);
                File.WriteAllText(_DttsHistoryFilePath, json);

            }
            SynchTimeInfoObj = JsonConvert.DeserializeObject<SynchTimeInfo>(RegKey.ReadFile(_DttsHistoryFilePath));

            DateTime DTTSLastRunTime = SynchTimeInfoObj.SuccessExportLastRunTime ?? new DateTime(1980, 1, 1);
            DateTime DTTSFailedLastRunTime = SynchTimeInfoObj.FailedLastRunTime ?? new DateTime(1980, 1, 1);

            int result = DateTime.Compare(DTTSLastRunTime, DTTSFailedLastRunTime);
            if (result < 0)
            {
                ServiceStatusImage.Image = Properties.Resources.Red;
                ServiceDate.Text = SynchTimeInfoObj.FailedLastRunTime.ToString();

                ErrorMsg.Visible = true;
            }
            else if (result > 0)
            {

                ServiceStatusImage.Image = Properties.Resources.Green;
                ServiceDate.Text = SynchTimeInfoObj.SuccessExportLastRunTime.ToString();
                ErrorMsg.Visible = false;
            }
            else if (result == 0)
            {
                ServiceStatusImage.Image = Properties.Resources.Blue;
                ServiceDate.Text = "";
                ErrorMsg.Visible = false;
            }

        }



        /// <summary>
        /// Starts from a new object, so values the edit handlers wrote into the old field are
        /// replaced by a fresh read of every control.
        /// </summary>
        public JsonSettingInfo SaveDTTSPage()
        {
            JsonSettingInfo = new JsonSettingInfo();
            try
            {
                this.JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
                this.JsonSettingInfo.FormInfo.Username = textUsername.Text;
                this.JsonSettingInfo.FormInfo.Password = Cryptography.EncryptPlainTextToCipherText(textPassword.Text);
                this.JsonSettingInfo.FormInfo.DbSql = DatabasecomboBox.Text;
                this.JsonSettingInfo.FormInfo.ExportTime = ExportTime.SelectedIndex;
                this.JsonSettingInfo.FormInfo.ImportTime = ImportTime.SelectedIndex;
                // A non-numeric interval keeps the one last loaded or saved.
                this.JsonSettingInfo.FormInfo.ExportSyncInterval = int.TryParse(textSyncExport.Text, out int exportInterval) ? exportInterval : _SavedJsonSettingInfo.FormInfo.ExportSyncInterval;
                this.JsonSettingInfo.FormInfo.ImportSyncInterval = int.TryParse(textSyncImport.Text, out int importInterval) ? importInterval : _SavedJsonSettingInfo.FormInfo.ImportSyncInterval;
                // TimeOfDay keeps only the clock part, e.g. 14:30:00. LoadDTTSPage assigns this
                // string back to the picker's Text.
                this.JsonSettingInfo.FormInfo.ExportStartTime = ExportStartTime.Value.TimeOfDay.ToString();
                this.JsonSettingInfo.FormInfo.ExportEndTime = ExportEndTime.Value.TimeOfDay.ToString();
                this.JsonSettingInfo.FormInfo.ImportStartTime = ImportStartTime.Value.TimeOfDay.ToString();
                this.JsonSettingInfo.FormInfo.ImportEndTime = ImportEndTime.Value.TimeOfDay.ToString();
                this.JsonSettingInfo.FormInfo.ConnectionType = ConnectionType.Checked;
                this.JsonSettingInfo.FormInfo.AccDetermined = int.TryParse(textAccDetermined.Text, out int accDetermined) ? accDetermined : _SavedJsonSettingInfo.FormInfo.AccDetermined;
                _SavedJsonSettingInfo = JsonSettingInfo;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
            }
            return JsonSettingInfo;
        }

        private void ErrorMsg_Click(object sender, EventArgs e)
        {
            // Looks for the log in a Logs folder beside the executable. The file is named log plus
            // the last run's date in yyyy-MM-dd form.
            string Logpath = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "/Logs/";
            DateTime lastRun = DateTime.Parse(ServiceDate.Text);
            Logpath += string.Format("log{0}.txt", lastRun.Date.ToString("yyyy-MM-dd"));

            System.Diagnostics.Process.Start("notepad.exe", Logpath);


        }

        /// <summary>
        /// Wired to ServerComboBox. A new server means the listed databases no longer apply, so the
        /// list is emptied.
        /// </summary>
        private void ServerComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.DatabasecomboBox.Items.Clear();
            JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
        }

        /// <summary>
        /// Checked means Windows authentication, so login and password are disabled together with
        /// their labels. Either way the database list is cleared because it belonged to the
        /// previous connection settings.
        /// </summary>
        private void ConnectionType_CheckedChanged(object sender, EventArgs e)
        {
            if (ConnectionType.Checked == true)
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

            this.DatabasecomboBox.Items.Clear();
            JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;



        }

        private void Databaserefresh_Click(object sender, EventArgs e)
        {




            // A small modeless window tells the user to wait while the query runs on the UI
            // thread.
            Form loading = new Form();
            try
            {


                loading.Text = "Loading data...";
                loading.Size = new Size(300, 75);
                loading.FormBorderStyle = FormBorderStyle.FixedDialog;
                loading.StartPosition = FormStartPosition.CenterScreen;
                loading.MinimizeBox = false;
                loading.MaximizeBox = false;

                Label labelControl = new Label();
                labelControl.Text = "Connecting to server , Please wait...";
                labelControl.Dock = DockStyle.Fill;
                labelControl.Visible = true;
                labelControl.Location = new Point(10, 10);
                loading.Controls.Add(labelControl);
                loading.Show();
                // Refresh paints the window at once. Otherwise it would stay blank until the
                // blocking connection below returns.
                loading.Refresh();


                DatabasecomboBox.Items.Clear();
                DatabasecomboBox.Text = "";

                JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
                JsonSettingInfo.FormInfo.ConnectionType = ConnectionType.Checked;
                SqlConnection conDataBase = new SqlConnection();
                try
                {


                    JsonSettingInfo Setting = JsonConvert.DeserializeObject<JsonSettingInfo>(JsonConvert.SerializeObject(JsonSettingInfo));
                    // Points a copy of the settings at master, because sys.databases can be read
                    // from there regardless of the database chosen before.
                    Setting.FormInfo.DbSql = "master";
                    DBConnection.Dttsinstance = null;
                    conDataBase = DBConnection.SqlConnection(_logger, 2, Setting);


                    conDataBase.Open();


                    // Returns one row per database on the server. Each Name is added to the
                    // drop-down in server order.
                    SqlCommand cmdDataBase = new SqlCommand("SELECT Name from sys.databases", conDataBase);


                    using (SqlDataReader reader = cmdDataBase.ExecuteReader())
                    {
                        var data = "";
                        while (reader.Read())
                        {
                            data = reader["Name"].ToString();



                            DatabasecomboBox.Items.Add(data);
                        }
                        reader.Close();

                    }


                    conDataBase.Close();
                }
                catch (Exception ex)
                {
                    // A failure here is shown and logged, and execution continues below. Names
                    // added before the failure stay in the list.
                    conDataBase.Close();
                    MessageBox.Show(ex.Message);

                    _logger.LogError("AllsqlDatabaseName  " + ex.Message);

                }

                loading.Hide();
                // The outcome message depends only on the item count. A failed connection and a
                // server with no visible databases both report failure.
                if (DatabasecomboBox.Items.Count > 0)
                {
                    MessageBox.Show("Connection and get data Successed", "Elbevia Synch",
                                                     MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show("Connection and get data Falid : ", "Elbevia Synch",
                                                     MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                loading.Hide();

                _logger.LogError(ex.Message);
                MessageBox.Show("Connection and get data Faild : " + ex.Message);

            }
        }

       
       

        private void textUsername_TextChanged(object sender, EventArgs e)
        {
            JsonSettingInfo.FormInfo.Username = textUsername.Text;
        }

        private void textPassword_TextChanged(object sender, EventArgs e)
        {
            JsonSettingInfo.FormInfo.Password = Cryptography.EncryptPlainTextToCipherText(textPassword.Text);
        }

        private void DatabasecomboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            JsonSettingInfo.FormInfo.DbSql = DatabasecomboBox.Text;
        }

        /// <summary>
        /// Refills the server list from Utility.GetDataSources every time it opens. The database
        /// list is cleared because it may belong to a different server.
        /// </summary>
        private void ServerComboBox_DropDown(object sender, EventArgs e)
        {
            try
            {

                this.ServerComboBox.Items.Clear();
                var data = Utility.GetDataSources();
                for (int i = 0; i < data.Count; i++)
                {
                    this.ServerComboBox.Items.Add(data[i]);
                }
                this.DatabasecomboBox.Items.Clear();

            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);

                MessageBox.Show("get servers faild: " + ex.Message);
            }



        }
        private void TimePanel_Paint(object sender, PaintEventArgs e)
        {
            // DrawBorder takes the edges in left, top, right, bottom order, so only the top edge
            // of TimePanel gets a solid gray line.
            ControlPaint.DrawBorder(e.Graphics, this.TimePanel.ClientRectangle, Color.LightGray, 1, ButtonBorderStyle.None, Color.LightGray, 1, ButtonBorderStyle.Solid, Color.LightGray, 1, ButtonBorderStyle.None, Color.LightGray, 1, ButtonBorderStyle.None);

        }

        private void DatabasePanel_Paint(object sender, PaintEventArgs e)
        {
            // The same edge order applies here, so the top and bottom edges are solid.
            ControlPaint.DrawBorder(e.Graphics, this.DatabasePanel.ClientRectangle, Color.LightGray, 1, ButtonBorderStyle.None, Color.LightGray, 1, ButtonBorderStyle.Solid, Color.LightGray, 1, ButtonBorderStyle.None, Color.LightGray, 1, ButtonBorderStyle.Solid);
        }
    }
}
