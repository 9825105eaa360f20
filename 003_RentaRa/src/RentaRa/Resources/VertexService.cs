/*
 * Connects the sync-settings panel to its stored settings and to SQL Server. LoadVertexPage must
 * run first: it fills the controls from a JsonSettingInfo, stores the history-file path, and reads
 * the last-run times that drive the status icon. While the user edits, the event handlers keep the
 * JsonSettingInfo field in step with the controls. That field is what the Connect button uses to
 * list databases. SaveVertexPage ignores the field's current contents, builds a fresh object from
 * the controls and returns it. Refreshbutton_Click rereads the history file to update the status
 * icon.
 */
using ClassLibrary;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;


namespace RentaRa.Resources
{
    public partial class VertexService : UserControl
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Working copy of the settings that the change handlers write into and
        /// Databaserefresh_Click_1 connects with; SaveVertexPage replaces it with a new object.
        /// </summary>
        private JsonSettingInfo JsonSettingInfo = new JsonSettingInfo();
        /// <summary>
        /// Static, so every instance of this control shares the last history read by LoadVertexPage
        /// or Refreshbutton_Click.
        /// </summary>
        private static SynchTimeInfo SynchTimeInfoObj;
        /// <summary>
        /// Static path set only by LoadVertexPage; until then it is null, File.Exists(null) returns
        /// false, and Refreshbutton_Click then throws in File.WriteAllText.
        /// </summary>
        private static string _VertexHistoryFilePath;
        /// <summary>
        /// The entry last loaded or saved; SaveVertexPage keeps its interval when the box does not
        /// hold a whole number.
        /// </summary>
        private JsonSettingInfo _SavedJsonSettingInfo = new JsonSettingInfo();
        
