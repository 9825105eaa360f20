/*
 * Provides the settings page for one export service: it fills its controls from a settings object,
 * lets the user edit the server, login and database choices, and hands back a fresh settings
 * object from SaveSaudiPage. LoadSaudiPage must run first, because it stores the history file path
 * and seeds the shared database list. Grid edits keep three things in step: the rows of
 * dataGridView1, the entries of Databases_List, and the per-database connection strings published
 * through the notifier. Listing databases builds a master-catalog connection string in a static
 * field. The file-name and type lookups then reuse that string, so they only work after a listing
 * has run.
 */
using ClassLibrary;
using RentaRa.Properties;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace RentaRa.Resources
{
    /// <summary>
    /// Most working state is static, so every instance of this control shares the same database
    /// lists, connection string and history data.
    /// </summary>
    public class SaudiService : UserControl
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Used as the service key in every notification, and GetServiceName overwrites it with the
        /// runtime type name.
        /// </summary>
        public static string serviceName = "SaudiService";
        /// <summary>
        /// Holds the published connection strings, keyed by service name and database name; the
        /// grid handlers remove and add entries here.
        /// </summary>
        private readonly IConnectionStringNotifier _notifier = ConnectionStringNotifier.Instance;
        /// <summary>
        /// Live settings object that the change handlers write into; SaveSaudiPage replaces it, so
        /// handlers then edit the object it returned.
        /// </summary>
        JsonSettingInfo JsonSettingInfo = new JsonSettingInfo();
        /// <summary>
        /// Built by GetAllDatabases against the master catalog and reused by GetDatabase_FileName
        /// and CheckDBType; empty until a listing has run.
        /// </summary>
        private static string connectionString = "";
        private static SynchTimeInfo SynchTimeInfoObj;
        /// <summary>
        /// Cache of the database names offered in the grid; clearing it makes the next click on a
        /// DataBase cell query the server again.
        /// </summary>
        public static List<object> DtabasesList = new List<object>();
        /// <summary>
        /// Chosen databases; a row's entry is the one its DataBase cell names. LoadSaudiPage and
        /// SaveSaudiPage assign this same list reference to the settings object, so edits here show
        /// up in both.
        /// </summary>
        public static List<Database> Databases_List = new List<Database>();
        /// <summary>
        /// Set by LoadSaudiPage; Refreshbutton_Click relies on it, so that method must not run
        /// before a page load.
        /// </summary>
        private static string _SaudiHistoryFilePath;

        /// <summary>
        /// The second Format assignment wins, so both pickers end up in Custom mode with a 12-hour
        /// hours:minutes and AM/PM display.
        /// </summary>
        public SaudiService(ILogger plogger)
        {
            this._logger = plogger; 
            InitializeComponent();
            textPassword.PasswordChar = '*';
            ExportStartTime.Format = DateTimePickerFormat.Time;
            ExportStartTime.Format = DateTimePickerFormat.Custom;
            ExportStartTime.CustomFormat = "hh:mm tt";
            ExportEndTime.Format = DateTimePickerFormat.Time;
            ExportEndTime.Format = DateTimePickerFormat.Custom;
            ExportEndTime.CustomFormat = "hh:mm tt";
        }

        /// <summary>
        /// Stores the runtime type name in the shared static before returning it, so later
        /// notifications use that name.
        /// </summary>
        public string GetServiceName()
        {
            serviceName = this.GetType().Name;
            return serviceName;
        }
        /// <summary>
        /// Builds the per-database connection string from the saved server and login plus the live
        /// password text box, then publishes it. Nothing is published when the server or the
        /// database name is empty. The two branches differ only in the Integrated Security value,
        /// and both use a ten-second connect timeout.
        /// </summary>
        public void UpdateConnectionString(string DataBaseName, JsonSettingInfo JsonSettingInfo)
        {
            var NewConnectionString = "";

            if (JsonSettingInfo.FormInfo.Servername != "" && DataBaseName != "")
            {
                var Auth = "false";
                if (JsonSettingInfo.FormInfo.ConnectionType)
                {
                    Auth = "true";
                    NewConnectionString = new SqlConnectionStringBuilder("Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + DataBaseName + ";Integrated Security=" + Auth + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=10;  MultipleActiveResultSets=True;") { Password = textPassword.Text }.ConnectionString;
                }
                else
                {
                    NewConnectionString = new SqlConnectionStringBuilder("Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + DataBaseName + ";Integrated Security=" + Auth + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=10;  MultipleActiveResultSets=True;") { Password = textPassword.Text }.ConnectionString;
                }
                // The notifier records the string under this service's name and the given
                // database, which the selection handler later matches when removing entries.
                _notifier.NotifyConnectionStringChanged(serviceName, DataBaseName, NewConnectionString); // Notify about the connection string
            }
        }
        /// <summary>
        /// Scales the bitmap to the requested size by constructing a new Bitmap from it.
        /// </summary>
        private Bitmap ResizeIcon(Bitmap icon, System.Drawing.Size newSize)
        {
            return new Bitmap(icon, newSize); // Resize the image directly
        }
        /// <summary>
        /// Copies saved settings into the controls, then restores the grid and publishes a
        /// connection string for each saved database. Everything runs inside one try. An exception
        /// logs a message prefixed with "saudi" and leaves the controls after the failing step
        /// unfilled.
        /// </summary>
        public void LoadSaudiPage(ILogger _logger, JsonSettingInfo JsonSettingInfo, string SaudiHistoryFilePath)
        {
            try
            {
                AddNewRow.Image = ResizeIcon(Properties.Resources.add_circle, new System.Drawing.Size(16, 16));
                AddNewRow.ImageAlign = ContentAlignment.TopLeft;
                AddNewRow.TextImageRelation = TextImageRelation.ImageBeforeText;
                _SaudiHistoryFilePath = SaudiHistoryFilePath;

                #region General
                textUsername.Text = JsonSettingInfo.FormInfo.Username;
                // The stored password is ciphertext; SaveSaudiPage and the password handler
                // encrypt it again on the way back.
                textPassword.Text = Cryptography.DecryptCipherTextToPlainText(JsonSettingInfo.FormInfo.Password);
                textSyncExport.Text = JsonSettingInfo.FormInfo.ExportSyncInterval.ToString();
                // Kept in the live settings, so a save with a bad interval keeps this one.
                this.JsonSettingInfo.FormInfo.ExportSyncInterval = JsonSettingInfo.FormInfo.ExportSyncInterval;
                // The saved ExportTime is an index into this array, so the order must stay fixed;
                // for example, 1 means Hours.
                var comboSource = new[] { "Minutes", "Hours", "days", "Months" };
                ExportTime.Items.Clear();
                ExportTime.Items.AddRange(comboSource);
                // A negative saved index falls back to the first unit, Minutes.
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
                // Expects the time-of-day text that SaveSaudiPage writes, such as "14:30:00",
                // which the picker then shows as 02:30 PM.
                ExportStartTime.Value = JsonSettingInfo.FormInfo.ExportStartTime == "" ? DateTime.Now : DateTime.Parse(JsonSettingInfo.FormInfo.ExportStartTime);

                ExportEndTime.Format = DateTimePickerFormat.Custom;
                ExportEndTime.CustomFormat = "hh:mm tt";
                ExportEndTime.Value = JsonSettingInfo.FormInfo.ExportEndTime == "" ? DateTime.Now : DateTime.Parse(JsonSettingInfo.FormInfo.ExportEndTime);
                #endregion


                #region Database
                // Changing Checked raises ConnectionType_CheckedChanged. That handler enables or
                // disables the login fields, writes the flag into the field settings object and
                // clears the database cache.
                ConnectionType.Checked = JsonSettingInfo.FormInfo.ConnectionType;
                ServerComboBox.Text = JsonSettingInfo.FormInfo.Servername;

                // Creates the history file with an empty record, so the read below always finds a
                // file.
                if (!File.Exists(SaudiHistoryFilePath))
                {
                    SynchTimeInfoObj = new SynchTimeInfo();
                    var jsonSyncTimeInfo_Saudi = JsonConvert.SerializeObject(SynchTimeInfoObj);
                    File.WriteAllText(SaudiHistoryFilePath, jsonSyncTimeInfo_Saudi);
                }
                var outputSaudiHistory = ServiceSetting.RegKey.ReadFile(SaudiHistoryFilePath);

                // Text without the success-time property name is treated as no history, and a
                // blank record is used instead.
                if (outputSaudiHistory != "" && outputSaudiHistory.Contains("SuccessExportLastRunTime")) // read outpath and make sure its a json file 
                {
                    SynchTimeInfoObj = JsonConvert.DeserializeObject<SynchTimeInfo>(outputSaudiHistory);
                }
                else
                {
                    SynchTimeInfoObj = new SynchTimeInfo();
                }

                // Missing times fall back to the same fixed date before comparing. For example, a
                // null success time and a set failure time compare below zero, giving the red
                // state. If both are null they compare equal, giving blue with an empty date.
                int result = DateTime.Compare((SynchTimeInfoObj.SuccessExportLastRunTime ?? new DateTime(1980, 01, 01)), (SynchTimeInfoObj.FailedLastRunTime ?? new DateTime(1980, 01, 01)));
                if (result < 0)
                {
                    ServiceStatusImage.Image = Properties.Resources.Red;
                    // The error button is shown only in this red state, where the date label holds
                    // the failure time that ErrorMsg_Click parses.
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

                // From here on, the settings object and the static list are the same list
                // instance.
                Databases_List = JsonSettingInfo.FormInfo.DatabaseList;
                dataGridView1.Rows.Clear();
                for (int i = 0; i < Databases_List.Count; i++)
                {

                    // Entries missing either name get no row, but they stay in the list.
                    if (!string.IsNullOrEmpty(Databases_List[i].DatabaseName) && !string.IsNullOrEmpty(Databases_List[i].FileName))
                    {
                        var rowIndex = dataGridView1.Rows.Add();
                        dataGridView1.Rows[rowIndex].Cells["FileName"].Value = Databases_List[i].FileName;
                        dataGridView1.Rows[rowIndex].Cells["Action"].Value = Properties.Resources.trash;
                        DataGridViewComboBoxCell comboBoxCell = (DataGridViewComboBoxCell)dataGridView1.Rows[rowIndex].Cells["DataBase"];
                        var Dbname = Databases_List[i].DatabaseName;
                        // A combo cell's value has to be one of its items, so the saved name is
                        // added first; otherwise the grid would reject it before any server
                        // listing has filled the choices.
                        if (!comboBoxCell.Items.Contains(Dbname))
                        {
                            comboBoxCell.Items.Add(Dbname);
                        }
                        comboBoxCell.Value = Dbname;
                        // Publishes a connection string for each restored database, using the
                        // password already placed in the text box above.
                        UpdateConnectionString(Databases_List[i].DatabaseName, JsonSettingInfo);
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                _logger.LogError("saudi" + ex.Message);
            }
        }

        /// <summary>
        /// Rereads the history file and redraws the status icon, date and error button with the
        /// same three-way comparison as LoadSaudiPage. It has no try block and no content check, so
        /// read or JSON errors reach the caller. The path must already have been set by
        /// LoadSaudiPage.
        /// </summary>
        public void Refreshbutton_Click()
        {
            int result;

            if (!File.Exists(_SaudiHistoryFilePath))
            {
                MessageBox.Show("create file Saudi history", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Information);
                SynchTimeInfoObj = new SynchTimeInfo();
                var jsonSyncTimeInfo_Saudi = JsonConvert.SerializeObject(SynchTimeInfoObj);
                File.WriteAllText(_SaudiHistoryFilePath, jsonSyncTimeInfo_Saudi);
            }
            SynchTimeInfoObj = JsonConvert.DeserializeObject<SynchTimeInfo>(ServiceSetting.RegKey.ReadFile(_SaudiHistoryFilePath));
            result = DateTime.Compare(SynchTimeInfoObj.SuccessExportLastRunTime ?? new DateTime(1980, 01, 01), SynchTimeInfoObj.FailedLastRunTime ?? new DateTime(1980, 01, 01));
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
        /// Builds a new settings object from the controls and makes it the live field. Interval text
        /// that is not a number, e.g. empty, keeps the interval of the live settings, the one last
        /// loaded or saved.
        /// </summary>
        public JsonSettingInfo SaveSaudiPage()
        {
            var previous = JsonSettingInfo;
            JsonSettingInfo = new JsonSettingInfo();
            try
            {
                JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
                JsonSettingInfo.FormInfo.Username = textUsername.Text;
                JsonSettingInfo.FormInfo.Password = Cryptography.EncryptPlainTextToCipherText(textPassword.Text);
                // With no unit selected, the index is -1; it is stored as 0 (Minutes).
                if (ExportTime.SelectedIndex >= 0)
                {
                    JsonSettingInfo.FormInfo.ExportTime = ExportTime.SelectedIndex;
                }
                else
                {
                    JsonSettingInfo.FormInfo.ExportTime = 0;
                }
                JsonSettingInfo.FormInfo.ExportSyncInterval = int.TryParse(textSyncExport.Text, out int interval) ? interval : previous.FormInfo.ExportSyncInterval;
                // TimeOfDay.ToString gives a 24-hour form such as "14:30:00", which LoadSaudiPage
                // feeds back into the picker text.
                JsonSettingInfo.FormInfo.ExportStartTime = ExportStartTime.Value.TimeOfDay.ToString();
                JsonSettingInfo.FormInfo.ExportEndTime = ExportEndTime.Value.TimeOfDay.ToString();
                JsonSettingInfo.FormInfo.ConnectionType = ConnectionType.Checked;
                // Hands over the shared list itself, so later grid edits keep changing the saved
                // object's list.
                JsonSettingInfo.FormInfo.DatabaseList = Databases_List; //  update info
            }
            catch (Exception ex)
            {
                _logger.LogError("SaveSaudiPage :" + ex.Message);
            }

            return JsonSettingInfo;
        }


        #region Databases

        /// <summary>
        /// Opens that day's log file in Notepad. The path is the Logs folder next to the
        /// executable, named "log" plus the date in yyyy-MM-dd form taken from the status date
        /// label. The button is visible only in the red state, where the label holds a parseable
        /// failure time.
        /// </summary>
        private void ErrorMsg_Click(object sender, EventArgs e)
        {
            string logFilePath = Path.GetDirectoryName(Application.ExecutablePath) + "/Logs/";
            var d = DateTime.Parse(ServiceDate.Text);
            logFilePath += string.Format("log{0}.txt", d.Date.ToString("yyyy-MM-dd"));
            Process.Start("notepad.exe", logFilePath);
        }

        /// <summary>
        /// Windows authentication disables the login fields. Either way, the flag and the server
        /// name are copied into the live settings, and the cached database list is dropped so it is
        /// reloaded with the new credentials.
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

            DtabasesList.Clear();
            JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
        }

        /// <summary>
        /// Keeps the live settings in step with each keystroke, so a listing or test uses the
        /// current login without a save.
        /// </summary>
        private void textUsername_TextChanged(object sender, EventArgs e)
        {
            JsonSettingInfo.FormInfo.Username = textUsername.Text;
        }

        /// <summary>
        /// Encrypts on every change; GetAllDatabases and Test_Connect decrypt this value to build
        /// their connection strings.
        /// </summary>
        private void textPassword_TextChanged(object sender, EventArgs e)
        {
            JsonSettingInfo.FormInfo.Password = Cryptography.EncryptPlainTextToCipherText(textPassword.Text);
        }

        /// <summary>
        /// Refills the server choices from Utility.GetDataSources each time the list opens. It also
        /// clears the cached database names, since they belong to the previous server.
        /// </summary>
        private void ServerComboBox_DropDown(object sender, EventArgs e)
        {
            try
            {
                ServerComboBox.Items.Clear();
                List<String> ListDataSources = Utility.GetDataSources();
                for (int i = 0; i < ListDataSources.Count; i++)
                {
                    ServerComboBox.Items.Add(ListDataSources[i]);
                }
                DtabasesList.Clear();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                MessageBox.Show("get servers faild: " + ex.Message);
            }


        }

        /// <summary>
        /// Adds an empty row. Databases_List gains an entry only once a database is picked in it,
        /// because user row-adding is turned off in the grid.
        /// </summary>
        private void AddNewRow_Click(object sender, EventArgs e)
        {
            dataGridView1.Rows.Add();
        }

        /// <summary>
        /// Looks up the database's mnrAccDBName extended property over the static master connection
        /// string. It writes the value into the row's FileName cell and returns it. The result is
        /// empty when no row is found; on any error a message box is shown and the empty result is
        /// returned.
        /// </summary>
        private string GetDatabase_FileName(string DatabaseName, int Row_Index)
        {
            string result = "";

            try
            {
                using (SqlConnection Cnn = new SqlConnection(connectionString))
                {
                    Cnn.Open();
                    if (Cnn != null && Cnn.State == ConnectionState.Open)
                    {
                        // A three-part name reaches the other database from the master connection;
                        // doubling "]" keeps the bracket-quoted name intact.
                        SqlCommand sqlCommand = new SqlCommand("SELECT Value FROM [" + DatabaseName.Replace("]", "]]") + "].sys.extended_properties WHERE Name='mnrAccDBName' ", Cnn);
                        using (SqlDataReader reader = sqlCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                result = reader["Value"].ToString();
                                dataGridView1.Rows[Row_Index].Cells["FileName"].Value = result;
                            }
                            reader.Close();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                _logger.LogError("GetDatabase_FileName  " + DatabaseName + ex.Message);

                return result;
            }

            return result;
        }

        /// <summary>
        /// Reports whether the database carries a DBType extended property equal to mnraccdb. Both
        /// sides are compared under a case- and accent-insensitive collation. Any returned row
        /// means true; any error shows a message and returns false. A new connection is opened for
        /// each database checked.
        /// </summary>
        private bool CheckDBType(string DatabaseName)
        {
            bool result = false;
            // USE switches the session to the target database first, because
            // sys.extended_properties only covers the current database.
            string sql = @"
                                USE [" + DatabaseName.Replace("]", "]]") + @"];
                                SELECT 
                                    CAST(value AS NVARCHAR(255)) COLLATE Arabic_CI_AI AS value 
                                FROM 
                                    sys.extended_properties 
                                WHERE 
                                    name = 'DBType' 
                                    AND CAST(value AS NVARCHAR(255)) COLLATE Arabic_CI_AI = 'mnraccdb';";

            try
            {
                using (SqlConnection Cnn = new SqlConnection(connectionString))
                {
                    Cnn.Open();
                    if (Cnn != null && Cnn.State == ConnectionState.Open)
                    {
                        SqlCommand cmd = new SqlCommand(sql, Cnn);
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                result = true;

                            }
                            reader.Close();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                _logger.LogError("checkDBType  " + DatabaseName + ex.Message);
                return false;
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the static master connection string from the live settings. It then refills
        /// both the name cache and the DataBase column choices with every database except master
        /// that passes CheckDBType. Errors are shown in a message box and logged, leaving whatever
        /// the lists held at that point.
        /// </summary>
        private void GetAllDatabases()
        {
            try
            {
                JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
                JsonSettingInfo.FormInfo.ConnectionType = ConnectionType.Checked;

                try
                {
                    // This local points to the same object as the field, so setting DbSql here
                    // also changes the field.
                    var JsonSettingInfo = this.JsonSettingInfo;

                    JsonSettingInfo.FormInfo.DbSql = "master";
                    var pass = Cryptography.DecryptCipherTextToPlainText(JsonSettingInfo.FormInfo.Password);
                    var Auth = "false";
                    if (JsonSettingInfo.FormInfo.ConnectionType)
                    {
                        Auth = "true";
                        // Connect Timeout=30 bounds the wait for an unreachable server, longer than
                        // the ten seconds used elsewhere on this page.
                        connectionString = new SqlConnectionStringBuilder("Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo.FormInfo.DbSql + ";Integrated Security=" + Auth + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;  MultipleActiveResultSets=True;") { Password = pass }.ConnectionString;
                    }
                    else
                    {
                        connectionString = new SqlConnectionStringBuilder("Data Source=" + JsonSettingInfo.FormInfo.Servername + ";Initial Catalog=" + JsonSettingInfo.FormInfo.DbSql + ";Integrated Security=" + Auth + ";Persist Security Info=false;User ID=" + JsonSettingInfo.FormInfo.Username + ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;  MultipleActiveResultSets=True;") { Password = pass }.ConnectionString;
                    }

                    using (SqlConnection Cnn = new SqlConnection(connectionString))
                    {
                        Cnn.Open();
                        // Both lists are cleared only after the connection opens, so a failed
                        // connection leaves the previous choices in place.
                        DtabasesList.Clear();
                        var DataBase_Column = (DataGridViewComboBoxColumn)dataGridView1.Columns["DataBase"];
                        DataBase_Column.Items.Clear();
                        using (SqlCommand cmd = new SqlCommand("SELECT name FROM sys.databases", Cnn))
                        {
                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    var DatabaseName = reader["name"].ToString();
                                    // The type check runs while this reader is still open; it uses
                                    // its own connection, so the two do not clash.
                                    if (!DatabaseName.Equals("master", StringComparison.OrdinalIgnoreCase) && CheckDBType(DatabaseName))
                                    {
                                        DtabasesList.Add(DatabaseName);
                                        DataBase_Column.Items.Add(DatabaseName);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    _logger.LogError("GetAllDatabases  " + ex.Message);
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                MessageBox.Show("Connection and get data Falid : " + ex.Message);
            }

        }

        /// <summary>
        /// Picking another server invalidates the cached database names and records the new server
        /// in the live settings.
        /// </summary>
        private void ServerComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            DtabasesList.Clear();
            JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
        }

        /// <summary>
        /// Column 0 is the DataBase combo column. Clicking it loads the server's databases once and
        /// reuses the cache until something clears it; with no server chosen, a prompt is shown
        /// instead.
        /// </summary>
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex == 0)
            {
                JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
                if (!string.IsNullOrEmpty(JsonSettingInfo.FormInfo.Servername))
                {
                    if (DtabasesList.Count <= 0)
                    {
                        GetAllDatabases();
                    }
                }
                else
                {
                    MessageBox.Show("you should firstly determine server name ");
                }
            }
        }
        /// <summary>
        /// The grid reuses one editing ComboBox across cells, so removing the handler before adding
        /// it keeps it from being attached several times.
        /// </summary>
        private void dataGridView1_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (dataGridView1.CurrentCell.ColumnIndex == 0)
            {
                if (e.Control is ComboBox cb)
                {
                    cb.SelectedIndexChanged -= DataBaseComboBox_SelectedIndexChanged;
                    cb.SelectedIndexChanged += DataBaseComboBox_SelectedIndexChanged;
                }
            }
        }

        /// <summary>
        /// Runs when the editing combo changes selection, and keeps Databases_List, the FileName
        /// cell and the notifier in step with the chosen name.
        /// </summary>
        private void DataBaseComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (dataGridView1.CurrentCell != null)
            {
                ComboBox cmb = sender as ComboBox;
                if (cmb != null)
                {
                    if (!string.IsNullOrEmpty(cmb.SelectedItem?.ToString() ?? ""))
                    {
                        var Index = dataGridView1.CurrentCell.RowIndex;
                        string newDatabaseName = cmb.SelectedItem.ToString();
                        // The row's entry is the one named by its earlier pick, still the cell's
                        // value while it is edited; a row that has one is swapping it for another.
                        var oldIndex = Databases_List.FindIndex(item => item.DatabaseName == dataGridView1.Rows[Index].Cells["DataBase"].Value as string);
                        if (oldIndex >= 0)
                        {
                            // this is row whith selected database 

                            Database oldDatabase = Databases_List[oldIndex];

                            // remove old db 
                            ConnectionStringNotifier.Instance.ConnectionStrings.RemoveAll(cs => cs.DatabaseName == oldDatabase.DatabaseName && cs.ServiceName == typeof(SaudiService).Name);
                            // The old entry's notifier records were removed just above. The same
                            // Database object is then renamed in place, so the row keeps its entry.
                            oldDatabase.DatabaseName = newDatabaseName;
                            oldDatabase.FileName = GetDatabase_FileName(newDatabaseName, Index);
                            dataGridView1.Rows[Index].Cells["Action"].Value = Properties.Resources.trash;
                        }
                        else
                        {
                            // at this case one db is selected replace with other old Db or this is new row and db selected is other db
                            var indx = Databases_List.FindIndex(item => item.DatabaseName == newDatabaseName);
                            // A name found elsewhere is a duplicate: this row has no entry, so every
                            // match takes the removal branch.
                            if (!string.IsNullOrEmpty(newDatabaseName))
                            {
                                // New name: the entry is appended, and the row's pick names it.
                                if (indx == -1)
                                {
                                    dataGridView1.Rows[Index].Cells["Action"].Value = Properties.Resources.trash;
                                    Database db = new Database() { DatabaseName = newDatabaseName, FileName = GetDatabase_FileName(newDatabaseName, Index) };
                                    Databases_List.Add(db);
                                }
                                else
                                {
                                    // The grid cannot remove the row from inside its own editing
                                    // control's event, so the removal runs once the event is over.
                                    dataGridView1.BeginInvoke((Action)(() => dataGridView1.Rows.RemoveAt(Index)));
                                }
                            }

                        }
                        // Publishes the string for the chosen name in every case, including when
                        // the duplicate row is being removed.
                        UpdateConnectionString(newDatabaseName, JsonSettingInfo);
                    }
                }

            }

        }
        /// <summary>
        /// A click on the trash image removes the list entry whose name matches the row's DataBase
        /// value, then deletes the row. A row with no value is deleted without touching the list.
        /// </summary>
        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == dataGridView1.Columns["Action"].Index && e.RowIndex >= 0)
            {
                var idValue = dataGridView1.Rows[e.RowIndex].Cells["DataBase"].Value?.ToString();
                if (idValue != null)
                {
                    var res = Databases_List.FirstOrDefault(item => item.DatabaseName == idValue);
                    if (res != null)
                    {
                        Databases_List.Remove(res);
                    }
                }


                dataGridView1.Rows.RemoveAt(e.RowIndex);
            }
        }
        #endregion

        /// <summary>
        /// Opens a connection to master using the live settings and the decrypted password, with a
        /// ten-second timeout, and reports success or failure in a message box. A small progress
        /// window covers the wait. Only SqlException is caught, so other errors, such as from
        /// decryption, reach the caller.
        /// </summary>
        private void Test_Connect_Click(object sender, EventArgs e)
        {

            string connectionString = "";
            Form loadingForm = new Form();

            try
            {

                // Set up the "Loading Data..." form
                loadingForm.Text = "Loading data...";
                loadingForm.Size = new System.Drawing.Size(300, 75);
                loadingForm.FormBorderStyle = FormBorderStyle.FixedDialog;
                loadingForm.StartPosition = FormStartPosition.CenterScreen;
                loadingForm.MinimizeBox = false;
                loadingForm.MaximizeBox = false;
                Label loadingLabel = new Label();
                loadingLabel.Text = "Connecting to server , Please wait...";
                loadingLabel.Dock = DockStyle.Fill;
                loadingLabel.Visible = true;
                loadingLabel.Location = new System.Drawing.Point(10, 10);
                loadingForm.Controls.Add(loadingLabel);

                // Show the loading form
                loadingForm.Show();
                // Forces the progress window to paint now, because Open below blocks the UI thread
                // until it connects or times out.
                loadingForm.Refresh();

                JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
                JsonSettingInfo.FormInfo.ConnectionType = ConnectionType.Checked;
                var settingInfo = this.JsonSettingInfo;
                settingInfo.FormInfo.DbSql = "master";
                var pass = Cryptography.DecryptCipherTextToPlainText(settingInfo.FormInfo.Password);
                var Auth = "false";
                if (settingInfo.FormInfo.ConnectionType)
                {
                    Auth = "true";
                    connectionString = new SqlConnectionStringBuilder("Data Source=" + settingInfo.FormInfo.Servername + ";Initial Catalog=" + settingInfo.FormInfo.DbSql + ";Integrated Security=" + Auth + ";Persist Security Info=false;User ID=" + settingInfo.FormInfo.Username + ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=10;  MultipleActiveResultSets=True;") { Password = pass }.ConnectionString;
                }
                else
                {
                    connectionString = new SqlConnectionStringBuilder("Data Source=" + settingInfo.FormInfo.Servername + ";Initial Catalog=" + settingInfo.FormInfo.DbSql + ";Integrated Security=" + Auth + ";Persist Security Info=false;User ID=" + settingInfo.FormInfo.Username + ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=10;  MultipleActiveResultSets=True;") { Password = pass }.ConnectionString;
                }

                using (SqlConnection Cnn = new SqlConnection(connectionString))
                {
                    Cnn.Open();

                    // Close the loading form
                    loadingForm.Hide();
                    MessageBox.Show("Connection successful!");
                    Cnn.Close();

                }
            }

            catch (SqlException ex)
            {
                loadingForm.Hide();
                MessageBox.Show("Connection failed. Error: " + ex.Message);
            }

        }

        /// <summary>
        /// DrawBorder takes the sides in the order left, top, right, bottom, so only the top and
        /// bottom edges get a light gray line.
        /// </summary>
        private void DatabasePanel_Paint(object sender, PaintEventArgs e)
        {
            ControlPaint.DrawBorder(e.Graphics, DatabasePanel.ClientRectangle,
     Color.LightGray, 1, ButtonBorderStyle.None,
     Color.LightGray, 1, ButtonBorderStyle.Solid,
     Color.LightGray, 1, ButtonBorderStyle.None,
     Color.LightGray, 1, ButtonBorderStyle.Solid);
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button ErrorMsg;
        private System.Windows.Forms.Label ServiceDate;
        private System.Windows.Forms.Label Endatlbl;
        private System.Windows.Forms.DateTimePicker ExportEndTime;
        private System.Windows.Forms.Label Startatlbl;
        private System.Windows.Forms.DateTimePicker ExportStartTime;
        private System.Windows.Forms.ComboBox ExportTime;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox textSyncExport;
        private System.Windows.Forms.PictureBox ServiceStatusImage;
        private System.Windows.Forms.TextBox textPassword;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textUsername;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox ConnectionType;
        private System.Windows.Forms.ComboBox ServerComboBox;
        private System.Windows.Forms.Button Test_Connect;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Panel ServerPanel;
        private System.Windows.Forms.Panel DatabasePanel;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Panel TimePanel;
        /// <summary>
        /// Handlers find cells by the column names DataBase, FileName and Action, and the selection
        /// handlers also rely on DataBase being column 0.
        /// </summary>
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Button AddNewRow;
        private System.Windows.Forms.DataGridViewImageColumn dataGridViewImageColumn1;
        private System.Windows.Forms.DataGridViewComboBoxColumn DataBase;
        private System.Windows.Forms.DataGridViewTextBoxColumn FileName;
        /// <summary>
        /// Holds the trash image that dataGridView1_CellContentClick treats as the row's delete
        /// button.
        /// </summary>
        private System.Windows.Forms.DataGridViewImageColumn Action;

        /// <summary>
        /// Frees the designer container's components before the base class disposes the control
        /// tree.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the three panels and wires the event handlers. The grid does not
        /// allow user-added rows, so rows come only from the Add Row button or LoadSaudiPage.
        /// </summary>
        private void InitializeComponent()
        {
            this.ErrorMsg = new System.Windows.Forms.Button();
            this.ServiceDate = new System.Windows.Forms.Label();
            this.Endatlbl = new System.Windows.Forms.Label();
            this.ExportEndTime = new System.Windows.Forms.DateTimePicker();
            this.Startatlbl = new System.Windows.Forms.Label();
            this.ExportStartTime = new System.Windows.Forms.DateTimePicker();
            this.ExportTime = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textSyncExport = new System.Windows.Forms.TextBox();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textUsername = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.Test_Connect = new System.Windows.Forms.Button();
            this.ServerComboBox = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.ConnectionType = new System.Windows.Forms.CheckBox();
            this.label12 = new System.Windows.Forms.Label();
            this.ServerPanel = new System.Windows.Forms.Panel();
            this.ServiceStatusImage = new System.Windows.Forms.PictureBox();
            this.DatabasePanel = new System.Windows.Forms.Panel();
            this.AddNewRow = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.DataBase = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.FileName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Action = new System.Windows.Forms.DataGridViewImageColumn();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.TimePanel = new System.Windows.Forms.Panel();
            this.dataGridViewImageColumn1 = new System.Windows.Forms.DataGridViewImageColumn();
            this.ServerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ServiceStatusImage)).BeginInit();
            this.DatabasePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.TimePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ErrorMsg
            // 
            this.ErrorMsg.BackColor = System.Drawing.SystemColors.Control;
            this.ErrorMsg.Location = new System.Drawing.Point(572, 79);
            this.ErrorMsg.Margin = new System.Windows.Forms.Padding(4);
            this.ErrorMsg.Name = "ErrorMsg";
            this.ErrorMsg.Size = new System.Drawing.Size(115, 28);
            this.ErrorMsg.TabIndex = 131;
            this.ErrorMsg.Text = "Error Msg";
            this.ErrorMsg.UseVisualStyleBackColor = false;
            this.ErrorMsg.Click += new System.EventHandler(this.ErrorMsg_Click);
            // 
            // ServiceDate
            // 
            this.ServiceDate.AutoSize = true;
            this.ServiceDate.Location = new System.Drawing.Point(533, 49);
            this.ServiceDate.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.ServiceDate.Name = "ServiceDate";
            this.ServiceDate.Size = new System.Drawing.Size(145, 16);
            this.ServiceDate.TabIndex = 130;
            this.ServiceDate.Text = "1980-01-01 00:00:00 PM";
            this.ServiceDate.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // Endatlbl
            // 
            this.Endatlbl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.Endatlbl.AutoSize = true;
            this.Endatlbl.ImageAlign = System.Drawing.ContentAlignment.TopRight;
            this.Endatlbl.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.Endatlbl.Location = new System.Drawing.Point(523, 18);
            this.Endatlbl.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.Endatlbl.Name = "Endatlbl";
            this.Endatlbl.Size = new System.Drawing.Size(45, 16);
            this.Endatlbl.TabIndex = 0;
            this.Endatlbl.Text = "End at";
            this.Endatlbl.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // ExportEndTime
            // 
            this.ExportEndTime.CustomFormat = "hh:mm tt";
            this.ExportEndTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.ExportEndTime.Location = new System.Drawing.Point(579, 14);
            this.ExportEndTime.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.ExportEndTime.Name = "ExportEndTime";
            this.ExportEndTime.ShowUpDown = true;
            this.ExportEndTime.Size = new System.Drawing.Size(107, 22);
            this.ExportEndTime.TabIndex = 4;
            this.ExportEndTime.Value = new System.DateTime(2020, 8, 2, 23, 59, 0, 0);
            // 
            // Startatlbl
            // 
            this.Startatlbl.AutoSize = true;
            this.Startatlbl.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.Startatlbl.Location = new System.Drawing.Point(339, 18);
            this.Startatlbl.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.Startatlbl.Name = "Startatlbl";
            this.Startatlbl.Size = new System.Drawing.Size(48, 16);
            this.Startatlbl.TabIndex = 123;
            this.Startatlbl.Text = "Start at";
            this.Startatlbl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // ExportStartTime
            // 
            this.ExportStartTime.CustomFormat = "hh:mm tt";
            this.ExportStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.ExportStartTime.Location = new System.Drawing.Point(396, 14);
            this.ExportStartTime.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.ExportStartTime.Name = "ExportStartTime";
            this.ExportStartTime.ShowUpDown = true;
            this.ExportStartTime.Size = new System.Drawing.Size(116, 22);
            this.ExportStartTime.TabIndex = 3;
            this.ExportStartTime.Value = new System.DateTime(2020, 8, 2, 0, 1, 0, 0);
            // 
            // ExportTime
            // 
            this.ExportTime.FormattingEnabled = true;
            this.ExportTime.Location = new System.Drawing.Point(196, 12);
            this.ExportTime.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.ExportTime.Name = "ExportTime";
            this.ExportTime.Size = new System.Drawing.Size(124, 24);
            this.ExportTime.TabIndex = 2;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label5.Location = new System.Drawing.Point(16, 18);
            this.label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(112, 16);
            this.label5.TabIndex = 116;
            this.label5.Text = "Sync Export Time";
            // 
            // textSyncExport
            // 
            this.textSyncExport.Location = new System.Drawing.Point(139, 14);
            this.textSyncExport.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.textSyncExport.Name = "textSyncExport";
            this.textSyncExport.Size = new System.Drawing.Size(48, 22);
            this.textSyncExport.TabIndex = 0;
            // 
            // textPassword
            // 
            this.textPassword.Location = new System.Drawing.Point(127, 138);
            this.textPassword.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.textPassword.Name = "textPassword";
            this.textPassword.Size = new System.Drawing.Size(295, 22);
            this.textPassword.TabIndex = 1;
            this.textPassword.TextChanged += new System.EventHandler(this.textPassword_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label3.Location = new System.Drawing.Point(17, 143);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(67, 16);
            this.label3.TabIndex = 114;
            this.label3.Text = "Password";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label7.Location = new System.Drawing.Point(17, 49);
            this.label7.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(50, 16);
            this.label7.TabIndex = 118;
            this.label7.Text = "Server ";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(20, 112);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.label1.Size = new System.Drawing.Size(40, 16);
            this.label1.TabIndex = 120;
            this.label1.Text = "Login";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // textUsername
            // 
            this.textUsername.Location = new System.Drawing.Point(127, 107);
            this.textUsername.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.textUsername.Name = "textUsername";
            this.textUsername.Size = new System.Drawing.Size(295, 22);
            this.textUsername.TabIndex = 0;
            this.textUsername.TextChanged += new System.EventHandler(this.textUsername_TextChanged);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label11.Location = new System.Drawing.Point(19, 10);
            this.label11.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(67, 16);
            this.label11.TabIndex = 181;
            this.label11.Text = "Database";
            // 
            // Test_Connect
            // 
            this.Test_Connect.BackColor = System.Drawing.SystemColors.Control;
            this.Test_Connect.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Test_Connect.Location = new System.Drawing.Point(572, 129);
            this.Test_Connect.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.Test_Connect.Name = "Test_Connect";
            this.Test_Connect.Size = new System.Drawing.Size(115, 31);
            this.Test_Connect.TabIndex = 1;
            this.Test_Connect.Text = "Test Connect";
            this.Test_Connect.UseVisualStyleBackColor = false;
            this.Test_Connect.Click += new System.EventHandler(this.Test_Connect_Click);
            // 
            // ServerComboBox
            // 
            this.ServerComboBox.FormattingEnabled = true;
            this.ServerComboBox.Location = new System.Drawing.Point(127, 44);
            this.ServerComboBox.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.ServerComboBox.Name = "ServerComboBox";
            this.ServerComboBox.Size = new System.Drawing.Size(295, 24);
            this.ServerComboBox.TabIndex = 0;
            this.ServerComboBox.DropDown += new System.EventHandler(this.ServerComboBox_DropDown);
            this.ServerComboBox.SelectedIndexChanged += new System.EventHandler(this.ServerComboBox_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(147, 86);
            this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(148, 16);
            this.label4.TabIndex = 122;
            this.label4.Text = "Windows Authontication";
            // 
            // ConnectionType
            // 
            this.ConnectionType.AutoSize = true;
            this.ConnectionType.Location = new System.Drawing.Point(127, 85);
            this.ConnectionType.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.ConnectionType.Name = "ConnectionType";
            this.ConnectionType.Size = new System.Drawing.Size(18, 17);
            this.ConnectionType.TabIndex = 1;
            this.ConnectionType.UseVisualStyleBackColor = true;
            this.ConnectionType.CheckedChanged += new System.EventHandler(this.ConnectionType_CheckedChanged);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label12.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label12.Location = new System.Drawing.Point(17, 11);
            this.label12.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(117, 16);
            this.label12.TabIndex = 183;
            this.label12.Text = "SQL Connection";
            // 
            // ServerPanel
            // 
            this.ServerPanel.Controls.Add(this.label1);
            this.ServerPanel.Controls.Add(this.label12);
            this.ServerPanel.Controls.Add(this.textUsername);
            this.ServerPanel.Controls.Add(this.Test_Connect);
            this.ServerPanel.Controls.Add(this.label7);
            this.ServerPanel.Controls.Add(this.label3);
            this.ServerPanel.Controls.Add(this.ConnectionType);
            this.ServerPanel.Controls.Add(this.textPassword);
            this.ServerPanel.Controls.Add(this.ErrorMsg);
            this.ServerPanel.Controls.Add(this.label4);
            this.ServerPanel.Controls.Add(this.ServiceDate);
            this.ServerPanel.Controls.Add(this.ServerComboBox);
            this.ServerPanel.Controls.Add(this.ServiceStatusImage);
            this.ServerPanel.Location = new System.Drawing.Point(3, 2);
            this.ServerPanel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ServerPanel.Name = "ServerPanel";
            this.ServerPanel.Size = new System.Drawing.Size(700, 165);
            this.ServerPanel.TabIndex = 0;
            // 
            // ServiceStatusImage
            // 
            this.ServiceStatusImage.Image = global::RentaRa.Properties.Resources.Blue;
            this.ServiceStatusImage.Location = new System.Drawing.Point(601, 11);
            this.ServiceStatusImage.Margin = new System.Windows.Forms.Padding(4);
            this.ServiceStatusImage.Name = "ServiceStatusImage";
            this.ServiceStatusImage.Size = new System.Drawing.Size(32, 34);
            this.ServiceStatusImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.ServiceStatusImage.TabIndex = 129;
            this.ServiceStatusImage.TabStop = false;
            // 
            // DatabasePanel
            // 
            this.DatabasePanel.Controls.Add(this.AddNewRow);
            this.DatabasePanel.Controls.Add(this.dataGridView1);
            this.DatabasePanel.Controls.Add(this.label11);
            this.DatabasePanel.Location = new System.Drawing.Point(3, 171);
            this.DatabasePanel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.DatabasePanel.Name = "DatabasePanel";
            this.DatabasePanel.Size = new System.Drawing.Size(700, 155);
            this.DatabasePanel.TabIndex = 1;
            this.DatabasePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.DatabasePanel_Paint);
            // 
            // AddNewRow
            // 
            this.AddNewRow.BackColor = System.Drawing.SystemColors.Control;
            this.AddNewRow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AddNewRow.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.AddNewRow.Location = new System.Drawing.Point(572, 10);
            this.AddNewRow.Margin = new System.Windows.Forms.Padding(4);
            this.AddNewRow.Name = "AddNewRow";
            this.AddNewRow.Size = new System.Drawing.Size(115, 30);
            this.AddNewRow.TabIndex = 1;
            this.AddNewRow.Text = "Add  Row";
            this.AddNewRow.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.AddNewRow.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.AddNewRow.UseVisualStyleBackColor = false;
            this.AddNewRow.Click += new System.EventHandler(this.AddNewRow_Click);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToOrderColumns = true;
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.ButtonFace;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.DataBase,
            this.FileName,
            this.Action});
            this.dataGridView1.Location = new System.Drawing.Point(21, 44);
            this.dataGridView1.Margin = new System.Windows.Forms.Padding(4);
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.dataGridView1.ShowCellErrors = false;
            this.dataGridView1.ShowCellToolTips = false;
            this.dataGridView1.ShowEditingIcon = false;
            this.dataGridView1.ShowRowErrors = false;
            this.dataGridView1.Size = new System.Drawing.Size(665, 102);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellClick);
            this.dataGridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellContentClick);
            this.dataGridView1.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dataGridView1_EditingControlShowing);
            // 
            // DataBase
            // 
            this.DataBase.FillWeight = 124.3315F;
            this.DataBase.HeaderText = "DataBase";
            this.DataBase.MinimumWidth = 6;
            this.DataBase.Name = "DataBase";
            // 
            // FileName
            // 
            this.FileName.FillWeight = 124.3315F;
            this.FileName.HeaderText = "FileName";
            this.FileName.MinimumWidth = 6;
            this.FileName.Name = "FileName";
            this.FileName.ReadOnly = true;
            // 
            // Action
            // 
            this.Action.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Action.FillWeight = 51.3369F;
            this.Action.HeaderText = " ";
            this.Action.Image = global::RentaRa.Properties.Resources.trash;
            this.Action.ImageLayout = System.Windows.Forms.DataGridViewImageCellLayout.Zoom;
            this.Action.MinimumWidth = 6;
            this.Action.Name = "Action";
            this.Action.ReadOnly = true;
            this.Action.Width = 32;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.ServerPanel);
            this.flowLayoutPanel1.Controls.Add(this.DatabasePanel);
            this.flowLayoutPanel1.Controls.Add(this.TimePanel);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 7);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(709, 410);
            this.flowLayoutPanel1.TabIndex = 164;
            // 
            // TimePanel
            // 
            this.TimePanel.Controls.Add(this.label5);
            this.TimePanel.Controls.Add(this.textSyncExport);
            this.TimePanel.Controls.Add(this.ExportTime);
            this.TimePanel.Controls.Add(this.ExportStartTime);
            this.TimePanel.Controls.Add(this.Startatlbl);
            this.TimePanel.Controls.Add(this.Endatlbl);
            this.TimePanel.Controls.Add(this.ExportEndTime);
            this.TimePanel.Location = new System.Drawing.Point(3, 330);
            this.TimePanel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.TimePanel.Name = "TimePanel";
            this.TimePanel.Size = new System.Drawing.Size(700, 50);
            this.TimePanel.TabIndex = 3;
            // 
            // dataGridViewImageColumn1
            // 
            this.dataGridViewImageColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.dataGridViewImageColumn1.FillWeight = 51.3369F;
            this.dataGridViewImageColumn1.HeaderText = "Action";
            this.dataGridViewImageColumn1.Image = global::RentaRa.Properties.Resources.trash;
            this.dataGridViewImageColumn1.ImageLayout = System.Windows.Forms.DataGridViewImageCellLayout.Zoom;
            this.dataGridViewImageColumn1.MinimumWidth = 6;
            this.dataGridViewImageColumn1.Name = "dataGridViewImageColumn1";
            this.dataGridViewImageColumn1.ReadOnly = true;
            this.dataGridViewImageColumn1.Width = 50;
            // 
            // SaudiService
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "SaudiService";
            this.Size = new System.Drawing.Size(719, 428);
            this.ServerPanel.ResumeLayout(false);
            this.ServerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ServiceStatusImage)).EndInit();
            this.DatabasePanel.ResumeLayout(false);
            this.DatabasePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.TimePanel.ResumeLayout(false);
            this.TimePanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
