/*
 * The Salla page: the ERP database the Salla sync works on (Setting.json entry 4) and its import
 * and export schedule, with the status of the last run read from SallaHistory.json. The Salla
 * client id and secret come from the subscription (General page) and stay in UserInfoobj. The
 * database is registered with ConnectionStringNotifier as "SallaService" for "Upgrade SQL Files".
 */
using ClassLibrary;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace RentaRa.Resources
{
    /// <summary>
    /// Laid out in a three-column table: a label, a main control, and either a second control or an
    /// empty filler. UserInfoobj must be set before LoadSallaPage; otherwise its catch logs the
    /// null reference and the page stays empty.
    /// </summary>
    public class SallaService : UserControl
    {
        /// <summary>
        /// The key under which this page's single connection entry is kept in the shared notifier
        /// list.
        /// </summary>
        public static string serviceName = "SallaService";
        private readonly ILogger _logger;
        /// <summary>
        /// The same process-wide instance that UpdateConnectionString clears directly, so both work
        /// on one list.
        /// </summary>
        private readonly IConnectionStringNotifier _notifier = ConnectionStringNotifier.Instance;
        /// <summary>
        /// Set by LoadSallaPage and read by Refreshbutton_Click, so a refresh needs a load first.
        /// </summary>
        private string _SallaHistoryFilePath;
        /// <summary>
        /// Holds the subscription data, including Salla client settings this page never changes.
        /// SaveSallaPage works on the object passed to it, not on this field.
        /// </summary>
        public UserInfoDTO UserInfoobj;

        private readonly ComboBox ServerComboBox = new ComboBox();
        private readonly ComboBox DatabasecomboBox = new ComboBox();
        private readonly CheckBox ConnectionType = new CheckBox { Text = "Windows Authentication", AutoSize = true };
        private readonly TextBox textUsername = new TextBox();
        private readonly TextBox textPassword = new TextBox { PasswordChar = '*' };
        private readonly TextBox textSyncImport = new TextBox();
        private readonly TextBox textSyncExport = new TextBox();
        private readonly ComboBox ImportTime = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox ExportTime = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// These pickers start at the current date and time; LoadSallaPage then sets each one
        /// through SetTime.
        /// </summary>
        private readonly DateTimePicker ImportStartTime = TimePicker();
        private readonly DateTimePicker ImportEndTime = TimePicker();
        private readonly DateTimePicker ExportStartTime = TimePicker();
        private readonly DateTimePicker ExportEndTime = TimePicker();
        private readonly PictureBox ServiceStatusImage = new PictureBox { Size = new Size(24, 24), SizeMode = PictureBoxSizeMode.StretchImage };
        private readonly Label ServiceDate = new Label { AutoSize = true };

        public SallaService(ILogger plogger)
        {
            _logger = plogger;
            var items = new[] { "Minutes", "Hours", "days", "Months" };
            ImportTime.Items.AddRange(items);
            ExportTime.Items.AddRange(items);
            // Logs in to master with the page's credentials and lists the server's databases in
            // the database box.
            var Databaserefresh = new Button { Text = "Connect", AutoSize = true };
            Databaserefresh.Click += Databaserefresh_Click;
            ServerComboBox.DropDown += (s, e) => { ServerComboBox.Items.Clear(); ServerComboBox.Items.AddRange(Utility.GetDataSources().ToArray()); };
            // A database picked from the list re-registers the connection at once. A name typed
            // into the box is registered only at the next load or selection.
            DatabasecomboBox.SelectedIndexChanged += (s, e) => UpdateConnectionString();
            // Checking Windows authentication greys out the login boxes but keeps their text for
            // saving.
            ConnectionType.CheckedChanged += (s, e) => textUsername.Enabled = textPassword.Enabled = !ConnectionType.Checked;

            // Row always adds three cells, so each call fills exactly one row.
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, AutoScroll = true };
            Row(table, "Server", ServerComboBox, ConnectionType);
            Row(table, "User name", textUsername, null);
            Row(table, "Password", textPassword, null);
            Row(table, "Database", DatabasecomboBox, Databaserefresh);
            Row(table, "Import every", textSyncImport, ImportTime);
            Row(table, "Import from / to", ImportStartTime, ImportEndTime);
            Row(table, "Export every", textSyncExport, ExportTime);
            Row(table, "Export from / to", ExportStartTime, ExportEndTime);
            Row(table, "Last run", ServiceStatusImage, ServiceDate);
            Controls.Add(table);
        }

        private static DateTimePicker TimePicker()
        {
            return new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "hh:mm tt", ShowUpDown = true };
        }

        /// <summary>
        /// Shows a stored TimeSpan text; an empty one is the start or the end of the day.
        /// </summary>
        private static void SetTime(DateTimePicker picker, string time, TimeSpan empty)
        {
            // An empty or unreadable text uses the given fallback. "08:15:00" puts the picker at
            // 8:15 AM today.
            picker.Value = DateTime.Today + (TimeSpan.TryParse(time, out TimeSpan value) ? value : empty);
        }

        private static void Row(TableLayoutPanel table, string label, Control first, Control second)
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(first);
            // An empty label fills the third cell when there is no second control, which keeps the
            // next row's label in the first column.
            table.Controls.Add(second ?? new Label());
        }

        /// <summary>
        /// Fills the controls from entry 4 of UserInfoobj (empty settings when there is none yet),
        /// then shows the last run and registers the database.
        /// </summary>
        public void LoadSallaPage(ILogger _logger, string SallaHistoryFilePath)
        {
            try
            {
                _SallaHistoryFilePath = SallaHistoryFilePath;
                // When the list has no entry at the Salla index, a blank FormInfo supplies every
                // value. This covers a first run, where the earlier pages' entries are all the
                // list holds.
                FormInfo form = UserInfoobj.SettingInfoList.Count > (int)ServiceSetting.ids.SallaId ? UserInfoobj.SettingInfoList[(int)ServiceSetting.ids.SallaId].FormInfo : new FormInfo();
                ServerComboBox.Text = form.Servername;
                DatabasecomboBox.Text = form.DbSql;
                textUsername.Text = form.Username;
                textPassword.Text = Cryptography.DecryptCipherTextToPlainText(form.Password);
                ConnectionType.Checked = form.ConnectionType;
                textSyncImport.Text = form.ImportSyncInterval.ToString();
                textSyncExport.Text = form.ExportSyncInterval.ToString();
                // A negative stored unit shows as "Minutes".
                ImportTime.SelectedIndex = form.ImportTime >= 0 ? form.ImportTime : 0;
                ExportTime.SelectedIndex = form.ExportTime >= 0 ? form.ExportTime : 0;
                SetTime(ImportStartTime, form.ImportStartTime, TimeSpan.Zero);
                // An empty or unreadable end time shows as 23:59, so a missing window spans the
                // whole day.
                SetTime(ImportEndTime, form.ImportEndTime, new TimeSpan(23, 59, 0));
                SetTime(ExportStartTime, form.ExportStartTime, TimeSpan.Zero);
                SetTime(ExportEndTime, form.ExportEndTime, new TimeSpan(23, 59, 0));
                // History is read before the database is registered, so a history failure is
                // caught and logged and the registration below is skipped.
                Refreshbutton_Click();
                // Registers a connection built from the values just loaded, so "Upgrade SQL Files"
                // can reach this database without the user touching the page.
                UpdateConnectionString();
            }
            catch (Exception ex)
            {
                _logger.LogError("salla " + ex.Message);
            }
        }

        /// <summary>
        /// Appends the page's settings to the list as entry 4; the OAuth2 client stays as it is.
        /// </summary>
        public void SaveSallaPage(ref UserInfoDTO UserInfoobj)
        {
            // Built fresh each time. Its place in the list is simply the end, after whatever the
            // caller appended before it.
            var setting = new JsonSettingInfo();
            try
            {
                setting.FormInfo.Servername = ServerComboBox.Text;
                setting.FormInfo.DbSql = DatabasecomboBox.Text;
                setting.FormInfo.Username = textUsername.Text;
                setting.FormInfo.Password = Cryptography.EncryptPlainTextToCipherText(textPassword.Text);
                setting.FormInfo.ConnectionType = ConnectionType.Checked;
                setting.FormInfo.ImportTime = ImportTime.SelectedIndex;
                setting.FormInfo.ExportTime = ExportTime.SelectedIndex;
                setting.FormInfo.ImportStartTime = ImportStartTime.Value.TimeOfDay.ToString();
                setting.FormInfo.ImportEndTime = ImportEndTime.Value.TimeOfDay.ToString();
                setting.FormInfo.ExportStartTime = ExportStartTime.Value.TimeOfDay.ToString();
                setting.FormInfo.ExportEndTime = ExportEndTime.Value.TimeOfDay.ToString();
                // Unlike MDSService, the times are set before the intervals. A non-numeric import
                // interval therefore saves all four times but neither interval, and a bad export
                // interval still saves the import interval.
                setting.FormInfo.ImportSyncInterval = int.Parse(textSyncImport.Text);
                setting.FormInfo.ExportSyncInterval = int.Parse(textSyncExport.Text);
            }
            catch (Exception ex)
            {
                _logger.LogError("salla " + ex.Message);
            }
            // Sits outside the try, so an entry is appended even after a parse failure, carrying
            // default values for the fields that were never set.
            UserInfoobj.SettingInfoList.Add(setting);
        }

        /// <summary>
        /// Shows the later of the last import and export, or the last failure when it is later.
        /// </summary>
        public void Refreshbutton_Click()
        {
            if (!File.Exists(_SallaHistoryFilePath))
                File.WriteAllText(_SallaHistoryFilePath, JsonConvert.SerializeObject(new SynchTimeInfo()));
            // A file holding only null deserialises to null, which becomes an empty history here.
            var history = JsonConvert.DeserializeObject<SynchTimeInfo>(ServiceSetting.RegKey.ReadFile(_SallaHistoryFilePath)) ?? new SynchTimeInfo();
            DateTime none = new DateTime(1980, 01, 01);
            DateTime last = history.SuccessImportLastRunTime ?? none;
            // Export replaces import only when it is strictly later. A missing export time counts
            // as the fixed early default.
            if (DateTime.Compare(history.SuccessExportLastRunTime ?? none, last) > 0)
                last = history.SuccessExportLastRunTime.Value;
            DateTime failed = history.FailedLastRunTime ?? none;
            // Import at 10:00, export at 11:00 and a failure at 10:30 make last 11:00 and the
            // comparison positive, so the icon is green with 11:00. With no times at all the
            // values are equal, giving blue with no date.
            int compare = DateTime.Compare(last, failed);
            ServiceStatusImage.Image = compare < 0 ? Properties.Resources.Red : compare > 0 ? Properties.Resources.Green : Properties.Resources.Blue;
            ServiceDate.Text = compare < 0 ? failed.ToString() : compare > 0 ? last.ToString() : "";
        }

        /// <summary>
        /// Lists the server's databases with the login on the page.
        /// </summary>
        private void Databaserefresh_Click(object sender, EventArgs e)
        {
            // A throwaway setting aimed at master, so the listing works before any database is
            // chosen. The password is encrypted, as in saved settings.
            var setting = new JsonSettingInfo();
            setting.FormInfo.Servername = ServerComboBox.Text;
            setting.FormInfo.DbSql = "master";
            setting.FormInfo.Username = textUsername.Text;
            setting.FormInfo.Password = Cryptography.EncryptPlainTextToCipherText(textPassword.Text);
            setting.FormInfo.ConnectionType = ConnectionType.Checked;
            // Cleared before connecting, so a failed attempt leaves the list empty.
            DatabasecomboBox.Items.Clear();
            try
            {
                // The shared DBConnection.Vertexinstance is cleared before the call that builds
                // this connection.
                DBConnection.Vertexinstance = null;
                SqlConnection con = DBConnection.SqlConnection(_logger, 1, setting);
                con.Open();
                // sys.databases also holds the server's system databases, so they appear among the
                // choices.
                using (var reader = new SqlCommand("SELECT Name from sys.databases", con).ExecuteReader())
                    while (reader.Read())
                        DatabasecomboBox.Items.Add(reader["Name"].ToString());
                con.Close();
                // Reached only after every database name has been read.
                MessageBox.Show("Connection and get data Successed", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                _logger.LogError("salla AllsqlDatabaseName " + ex.Message);
                MessageBox.Show("Connection and get data Falid : " + ex.Message);
            }
        }

        private void UpdateConnectionString()
        {
            // Removes every earlier entry of this service, whatever its database. Switching
            // databases therefore leaves one entry, and an empty server or database leaves none.
            ConnectionStringNotifier.Instance.ConnectionStrings.RemoveAll(cs => cs.ServiceName == serviceName);
            if (ServerComboBox.Text != "" && DatabasecomboBox.Text != "")
            {
                // Assembled from the controls, including the plain password between single quotes.
                // For server SRV, database ERP and Windows authentication it begins "Data
                // Source=SRV;Initial Catalog=ERP;Integrated Security=true".
                string connectionString = "Data Source=" + ServerComboBox.Text + ";Initial Catalog=" + DatabasecomboBox.Text + ";Integrated Security=" + (ConnectionType.Checked ? "true" : "false") + ";Persist Security Info=false;User ID=" + textUsername.Text + ";Password= '" + textPassword.Text + "' ;Max Pool Size = 80;Packet Size=4096; Connect Timeout=10;  MultipleActiveResultSets=True;";
                // The notifier also replaces an entry with the same service and database, which
                // the removal above has already cleared.
                _notifier.NotifyConnectionStringChanged(serviceName, DatabasecomboBox.Text, connectionString);
            }
        }
    }
}