        public VertexService(ILogger plogger)
        {
            _logger = plogger;
            InitializeComponent();

            textPassword.PasswordChar = '*';

            // The last assignment wins: each picker ends up showing a 12-hour time with AM/PM, for
            // example 11:59 PM.
            ExportStartTime.Format = DateTimePickerFormat.Time;
            ExportStartTime.Format = DateTimePickerFormat.Custom;
            ExportStartTime.CustomFormat = "hh:mm tt";

            ExportEndTime.Format = DateTimePickerFormat.Time;
            ExportEndTime.Format = DateTimePickerFormat.Custom;
            ExportEndTime.CustomFormat = "hh:mm tt";

            ImportStartTime.Format = DateTimePickerFormat.Time;
            ImportStartTime.Format = DateTimePickerFormat.Custom;
            ImportStartTime.CustomFormat = "hh:mm tt";

            ImportEndTime.Format = DateTimePickerFormat.Time;
            ImportEndTime.Format = DateTimePickerFormat.Custom;
            ImportEndTime.CustomFormat = "hh:mm tt";
        }

        
        /// <summary>
        /// The _logger parameter hides the field of the same name, so the catch block logs through
        /// the logger passed in. Any exception stops the load at that point, and later controls
        /// keep their previous values.
        /// </summary>
        public void LoadVertexPage(ILogger _logger, JsonSettingInfo JsonSettingInfo, string VertexHistoryFilePath)
        {
            try
            {
                _VertexHistoryFilePath = VertexHistoryFilePath;
                _SavedJsonSettingInfo = JsonSettingInfo;
                textUsername.Text = JsonSettingInfo.FormInfo.Username;
                // The password is stored encrypted; it is decrypted for display, and
                // textPassword_TextChanged_1 fires on this assignment and writes it back encrypted
                // into the field.
                textPassword.Text = Cryptography.DecryptCipherTextToPlainText(JsonSettingInfo.FormInfo.Password);
                textSyncExport.Text = JsonSettingInfo.FormInfo.ExportSyncInterval.ToString();
                textSyncImport.Text = JsonSettingInfo.FormInfo.ImportSyncInterval.ToString();
                // Each call appends these four entries again. The stored ExportTime and ImportTime
                // values are indexes into this list, so 1 means Hours.
                var items = new[] { "Minutes", "Hours", "days", "Months" };
                ExportTime.Items.AddRange(items);
                ImportTime.Items.AddRange(items);

                // A negative stored index falls back to 0 (Minutes). An index above 3 makes
                // SelectedIndex throw ArgumentOutOfRangeException, which ends the load in the
                // catch.
                if (JsonSettingInfo.FormInfo.ExportTime >= 0)
                {
                    ExportTime.SelectedIndex = JsonSettingInfo.FormInfo.ExportTime;
                }
                else
                {
                    ExportTime.SelectedIndex = 0;
                }
                if (JsonSettingInfo.FormInfo.ImportTime >= 0)
                {
                    ImportTime.SelectedIndex = JsonSettingInfo.FormInfo.ImportTime;
                }
                else
                {
                    ImportTime.SelectedIndex = 0;
                }
                // SaveVertexPage stores TimeSpan strings such as 23:59:00; each picker is set to
                // that time of day (Mono's picker does not parse such text assigned to Text).
                ExportStartTime.Value = JsonSettingInfo.FormInfo.ExportStartTime == "" ? DateTime.Now : DateTime.Parse(JsonSettingInfo.FormInfo.ExportStartTime);
                ExportEndTime.Value = JsonSettingInfo.FormInfo.ExportEndTime == "" ? DateTime.Now : DateTime.Parse(JsonSettingInfo.FormInfo.ExportEndTime);

                ImportStartTime.Value = JsonSettingInfo.FormInfo.ImportStartTime == "" ? DateTime.Now : DateTime.Parse(JsonSettingInfo.FormInfo.ImportStartTime);
                ImportEndTime.Value = JsonSettingInfo.FormInfo.ImportEndTime == "" ? DateTime.Now : DateTime.Parse(JsonSettingInfo.FormInfo.ImportEndTime);

                // Setting Checked raises ConnectionType_CheckedChanged_1 when the value changes,
                // which enables or disables the login fields and clears the database list.
                ConnectionType.Checked = JsonSettingInfo.FormInfo.ConnectionType;
                // A missing history file is created from an empty SynchTimeInfo, so the read below
                // always has JSON to parse.
                if (!File.Exists(VertexHistoryFilePath))
                {
                    SynchTimeInfoObj = new SynchTimeInfo();
                    var jsonSettingString = JsonConvert.SerializeObject(SynchTimeInfoObj);
                    File.WriteAllText(VertexHistoryFilePath, jsonSettingString);
                }
                SynchTimeInfoObj = JsonConvert.DeserializeObject<SynchTimeInfo>(ServiceSetting.RegKey.ReadFile(VertexHistoryFilePath));

                // Lasttime becomes the later of the export and import success times. A missing
                // time counts as the fixed fallback date, so if neither exists Lasttime is that
                // date.
                DateTime Lasttime = SynchTimeInfoObj.SuccessExportLastRunTime ?? new DateTime(1980, 01, 01);

                if (DateTime.Compare(Lasttime, SynchTimeInfoObj.SuccessImportLastRunTime ?? new DateTime(1980, 01, 01)) > 0)
                {
                    Lasttime = SynchTimeInfoObj.SuccessExportLastRunTime ?? new DateTime(1980, 01, 01);
                }
                else
                {
                    Lasttime = SynchTimeInfoObj.SuccessImportLastRunTime ?? new DateTime(1980, 01, 01);
                }


                // Red when the last failure is later than the last success, green when the success
                // is later, blue when they are equal. Blue happens in practice when all three
                // times are missing. For example, an export success at 10:00, an import success at
                // 11:00 and a failure at 10:30 give Lasttime 11:00 and a green icon.
                if (DateTime.Compare(Lasttime, SynchTimeInfoObj.FailedLastRunTime ?? new DateTime(1980, 01, 01)) == -1)
                {
                    ServiceStatusImage.Image = Properties.Resources.Red;
                    ServiceDate.Text = SynchTimeInfoObj.FailedLastRunTime.ToString();
                    ErrorMsg.Visible = true;
                }
                else if (DateTime.Compare(Lasttime, SynchTimeInfoObj.FailedLastRunTime ?? new DateTime(1980, 01, 01)) == 1)
                {
                    ServiceStatusImage.Image = Properties.Resources.Green;
                    ServiceDate.Text = Lasttime.ToString();
                    ErrorMsg.Visible = false;
                }
                else if (DateTime.Compare(Lasttime, SynchTimeInfoObj.FailedLastRunTime ?? new DateTime(1980, 01, 01)) == 0)
                {
                    ServiceStatusImage.Image = Properties.Resources.Blue;
                    ServiceDate.Text = "";
                    ErrorMsg.Visible = false;
                }

                // These are assigned as text, not as selected items, because the combo lists are
                // only filled on DropDown and by the Connect button.
                ServerComboBox.Text = JsonSettingInfo.FormInfo.Servername;
                DatabasecomboBox.Text = JsonSettingInfo.FormInfo.DbSql;



            }
            catch (Exception ex)
            {
                _logger.LogError("vertex" + ex.Message);
            }


        }
        /// <summary>
        /// Reads every value straight from the controls. If an interval box is not a whole
        /// number, that interval stays as last loaded or saved.
        /// </summary>
        public JsonSettingInfo SaveVertexPage()
        {
            JsonSettingInfo = new JsonSettingInfo();
            try
            {
                JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
                JsonSettingInfo.FormInfo.Username = textUsername.Text;
                JsonSettingInfo.FormInfo.Password = Cryptography.EncryptPlainTextToCipherText(textPassword.Text);
                JsonSettingInfo.FormInfo.DbSql = DatabasecomboBox.Text;
                JsonSettingInfo.FormInfo.ExportTime = ExportTime.SelectedIndex;
                JsonSettingInfo.FormInfo.ImportTime = ImportTime.SelectedIndex;

                JsonSettingInfo.FormInfo.ExportSyncInterval = int.TryParse(textSyncExport.Text, out int exportInterval) ? exportInterval : _SavedJsonSettingInfo.FormInfo.ExportSyncInterval;
                JsonSettingInfo.FormInfo.ImportSyncInterval = int.TryParse(textSyncImport.Text, out int importInterval) ? importInterval : _SavedJsonSettingInfo.FormInfo.ImportSyncInterval;

                ExportStartTime.Format = DateTimePickerFormat.Custom;
                ExportStartTime.CustomFormat = "hh:mm tt";
                // TimeOfDay drops the date part, so 11:59 PM is saved as 23:59:00.
                JsonSettingInfo.FormInfo.ExportStartTime = ExportStartTime.Value.TimeOfDay.ToString();

                ExportEndTime.Format = DateTimePickerFormat.Custom;
                ExportEndTime.CustomFormat = "hh:mm tt";
                JsonSettingInfo.FormInfo.ExportEndTime = ExportEndTime.Value.TimeOfDay.ToString();

                ImportStartTime.Format = DateTimePickerFormat.Custom;
                ImportStartTime.CustomFormat = "hh:mm tt";
                JsonSettingInfo.FormInfo.ImportStartTime = ImportStartTime.Value.TimeOfDay.ToString();

                ImportEndTime.Format = DateTimePickerFormat.Custom;
                ImportEndTime.CustomFormat = "hh:mm tt";
                JsonSettingInfo.FormInfo.ImportEndTime = ImportEndTime.Value.TimeOfDay.ToString();

                JsonSettingInfo.FormInfo.ConnectionType = ConnectionType.Checked;
                _SavedJsonSettingInfo = JsonSettingInfo;
            }
            catch (Exception ex)
            {

                _logger.LogError(ex.Message);
            }

            return JsonSettingInfo;
        }


