/*
 * The MDS page (Setting.json entry 3): the SQL Server connection of the ERP database that the MDS
 * sync reads and writes, the export and import schedule, and a status icon from MdsHistory.json.
 * LoadMDSPage fills the controls, SaveMDSPage builds the entry from them, Refreshbutton_Click
 * rereads the history file.
 */
using ClassLibrary;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace RentaRa.Resources
{
    /// <summary>
    /// Builds its controls in code: each Add call puts a label and a flow panel of controls into a
    /// two-column table, one row per call in call order. LoadMDSPage must run before
    /// Refreshbutton_Click, because it stores the history path the refresh reads.
    /// </summary>
    public class MDSService : UserControl
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Static, so every MDSService instance shares whichever path was loaded last.
        /// </summary>
        private static string _MdsHistoryFilePath;
        private readonly TableLayoutPanel Table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
        private readonly ComboBox ServerComboBox = new ComboBox { Width = 250 };
        private readonly TextBox DatabaseText = new TextBox { Width = 250 };
        private readonly CheckBox ConnectionType = new CheckBox { Text = "Windows authentication", AutoSize = true };
        private readonly TextBox textUsername = new TextBox { Width = 250 };
        private readonly TextBox textPassword = new TextBox { Width = 250, PasswordChar = '*' };
        private readonly TextBox textSyncExport = new TextBox { Width = 80 };
        private readonly ComboBox ExportTime = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly DateTimePicker ExportStartTime = TimePicker(""), ExportEndTime = TimePicker("23:59");
        private readonly TextBox textSyncImport = new TextBox { Width = 80 };
        private readonly ComboBox ImportTime = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly DateTimePicker ImportStartTime = TimePicker(""), ImportEndTime = TimePicker("23:59");
        private readonly PictureBox ServiceStatusImage = new PictureBox { Size = new Size(24, 24), SizeMode = PictureBoxSizeMode.StretchImage };
        private readonly Label ServiceDate = new Label { AutoSize = true };

        public MDSService(ILogger plogger)
        {
            _logger = plogger;
            // Each unit's position is the number saved as ExportTime or ImportTime, so "Hours" is
            // stored as 1. Reordering this list changes what already-saved numbers mean.
            var items = new[] { "Minutes", "Hours", "days", "Months" };
            ExportTime.Items.AddRange(items);
            ImportTime.Items.AddRange(items);
            // Windows authentication disables the user name and password boxes, but their text is
            // kept and still saved.
            ConnectionType.CheckedChanged += (s, e) => textUsername.Enabled = textPassword.Enabled = !ConnectionType.Checked;
            // The server list is rebuilt every time it drops down, so servers that appear later
            // show up without reloading the page.
            ServerComboBox.DropDown += (s, e) =>
            {
                ServerComboBox.Items.Clear();
                ServerComboBox.Items.AddRange(Utility.GetDataSources().ToArray());
            };
            Add("Server", ServerComboBox);
            Add("Database", DatabaseText);
            Add("", ConnectionType);
            Add("Username", textUsername);
            Add("Password", textPassword);
            Add("Export every", textSyncExport, ExportTime);
            Add("Export from / to", ExportStartTime, ExportEndTime);
            Add("Import every", textSyncImport, ImportTime);
            Add("Import from / to", ImportStartTime, ImportEndTime);
            Add("Last run", ServiceStatusImage, ServiceDate);
            Controls.Add(Table);
        }

        /// <summary>
        /// A time-of-day picker showing the TimeSpan text it is given, or midnight when it has none.
        /// </summary>
        private static DateTimePicker TimePicker(string time)
        {
            // When the text does not parse, TryParse leaves value at zero and the picker shows
            // today at midnight. "23:59" gives today at 23:59.
            TimeSpan.TryParse(time, out TimeSpan value);
            return new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "hh:mm tt", ShowUpDown = true, Width = 110, Value = DateTime.Today + value };
        }

        private void Add(string label, params Control[] controls)
        {
            var row = new FlowLayoutPanel { AutoSize = true };
            row.Controls.AddRange(controls);
            Table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            Table.Controls.Add(row);
        }

        /// <summary>
        /// Errors here are logged through the logger passed in, which hides the field of the same
        /// name.
        /// </summary>
        public void LoadMDSPage(ILogger _logger, JsonSettingInfo JsonSettingInfo, string MdsHistoryFilePath)
        {
            try
            {
                _MdsHistoryFilePath = MdsHistoryFilePath;
                FormInfo FormInfo = JsonSettingInfo.FormInfo;
                ServerComboBox.Text = FormInfo.Servername;
                DatabaseText.Text = FormInfo.DbSql;
                ConnectionType.Checked = FormInfo.ConnectionType;
                textUsername.Text = FormInfo.Username;
                // The stored password is encrypted. The box holds it in plain text behind the
                // mask, and SaveMDSPage encrypts it again.
                textPassword.Text = Cryptography.DecryptCipherTextToPlainText(FormInfo.Password);
                textSyncExport.Text = FormInfo.ExportSyncInterval.ToString();
                textSyncImport.Text = FormInfo.ImportSyncInterval.ToString();
                // A negative stored unit shows as "Minutes". An index above 3 throws and is
                // caught, which leaves every later control unfilled, the status icon included.
                ExportTime.SelectedIndex = Math.Max(FormInfo.ExportTime, 0);
                ImportTime.SelectedIndex = Math.Max(FormInfo.ImportTime, 0);
                // A time that does not parse leaves the picker at its constructor value: midnight
                // for the starts, 23:59 for the ends.
                if (TimeSpan.TryParse(FormInfo.ExportStartTime, out TimeSpan ExportStartTimeValue))
                    ExportStartTime.Value = DateTime.Today + ExportStartTimeValue;
                if (TimeSpan.TryParse(FormInfo.ExportEndTime, out TimeSpan ExportEndTimeValue))
                    ExportEndTime.Value = DateTime.Today + ExportEndTimeValue;
                if (TimeSpan.TryParse(FormInfo.ImportStartTime, out TimeSpan ImportStartTimeValue))
                    ImportStartTime.Value = DateTime.Today + ImportStartTimeValue;
                if (TimeSpan.TryParse(FormInfo.ImportEndTime, out TimeSpan ImportEndTimeValue))
                    ImportEndTime.Value = DateTime.Today + ImportEndTimeValue;
                // Runs last, so a failure while reading the history still leaves every setting
                // control filled.
                Refreshbutton_Click();
            }
            catch (Exception ex)
            {
                _logger.LogError("mds " + ex.Message);
            }
        }

        /// <summary>
        /// Returns a fresh setting whose FormInfo holds only what this page shows. The caller
        /// decides where it goes in the settings list.
        /// </summary>
        public JsonSettingInfo SaveMDSPage()
        {
            JsonSettingInfo JsonSettingInfo = new JsonSettingInfo();
            try
            {
                FormInfo FormInfo = JsonSettingInfo.FormInfo;
                FormInfo.Servername = ServerComboBox.Text;
                FormInfo.DbSql = DatabaseText.Text;
                FormInfo.ConnectionType = ConnectionType.Checked;
                FormInfo.Username = textUsername.Text;
                // The plain text in the box is encrypted for storage, matching the decryption in
                // LoadMDSPage.
                FormInfo.Password = Cryptography.EncryptPlainTextToCipherText(textPassword.Text);
                FormInfo.ExportTime = ExportTime.SelectedIndex;
                FormInfo.ImportTime = ImportTime.SelectedIndex;
                // Text that is not a number throws here, and the catch logs it. The returned
                // setting then keeps its defaults for both intervals and all four times, because
                // those lines never run. With "ten" typed in, only the connection fields and the
                // two unit indexes are saved.
                FormInfo.ExportSyncInterval = int.Parse(textSyncExport.Text);
                FormInfo.ImportSyncInterval = int.Parse(textSyncImport.Text);
                // TimeOfDay prints as hh:mm:ss, so 2:30 PM is stored as "14:30:00", which
                // TimeSpan.TryParse reads back on the next load.
                FormInfo.ExportStartTime = ExportStartTime.Value.TimeOfDay.ToString();
                FormInfo.ExportEndTime = ExportEndTime.Value.TimeOfDay.ToString();
                FormInfo.ImportStartTime = ImportStartTime.Value.TimeOfDay.ToString();
                FormInfo.ImportEndTime = ImportEndTime.Value.TimeOfDay.ToString();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
            }
            return JsonSettingInfo;
        }

        /// <summary>
        /// Red when the last failure is later than the last success, green when a success is
        /// later, blue when nothing has run yet.
        /// </summary>
        public void Refreshbutton_Click()
        {
            // A missing history file is created holding an empty SynchTimeInfo, so the read below
            // always finds a file.
            if (!File.Exists(_MdsHistoryFilePath))
                File.WriteAllText(_MdsHistoryFilePath, JsonConvert.SerializeObject(new SynchTimeInfo()));
            SynchTimeInfo SynchTimeInfoObj = JsonConvert.DeserializeObject<SynchTimeInfo>(ServiceSetting.RegKey.ReadFile(_MdsHistoryFilePath));
            DateTime none = new DateTime(1980, 01, 01);
            // Takes the later of the two success times by ticks. A missing time counts as the
            // fixed early default, so a single recorded success is enough to beat it.
            DateTime Lasttime = new DateTime(Math.Max((SynchTimeInfoObj.SuccessExportLastRunTime ?? none).Ticks, (SynchTimeInfoObj.SuccessImportLastRunTime ?? none).Ticks));
            DateTime Failed = SynchTimeInfoObj.FailedLastRunTime ?? none;
            // A success at 10:00 and a failure at 9:00 give green with 10:00; the reverse gives
            // red with 9:00. With no times at all, both sides equal the default, giving blue and
            // an empty date. A success and a failure at the same time also give blue.
            ServiceStatusImage.Image = Lasttime < Failed ? Properties.Resources.Red : Lasttime > Failed ? Properties.Resources.Green : Properties.Resources.Blue;
            ServiceDate.Text = Lasttime < Failed ? Failed.ToString() : Lasttime > Failed ? Lasttime.ToString() : "";
        }
    }
}
