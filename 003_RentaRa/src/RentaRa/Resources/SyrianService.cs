/*
 * Backs a settings user control: LoadSyrianPage fills the connection, database grid and schedule
 * controls from a JsonSettingInfo and from a JSON history file, and SaveSyrianPage builds a fresh
 * JsonSettingInfo from the controls. While the user edits, the TextChanged and CheckedChanged
 * handlers copy credentials into the JsonSettingInfo field, and TestConnect_Click and
 * GetAllDatabases read that field to build their connection strings. Clicking a DataBase cell
 * loads the server's database names once through a static connection that stays open. Picking a
 * name then queries that database for its file name and appends a record to the static
 * Databases_List. Clearing DtabasesList is how the server dropdown and the authentication checkbox
 * make that load run again.
 */
using ClassLibrary;
using RentaRa.Properties;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace RentaRa.Resources
{
    public partial class SyrianService : UserControl
    {
        /// <summary>
        /// Logger handed in at construction; LoadSyrianPage takes its own logger parameter, which
        /// shadows this field inside that method.
        /// </summary>
        private readonly ILogger _logger;
        
        /// <summary>
        /// Static, so the connection string and the connection are shared by every instance of the
        /// control; GetAllDatabases sets both, and GetDatabase_FileName uses the connection only
        /// while its State is Open.
        /// </summary>
        static string connectionString = "";
        static SqlConnection connection = null;

        /// <summary>
        /// Last-run record read from the history file; static like the path, which LoadSyrianPage
        /// stores so Refreshbutton_Click can read the same file later.
        /// </summary>
        private static SynchTimeInfo SynchTimeInfoObj;
        private static string _SyrianHistoryFilePath;

        /// <summary>
        /// Database names fetched from the server; an empty list means not loaded to
        /// dataGridView1_CellClick, so clearing it makes the next DataBase cell click reload.
        /// </summary>
        public static List<object> DtabasesList = new List<object>();
        /// <summary>
        /// Databases chosen in the grid; LoadSyrianPage points it at the loaded settings' own list,
        /// so additions and removals here change that list object, and SaveSyrianPage hands the
        /// same list back.
        /// </summary>
        public static List<Database> Databases_List = new List<Database>();

        /// <summary>
        /// Working settings kept in step by the TextChanged and CheckedChanged handlers;
        /// SaveSyrianPage replaces it with a new instance.
        /// </summary>
        JsonSettingInfo JsonSettingInfo = new JsonSettingInfo();
        public SyrianService(ILogger plogger)
        {
            _logger = plogger;

            InitializeComponent();
            // Masks the password box; the pickers below end in Custom format "hh:mm tt", so they
            // show 12-hour hours and minutes with AM/PM, e.g. 23:59 appears as 11:59 PM.
            textPassword.PasswordChar = '*';

            ExportStartTime.Format = DateTimePickerFormat.Time;
            ExportStartTime.Format = DateTimePickerFormat.Custom;
            ExportStartTime.CustomFormat = "hh:mm tt";
            ExportEndTime.Format = DateTimePickerFormat.Time;
            ExportEndTime.Format = DateTimePickerFormat.Custom;
            ExportEndTime.CustomFormat = "hh:mm tt";
        }

        /// <summary>
        /// Returns a new Bitmap scaled to newSize; the caller owns it, and the source bitmap is
        /// left as it is.
        /// </summary>
        private Bitmap ResizeIcon(Bitmap icon, Size newSize) { return new Bitmap(icon, newSize); }

        /// <summary>
        /// The JsonSettingInfo parameter shadows the field, so loading never replaces the field
        /// object. Assignments to controls can raise the handlers wired in the designer, though:
        /// setting textPassword.Text re-encrypts the password into the field's FormInfo.Password,
        /// and changing ConnectionType.Checked enables or disables the login fields. Any exception
        /// stops loading at that point and is only logged.
        /// </summary>
        public void LoadSyrianPage(ILogger _logger, JsonSettingInfo JsonSettingInfo, string SyrianHistoryFilePath)
        {
            try
            {
                _SyrianHistoryFilePath = SyrianHistoryFilePath;
                textUsername.Text = JsonSettingInfo.FormInfo.Username;
                // The stored password is ciphertext; it is decrypted for display, and
                // textPassword_TextChanged encrypts it again into the working settings.
                textPassword.Text = Cryptography.DecryptCipherTextToPlainText(JsonSettingInfo.FormInfo.Password);

                textSyncExport.Text = JsonSettingInfo.FormInfo.ExportSyncInterval.ToString();
                // Kept in the working settings, so a save with a bad interval keeps this one.
                this.JsonSettingInfo.FormInfo.ExportSyncInterval = JsonSettingInfo.FormInfo.ExportSyncInterval;

                // Interval units; the saved ExportTime is an index into this array, so 0 is
                // Minutes and 3 is Months, and a negative saved index falls back to Minutes.
                string[] _ExportTimeDrop = new[] { "Minutes", "Hours", "days", "Months" };

                ExportTime.Items.Clear();
                ExportTime.Items.AddRange(_ExportTimeDrop);
                if (JsonSettingInfo.FormInfo.ExportTime >= 0)
                    ExportTime.SelectedIndex = JsonSettingInfo.FormInfo.ExportTime;
                else
                    ExportTime.SelectedIndex = 0;



                ExportStartTime.Format = DateTimePickerFormat.Custom;
                ExportStartTime.CustomFormat = "hh:mm tt";
                // The stored value is the TimeOfDay string written by SaveSyrianPage, e.g.
                // "23:59:00", which the picker parses and shows as 11:59 PM.
                ExportStartTime.Value = JsonSettingInfo.FormInfo.ExportStartTime == "" ? DateTime.Now : DateTime.Parse(JsonSettingInfo.FormInfo.ExportStartTime);

                ExportEndTime.Format = DateTimePickerFormat.Custom;
                ExportEndTime.CustomFormat = "hh:mm tt";
                ExportEndTime.Value = JsonSettingInfo.FormInfo.ExportEndTime == "" ? DateTime.Now : DateTime.Parse(JsonSettingInfo.FormInfo.ExportEndTime);

                ConnectionType.Checked = JsonSettingInfo.FormInfo.ConnectionType;
                ServerComboBox.Text = JsonSettingInfo.FormInfo.Servername;

                // Writes a default SynchTimeInfo when the history file is missing, so the read
                // below always finds a file.
                if (!File.Exists(SyrianHistoryFilePath))
                {
                    SynchTimeInfoObj = new SynchTimeInfo();
                    var jsonString = JsonConvert.SerializeObject(SynchTimeInfoObj);
                    File.WriteAllText(SyrianHistoryFilePath, jsonString);
                }
                string ReadSynchTimeInfoObjFile = ServiceSetting.RegKey.ReadFile(SyrianHistoryFilePath);
                // Deserializes only when the text is non-empty and contains the
                // SuccessExportLastRunTime property name; anything else yields an empty record.
                if (ReadSynchTimeInfoObjFile != "" && ReadSynchTimeInfoObjFile.Contains("SuccessExportLastRunTime"))
                    SynchTimeInfoObj = JsonConvert.DeserializeObject<SynchTimeInfo>(ReadSynchTimeInfoObjFile);
                else
                    SynchTimeInfoObj = new SynchTimeInfo();


                // Missing times become the same fixed early date. Compare then returns -1 when the
                // failure is later (red, failure time shown, log button visible) and 1 when the
                // success is later (green, success time shown). It returns 0 when both times are
                // equal, including when both are missing (blue, no time shown).
                var DifDate = DateTime.Compare(SynchTimeInfoObj.SuccessExportLastRunTime ?? new DateTime(1980, 01, 01),
                                               SynchTimeInfoObj.FailedLastRunTime ?? new DateTime(1980, 01, 01));
                if (DifDate == -1)
                {
                    ServiceStatusImage.Image = Properties.Resources.Red;
                    ServiceDate.Text = SynchTimeInfoObj.FailedLastRunTime.ToString();
                    ErrorMsg.Visible = true;
                }
                else if (DifDate == 1)
                {
                    ServiceStatusImage.Image = Properties.Resources.Green;
                    ServiceDate.Text = SynchTimeInfoObj.SuccessExportLastRunTime.ToString();
                    ErrorMsg.Visible = false;
                }
                else if (DifDate == 0)
                {
                    ServiceStatusImage.Image = Properties.Resources.Blue;
                    ServiceDate.Text = "";
                    ErrorMsg.Visible = false;
                }
                // Shares the settings' list object rather than copying it.
                Databases_List = JsonSettingInfo.FormInfo.DatabaseList;

                // One grid row per entry with a non-empty name; entries with empty names stay in
                // the list but get no row.
                dataGridView1.Rows.Clear();
                for (int x = 0; x < Databases_List.Count; x++)
                {
                    if (!string.IsNullOrEmpty(Databases_List[x].DatabaseName))
                    {
                        var index = dataGridView1.Rows.Add();
                        dataGridView1.Rows[index].Cells["FileName"].Value = Databases_List[x].FileName;
                        dataGridView1.Rows[index].Cells["Action"].Value = Properties.Resources.trash;

                        // A combo cell's Value must be one of its Items, so the name is added to
                        // this cell's own items first; the column-wide item list fills only later,
                        // in GetAllDatabases.
                        DataGridViewComboBoxCell cb = (DataGridViewComboBoxCell)dataGridView1.Rows[index].Cells["DataBase"];
                        var item = Databases_List[x].DatabaseName;
                        if (!cb.Items.Contains(item))
                            cb.Items.Add(item);
                        cb.Value = item;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("syrian" + ex.Message);

            }
        }
        /// <summary>
        /// Re-reads the history file and applies the same red, green or blue rule as
        /// LoadSyrianPage; it needs LoadSyrianPage to have run first, since that call sets
        /// _SyrianHistoryFilePath.
        /// </summary>
        public void Refreshbutton_Click()
        {

            if (!File.Exists(_SyrianHistoryFilePath))
            {
                // A missing file is reported to the user and recreated with a default record
                // before the read.
                MessageBox.Show("create file Syrian history", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                SynchTimeInfoObj = new SynchTimeInfo();
                var jsonString = JsonConvert.SerializeObject(SynchTimeInfoObj);
                File.WriteAllText(_SyrianHistoryFilePath, jsonString);
            }
            // A null deserialization result is replaced by an empty record, which shows as blue.
            SynchTimeInfoObj = JsonConvert.DeserializeObject<SynchTimeInfo>(ServiceSetting.RegKey.ReadFile(_SyrianHistoryFilePath)) ?? new SynchTimeInfo();
            var DifDate = DateTime.Compare(SynchTimeInfoObj.SuccessExportLastRunTime ?? new DateTime(1980, 01, 01),
                                      SynchTimeInfoObj.FailedLastRunTime ?? new DateTime(1980, 01, 01));
            if (DifDate == -1)
            {
                ServiceStatusImage.Image = Properties.Resources.Red;
                ServiceDate.Text = SynchTimeInfoObj.FailedLastRunTime.ToString();
                ErrorMsg.Visible = true;
            }
            else if (DifDate == 1)
            {
                ServiceStatusImage.Image = Properties.Resources.Green;
                ServiceDate.Text = SynchTimeInfoObj.SuccessExportLastRunTime.ToString();
                ErrorMsg.Visible = false;
            }
            else if (DifDate == 0)
            {
                ServiceStatusImage.Image = Properties.Resources.Blue;
                ServiceDate.Text = "";
                ErrorMsg.Visible = false;
            }
        }
        /// <summary>
        /// Builds a new settings object from the controls and makes it the working field. The steps
        /// run in order inside one try. Interval text that is not a number, e.g. empty, keeps the
        /// interval of the working settings, the one last loaded or saved.
        /// </summary>
        public JsonSettingInfo SaveSyrianPage()
        {
            var previous = JsonSettingInfo;
            JsonSettingInfo = new JsonSettingInfo();
            try
            {
                JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
                JsonSettingInfo.FormInfo.Username = textUsername.Text;

                // Saved encrypted; DbSql is not set here.
                JsonSettingInfo.FormInfo.Password = Cryptography.EncryptPlainTextToCipherText(textPassword.Text);

                if (ExportTime.SelectedIndex >= 0)
                    JsonSettingInfo.FormInfo.ExportTime = ExportTime.SelectedIndex;
                else
                    JsonSettingInfo.FormInfo.ExportTime = 0;


                JsonSettingInfo.FormInfo.ExportSyncInterval = int.TryParse(textSyncExport.Text, out int interval) ? interval : previous.FormInfo.ExportSyncInterval;

                // Keeps only the time part as "hh:mm:ss", e.g. 23:59 becomes "23:59:00", which
                // LoadSyrianPage feeds back into the picker.
                JsonSettingInfo.FormInfo.ExportStartTime = ExportStartTime.Value.TimeOfDay.ToString();
                JsonSettingInfo.FormInfo.ExportEndTime = ExportEndTime.Value.TimeOfDay.ToString();
                JsonSettingInfo.FormInfo.ConnectionType = ConnectionType.Checked;

                JsonSettingInfo.FormInfo.DatabaseList = Databases_List;
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);

            }
            return JsonSettingInfo;
        }
        /// <summary>
        /// Opens a log in Notepad. The date part of the shown ServiceDate text picks
        /// Logs/log{yyyy-MM-dd}.txt beside the executable. The button is visible only in the red
        /// state, when ServiceDate holds the failure time.
        /// </summary>
        private void ErrorMsg_Click(object sender, EventArgs e)
        {
            string logFilePath = Path.GetDirectoryName(Application.ExecutablePath) + "/Logs/";
            var dt = DateTime.Parse(ServiceDate.Text);
            logFilePath += string.Format("log{0}.txt", dt.Date.ToString("yyyy-MM-dd"));
            Process.Start("notepad.exe", logFilePath);
        }
        private void ConnectionType_CheckedChanged(object sender, EventArgs e)
        {
            // Checked means Windows authentication, so the login and password fields are disabled;
            // the flag goes into the working settings for the next connection string.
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
            // Clearing the names makes GetAllDatabases reconnect with the new authentication mode
            // on the next DataBase cell click.
            DtabasesList.Clear();
            JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
        }
        /// <summary>
        /// Opens and closes a one-off connection to master to check the entered server and
        /// credentials. A small non-modal wait form shows while it connects and is hidden before
        /// the result message. Only SqlException is caught.
        /// </summary>
        private void TestConnect_Click(object sender, EventArgs e)
        {
            string _connectionString = "";
            Form form = new Form();
            try
            {
                form.Text = "Loading data...";
                form.Size = new Size(300, 75);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;

                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;


                Label label = new Label();
                label.Text = "Connecting to server , Please wait...";
                label.Dock = DockStyle.Fill;
                label.Visible = true;
                label.Location = new Point(10, 10);

                form.Controls.Add(label);
                form.Show();
                // Refresh paints the wait form at once, because Open below blocks the UI thread.
                form.Refresh();

                JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
                JsonSettingInfo.FormInfo.ConnectionType = ConnectionType.Checked;
                // _JsonSettingInfo is the same object as the field, so setting DbSql to master
                // changes the working settings too.
                JsonSettingInfo _JsonSettingInfo = JsonSettingInfo;
                _JsonSettingInfo.FormInfo.DbSql = "master";
                // FormInfo.Password holds ciphertext from textPassword_TextChanged or the loaded
                // settings.
                string decryptPassword = Cryptography.DecryptCipherTextToPlainText(_JsonSettingInfo.FormInfo.Password);

                var IntegratedSecurity = "false";
                // Both branches build the same string; only Integrated Security differs, true when
                // the checkbox is ticked, and Connect Timeout is 10 seconds.
                if (_JsonSettingInfo.FormInfo.ConnectionType)
                {
                    IntegratedSecurity = "true";
                    _connectionString = new SqlConnectionStringBuilder(@"Data Source=" +
                    _JsonSettingInfo.FormInfo.Servername +
                    ";Initial Catalog=" +
                    _JsonSettingInfo.FormInfo.DbSql +
                    ";Integrated Security=" +
                    IntegratedSecurity +
                    ";Persist Security Info=false;User ID=" +
                    _JsonSettingInfo.FormInfo.Username +
                    ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=10;" +
                    "  MultipleActiveResultSets=True;") { Password = decryptPassword }.ConnectionString;

                }
                else
                {
                    _connectionString = new SqlConnectionStringBuilder(@"Data Source=" +
                                         _JsonSettingInfo.FormInfo.Servername +
                                         ";Initial Catalog=" +
                                         _JsonSettingInfo.FormInfo.DbSql +
                                         ";Integrated Security=" +
                                         IntegratedSecurity +
                                         ";Persist Security Info=false;User ID=" +
                                         _JsonSettingInfo.FormInfo.Username +
                                         ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=10;" +
                                         "  MultipleActiveResultSets=True;") { Password = decryptPassword }.ConnectionString;
                }
                using (var _SqlConnection = new SqlConnection(_connectionString))
                {

                    _SqlConnection.Open();
                    form.Hide();
                    MessageBox.Show("Connection successful!");
                    _SqlConnection.Close();
                }

            }
            catch (SqlException exp)
            {
                form.Hide();
                MessageBox.Show($"Connection failed. Error: {exp.Message}");

            }
        }
        /// <summary>
        /// Keeps the working settings in step so connection attempts use the typed user name
        /// without a save.
        /// </summary>
        private void textUsername_TextChanged(object sender, EventArgs e)
        {
            JsonSettingInfo.FormInfo.Username = textUsername.Text;

        }
        /// <summary>
        /// Encrypts on every keystroke, so the working settings only ever hold ciphertext and
        /// readers decrypt it.
        /// </summary>
        private void textPassword_TextChanged(object sender, EventArgs e)
        {
            JsonSettingInfo.FormInfo.Password = Cryptography.EncryptPlainTextToCipherText(textPassword.Text);

        }
        /// <summary>
        /// Repopulates the server list from Utility.GetDataSources each time the dropdown opens. It
        /// also clears the database names, so they are fetched again for whichever server is then
        /// chosen. Errors are logged and shown.
        /// </summary>
        private void ServerComboBox_DropDown(object sender, EventArgs e)
        {
            try
            {
                ServerComboBox.Items.Clear();
                List<string> result = Utility.GetDataSources();
                for (int i = 0; i < result.Count; i++)
                {
                    ServerComboBox.Items.Add(result[i]);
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
        /// Draws only a right-hand light gray border on the time panel.
        /// </summary>
        private void TimePanel_Paint(object sender, PaintEventArgs e)
        {
            ControlPaint.DrawBorder(e.Graphics, TimePanel.ClientRectangle,
                Color.LightGray, 1, ButtonBorderStyle.None, //top
                Color.LightGray, 1, ButtonBorderStyle.Solid, //right
                Color.LightGray, 1, ButtonBorderStyle.None, //bottom
                Color.LightGray, 1, ButtonBorderStyle.None);//left 
        }
        /// <summary>
        /// The grid does not let users add rows, so this button is the only way; the new row joins
        /// Databases_List only once a database is picked in it.
        /// </summary>
        private void AddNewRow_Click(object sender, EventArgs e)
        {
            dataGridView1.Rows.Add();
        }

        /// <summary>
        /// Reads the extended property named mnrAccDBName from the given database through the
        /// shared connection. It writes the value to that row's FileName cell and returns it. When
        /// the connection is not open or no row matches, it returns an empty string. On error it
        /// shows and logs the message and returns what it has.
        /// </summary>
        private string GetDatabase_FileName(string DatabaseName, int Row_Index)
        {
            string FileName = "";
            try
            {
                if (connection != null && connection.State == ConnectionState.Open)
                {
                    // Closing brackets are doubled, so a name such as a]b is quoted as [a]]b] and
                    // stays one identifier.
                    var command = new SqlCommand("SELECT Value FROM [" + DatabaseName.Replace("]", "]]") + "].sys.extended_properties WHERE nAME='mnrAccDBName' ", connection);
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // Only the first row is used.
                        if (reader.Read())
                        {
                            FileName = reader["Value"].ToString();
                            dataGridView1.Rows[Row_Index].Cells["FileName"].Value = FileName;
                        }

                        reader.Close();
                    };
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                _logger.LogError("GetDatabase_FileName  " + DatabaseName + ex.Message);
                return FileName;
            }
            return FileName;
        }
        /// <summary>
        /// Connects to master with the working settings and leaves the connection open in the
        /// static field for GetDatabase_FileName. It fills both DtabasesList and the DataBase
        /// column's item list from sys.databases.
        /// </summary>
        private void GetAllDatabases()
        {
            try
            {
                JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
                JsonSettingInfo.FormInfo.ConnectionType = ConnectionType.Checked;
                try
                {
                    JsonSettingInfo _JsonSettingInfo = JsonSettingInfo;
                    _JsonSettingInfo.FormInfo.DbSql = "master";
                    string decryptPassword = Cryptography.DecryptCipherTextToPlainText(_JsonSettingInfo.FormInfo.Password);

                    var IntegratedSecurity = "false";
                    if (_JsonSettingInfo.FormInfo.ConnectionType)
                    {
                        IntegratedSecurity = "true";

                        // Same string shape as TestConnect_Click, but Connect Timeout is 30
                        // seconds.
                        connectionString = new SqlConnectionStringBuilder(@"Data Source=" +
                        _JsonSettingInfo.FormInfo.Servername +
                        ";Initial Catalog=" +
                        _JsonSettingInfo.FormInfo.DbSql +
                        ";Integrated Security=" +
                        IntegratedSecurity +
                        ";Persist Security Info=false;User ID=" +
                        _JsonSettingInfo.FormInfo.Username +
                        ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;" +
                        "  MultipleActiveResultSets=True;") { Password = decryptPassword }.ConnectionString;

                    }
                    else
                    {
                        connectionString = new SqlConnectionStringBuilder(@"Data Source=" +
                                             _JsonSettingInfo.FormInfo.Servername +
                                             ";Initial Catalog=" +
                                             _JsonSettingInfo.FormInfo.DbSql +
                                             ";Integrated Security=" +
                                             IntegratedSecurity +
                                             ";Persist Security Info=false;User ID=" +
                                             _JsonSettingInfo.FormInfo.Username +
                                             ";Max Pool Size = 80;Packet Size=4096; Connect Timeout=30;" +
                                             "  MultipleActiveResultSets=True;") { Password = decryptPassword }.ConnectionString;
                    }
                    connection = new SqlConnection(connectionString);
                    connection.Open();
                    // Cleared just before reading, so the lists hold only this server's names.
                    DtabasesList.Clear();

                    String sql = "SELECT Name from sys.databases";
                    var DataBase_Column = (DataGridViewComboBoxColumn)dataGridView1.Columns["DataBase"];
                    DataBase_Column.Items.Clear();
                    using (SqlCommand command = new SqlCommand(sql, connection))
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        string DatabaseName = "";
                        while (reader.Read())
                        {
                            DatabaseName = reader["Name"].ToString();

                            DtabasesList.Add(DatabaseName);
                            // Column items apply to every row's combo cell, so all rows can pick
                            // from these names.
                            if (!DataBase_Column.Items.Contains(DatabaseName))
                                DataBase_Column.Items.Add(DatabaseName);



                        }

                        reader.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Failures here close the connection and are shown and logged; the outer catch
                    // only sees what escapes this one.
                    connection.Close();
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
        /// The grid reuses one ComboBox editing control, so the handler is removed before it is
        /// added and stays attached once; only column 0, the DataBase column, gets it.
        /// </summary>
        private void dataGridView1_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (dataGridView1.CurrentCell.ColumnIndex == 0) //Desired Column
            {

                if (e.Control is ComboBox cb)
                {
                    cb.SelectedIndexChanged -= DataBaseComboBox_SelectedIndexChanged;
                    cb.SelectedIndexChanged += DataBaseComboBox_SelectedIndexChanged;
                }

            }

        }
        /// <summary>
        /// Runs on the editing ComboBox's SelectedIndexChanged, not on the grid's selection. For a
        /// non-empty choice it sets the row's trash image and fetches the file name into the row.
        /// It then adds a Database record unless one with that name is already in Databases_List,
        /// so picking the same database in two rows keeps one record.
        /// </summary>
        private void DataBaseComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (dataGridView1.CurrentCell != null)
            {
                if (sender is ComboBox comboBox)
                {
                    if (!string.IsNullOrEmpty(comboBox.SelectedItem?.ToString() ?? ""))
                    {
                        Database DatabaseRec = new Database();
                        int c_index = dataGridView1.CurrentCell.RowIndex;
                        DatabaseRec.DatabaseName = comboBox.SelectedItem.ToString();
                        dataGridView1.Rows[c_index].Cells["Action"].Value = Properties.Resources.trash;
                        DatabaseRec.FileName = GetDatabase_FileName(DatabaseRec.DatabaseName, c_index);
                        // The row's earlier pick, still the cell's value while it is edited, leaves the list.
                        var oldName = dataGridView1.Rows[c_index].Cells["DataBase"].Value as string;
                        if (oldName != DatabaseRec.DatabaseName)
                            Databases_List.RemoveAll(df => df.DatabaseName == oldName);

                        if (Databases_List.FindIndex(df => df.DatabaseName == DatabaseRec.DatabaseName) == -1 && !(string.IsNullOrEmpty(DatabaseRec.DatabaseName)))
                            Databases_List.Add(DatabaseRec);

                    }
                }
            }

        }
        /// <summary>
        /// A click on the trash image in the Action column removes the matching Database record if
        /// one is found, and always removes the row; header clicks have RowIndex -1 and are
        /// ignored.
        /// </summary>
        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == dataGridView1.Columns["Action"].Index && e.RowIndex >= 0)
            {
                var idValue = dataGridView1.Rows[e.RowIndex].Cells["DataBase"].Value;

                // Check if the value is not null before using it
                if (idValue != null)
                {
                    Database item = Databases_List.FirstOrDefault(df => (object)df.DatabaseName == idValue);

                    if (item != null)
                    {
                        Databases_List.Remove(item);
                    }
                }

                dataGridView1.Rows.RemoveAt(e.RowIndex);
            }
        }

        /// <summary>
        /// Draws left and right light gray borders on the database panel.
        /// </summary>
        private void DatabasePanel_Paint_1(object sender, PaintEventArgs e)
        {
            ControlPaint.DrawBorder(e.Graphics, DatabasePanel.ClientRectangle,
               Color.LightGray, 1, ButtonBorderStyle.None, //top
               Color.LightGray, 1, ButtonBorderStyle.Solid, //right
               Color.LightGray, 1, ButtonBorderStyle.None, //bottom
               Color.LightGray, 1, ButtonBorderStyle.Solid);//left 
        }

        /// <summary>
        /// Clicking a DataBase cell loads the server's database names the first time, or after
        /// DtabasesList was cleared; without a server name it only asks the user to choose one.
        /// </summary>
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex == 0)
            {
                JsonSettingInfo.FormInfo.Servername = ServerComboBox.Text;
                if (!string.IsNullOrEmpty(JsonSettingInfo.FormInfo.Servername))
                {
                    if (DtabasesList.Count <= 0)
                        GetAllDatabases();
                }
                else
                    MessageBox.Show("you should firstly determine server name ");
            }
        }
    }
}