        /// <summary>
        /// When checked, the username and password fields are disabled. The database list is
        /// cleared because it was read with the previous credentials.
        /// </summary>
        private void ConnectionType_CheckedChanged_1(object sender, EventArgs e)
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
        }


        /// <summary>
        /// Lists the server's databases using the field's settings and the current server and
        /// authentication choice. The small loading form is shown and repainted by hand, because
        /// the query runs on the UI thread and would otherwise block its first paint.
        /// </summary>
        private void Databaserefresh_Click_1(object sender, EventArgs e)
        {
            Form LoadingData = new Form();
            try
            {
                // Configure the form
                LoadingData.Text = "Loading data...";
                LoadingData.Size = new System.Drawing.Size(300, 75);
                LoadingData.FormBorderStyle = FormBorderStyle.FixedDialog;
                LoadingData.StartPosition = FormStartPosition.CenterScreen;
                LoadingData.MinimizeBox = false;
                LoadingData.MaximizeBox = false;
                // Add a loading label
                Label lblLoading = new Label();
                lblLoading.Text = "Connecting to server , Please wait...";
                lblLoading.Dock = DockStyle.Fill;
                lblLoading.Visible = true;
                lblLoading.Location = new Point(10, 10);
                LoadingData.Controls.Add(lblLoading);

                LoadingData.Show();
                LoadingData.Refresh();

                DatabasecomboBox.Items.Clear();
                DatabasecomboBox.Text = "";
                JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
                JsonSettingInfo.FormInfo.ConnectionType = ConnectionType.Checked;


                SqlConnection con = new SqlConnection();
                try
                {
                    JsonSettingInfo JsonSettingInfo2 = JsonConvert.DeserializeObject<JsonSettingInfo>(JsonConvert.SerializeObject(this.JsonSettingInfo));
                    // The list comes from sys.databases, so the connection is requested with
                    // master as the database, on a copy that leaves the chosen database as it is.
                    JsonSettingInfo2.FormInfo.DbSql = "master";

                    DBConnection.Vertexinstance = null;
                    con = DBConnection.SqlConnection( _logger,1, JsonSettingInfo2);
                    con.Open();
                    // Each row's Name is added to the database list in the order the reader
                    // returns it.
                    SqlCommand Sqlcommand = new SqlCommand("SELECT Name from sys.databases", con);
                    using (SqlDataReader oReader = Sqlcommand.ExecuteReader())
                    {
                        string names = "";
                        while (oReader.Read())
                        {
                            names = oReader["Name"].ToString();
                            DatabasecomboBox.Items.Add(names);
                        }
                        oReader.Close();
                    }
                    con.Close();

                }
                catch (Exception ex)
                {

                    // A connection or query error is shown and logged here. Control then continues
                    // to the count check below, so the user also sees the failure message.
                    con.Close();
                    MessageBox.Show(ex.Message);

                    _logger.LogError("AllsqlDatabaseName  " + ex.Message);
                }



                LoadingData.Hide();
                // Success is judged only by whether at least one database name was loaded.
                if (DatabasecomboBox.Items.Count > 0)
                {
                    MessageBox.Show("Connection and get data Successed", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    MessageBox.Show("Connection and get data Falid : ", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception ed)
            {
                LoadingData.Hide();
                _logger.LogError(ed.Message);
                MessageBox.Show("Connection and get data Falid : " + ed.Message);
            }

        }

        /// <summary>
        /// Changing the server makes the loaded database names invalid, so the list is cleared.
        /// </summary>
        private void ServerComboBox_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            DatabasecomboBox.Items.Clear();
            JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
        }

        private void textUsername_TextChanged_1(object sender, EventArgs e)
        {
            JsonSettingInfo.FormInfo.Username = textUsername.Text;
        }

        /// <summary>
        /// Runs on every keystroke, so the field always holds the encrypted form of the full
        /// current text.
        /// </summary>
        private void textPassword_TextChanged_1(object sender, EventArgs e)
        {
            JsonSettingInfo.FormInfo.Password = Cryptography.EncryptPlainTextToCipherText(textPassword.Text);
        }

        /// <summary>
        /// Opens the log file for the day shown in ServiceDate in Notepad, for example Logs/log
        /// followed by that date as yyyy-MM-dd and .txt. ServiceDate holds a failure time only in
        /// the red state, which is the only state where the status code makes this button visible.
        /// Any text that DateTime.Parse cannot read makes it throw.
        /// </summary>
        private void ErrorMsg_Click_1(object sender, EventArgs e)
        {
            string ErrorLog = Path.GetDirectoryName(Application.ExecutablePath) + "/Logs/";
            DateTime timeData = DateTime.Parse(ServiceDate.Text);
            ErrorLog += string.Format("log{0}.txt", timeData.Date.ToString("yyyy-MM-dd"));

            Process.Start("notepad.exe", ErrorLog);
        }



        private void DatabasecomboBox_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            JsonSettingInfo.FormInfo.DbSql = DatabasecomboBox.Text;
        }



        /// <summary>
        /// The server list is rebuilt from Utility.GetDataSources each time the drop-down opens.
        /// The database list is cleared because it belongs to the server selected earlier.
        /// </summary>
        private void ServerComboBox_DropDown(object sender, EventArgs e)
        {
            try
            {
                ServerComboBox.Items.Clear();
                List<string> servers = Utility.GetDataSources();

                for (int i = 0; i < servers.Count; i++)
                {
                    ServerComboBox.Items.Add(servers[i]);
                }
                DatabasecomboBox.Items.Clear();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                MessageBox.Show("get servers faild: " + ex.Message);
            }
        }

        /// <summary>
        /// Draws only a 2-pixel top border, separating the time settings from the panel above.
        /// </summary>
        private void TimePanel_Paint(object sender, PaintEventArgs e)
        {
            ControlPaint.DrawBorder(e.Graphics, TimePanel.ClientRectangle,
                                    Color.LightGray, 2, ButtonBorderStyle.None,    // left
                                    Color.LightGray, 2, ButtonBorderStyle.Solid,    // top
                                    Color.LightGray, 2, ButtonBorderStyle.None,     // right
                                    Color.LightGray, 2, ButtonBorderStyle.None);    // bottom
        }

        /// <summary>
        /// Rereads the history file and updates the status icon, date and error button. It uses the
        /// path saved by LoadVertexPage, so LoadVertexPage must have run first.
        /// </summary>
        public void Refreshbutton_Click()
        {
            if (!File.Exists(_VertexHistoryFilePath))
            {
                MessageBox.Show("create file Syrian history", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                SynchTimeInfoObj = new SynchTimeInfo();
                var jsonSettingString = JsonConvert.SerializeObject(SynchTimeInfoObj);
                File.WriteAllText(_VertexHistoryFilePath, jsonSettingString);
            }
           
            SynchTimeInfoObj = JsonConvert.DeserializeObject<SynchTimeInfo>(ServiceSetting.RegKey.ReadFile(_VertexHistoryFilePath));

            // As in LoadVertexPage, the later of the export and import success times is compared
            // with the failure time.
            DateTime Lasttime = SynchTimeInfoObj.SuccessExportLastRunTime ?? new DateTime(1980, 01, 01);
            if (DateTime.Compare(Lasttime, SynchTimeInfoObj.SuccessImportLastRunTime ?? new DateTime(1980, 01, 01)) <= 0)
            {
                Lasttime = SynchTimeInfoObj.SuccessImportLastRunTime ?? new DateTime(1980, 01, 01);
            }
            if (DateTime.Compare(Lasttime, SynchTimeInfoObj.FailedLastRunTime ?? new DateTime(1980, 01, 01)) == -1)
            {
                ServiceStatusImage.Image = Properties.Resources.Red;
                ServiceDate.Text = SynchTimeInfoObj.FailedLastRunTime.ToString();
                ErrorMsg.Visible = true;
            }
            else if (DateTime.Compare(Lasttime, SynchTimeInfoObj.FailedLastRunTime ?? new DateTime(1980, 01, 01)) == 1)
            {
                ServiceStatusImage.Image = Properties.Resources.Green;
                ServiceDate.Text = Lasttime.ToString();
                ErrorMsg.Visible = false;
            }
            else if (DateTime.Compare(Lasttime, SynchTimeInfoObj.FailedLastRunTime ?? new DateTime(1980, 01, 01)) == 0)
            {
                ServiceStatusImage.Image = Properties.Resources.Blue;
                ServiceDate.Text = "";
                ErrorMsg.Visible = false;
            }
        }


        /// <summary>
        /// Draws 1-pixel top and bottom borders around the database row.
        /// </summary>
        private void DatabasePanel_Paint(object sender, PaintEventArgs e)
        {
            ControlPaint.DrawBorder(e.Graphics, DatabasePanel.ClientRectangle,
                                    Color.LightGray, 1, ButtonBorderStyle.None,    // left
                                    Color.LightGray, 1, ButtonBorderStyle.Solid,    // top
                                    Color.LightGray, 1, ButtonBorderStyle.None,     // right
                                    Color.LightGray, 1, ButtonBorderStyle.Solid);    // bottom
        }
    }
}
