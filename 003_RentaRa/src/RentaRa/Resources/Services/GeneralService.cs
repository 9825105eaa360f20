/*
 * A settings page control that holds the subscription name, checks it against a remote
 * subscription service, and upgrades the SQL databases of each known connection. LoadGeneralPage
 * must run before the check button is used, because check_Click reads the first settings entry of
 * the UserInfoobj it stores. check_Click authenticates, fetches the subscription, stops on an
 * older app version, sets the static authorization flags from the returned ids, writes SallaOAuth2
 * data into the settings file and the subscription into the auth file, then raises check_Clicked.
 * UpgradeSQLFiles_Click runs table, trigger and dependency-ordered scripts for each connection the
 * user confirms.
 */
using static RalvaRex_Integration_Service.Config;
using ClassLibrary;
using Microsoft.Extensions.Logging;
using NavigationView;
using Newtonsoft.Json;
using ServiceSetting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.ServiceProcess;
using System.Windows.Forms;
using WindowsServiceTest;

namespace RentaRa.Resources.Services
{
    public class GeneralService : UserControl
    {
        /// <summary>
        /// Set by check_Click from the subscription ids. Being static, every instance sees the last
        /// check's result, and a check that stops early leaves them at their previous values.
        /// </summary>
        public static bool IsVertexAuthorization = false;
        public static bool IsDttsAuthorization = false;
        public static bool IsMdsAuthorization = false;
        public static bool IsSallaAuthorization = false;
        public static bool IsSaudiAuthorization = false;
        public static bool IsSyrianAuthorization = false;
        public static bool IsElbeviaWebAuthorization = false;
        private readonly ILogger _logger;

        public event EventHandler check_Clicked;

        public event EventHandler<string> ConnectionStringUpdated;

        /// <summary>
        /// Empty means no token; check_Click only queries subscriptions when ApiAuth returns a
        /// non-empty value.
        /// </summary>
        string AuthToken = "";
        Guid TenantID = Guid.Empty;
        public Apis Api = new Apis();

        public UserInfoDTO UserInfoobj;
        /// <summary>
        /// Mirrors the text box. LoadGeneralPage, check_Click and the TextChanged handler each
        /// write it together with the first settings entry's CompanyName.
        /// </summary>
        public static string _CompanyName;
        private string _connectionString;
        /// <summary>
        /// Static, so the version given to the most recently constructed instance is the one every
        /// instance compares with minorVersion and passes to the SQL upgrade.
        /// </summary>
        private static double _AppVersion;
        private readonly List<ConnectionStringUpdated> _connectionStrings = new List<ConnectionStringUpdated>();

        public GeneralService(double pAppVersion, ILogger plogger)
        {
            _logger = plogger;
            _AppVersion = pAppVersion;
            InitializeComponent();
        }
        /// <summary>
        /// Builds a new settings object holding only the text box's company name and the fixed base
        /// URL. On an error it logs and shows the message, then returns the object with whatever
        /// was set so far.
        /// </summary>
        public JsonSettingInfo SaveGeneralPage()
        {
            JsonSettingInfo strInfo = new JsonSettingInfo();
            try
            {
                strInfo.FormInfo.CompanyName = textCompanyName.Text;

                string baseUrl = "https://subscriptions.example";
                strInfo.FormInfo.BaseUrl = baseUrl;
                 Cryptography.EncryptPlainTextToCipherText(strInfo.FormInfo.BaseUrl);
            }
            catch (Exception ex)
            {
                _logger.LogError("in RentaRa dlg SaveGeneralPage: " + ex.Message);
                MessageBox.Show(ex.Message);
            }

            return strInfo;
        }

        public void LoadGeneralPage(UserInfoDTO pUserInfoobj)
        {
            try
            {
                // The status icon is refreshed first, so it updates even when the settings list
                // below is empty and throws.
                UpdateServiceStatusIcon();
                UserInfoobj = pUserInfoobj;
                   // UserInfoobj is assigned before the text box, so the TextChanged event raised
                   // by this assignment finds it non-null and copies the same name back into
                   // SettingInfoList[0]. An empty SettingInfoList throws here and is reported by
                   // the catch.
                   _CompanyName =textCompanyName.Text = pUserInfoobj.SettingInfoList[0].FormInfo.CompanyName;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                _logger.LogError("in RentaRa dlg LoadGeneralPage: " + ex.Message);
            }
        }

        private async void check_Click(object sender, EventArgs e)
        {
            // Precondition: this control sits three parent levels below a TabControl. The cast
            // runs before any try block, so any other layout throws out of this async void
            // handler.
            var parentTabControl = (TabControl)this.Parent.Parent.Parent;
            int totalTabPages = parentTabControl.TabPages.Count;
            // Always removes index 1, because each removal shifts the later pages down. With 4
            // pages the loop runs for i = 1, 2, 3 and leaves only page 0.
            for (int i = 1; i < totalTabPages; i++)
            {
                parentTabControl.TabPages.RemoveAt(1);
            }
            // An empty name stops here, after the extra tabs are already removed and before the
            // wait form is created.
            if (string.IsNullOrEmpty(textCompanyName.Text))
            {
                MessageBox.Show("يجب تحديد اسم الإشتراك", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return; // Stop execution
            }
            // A modeless wait form. It is shown with Show, not ShowDialog, so this method keeps
            // running, and each exit path below hides it.
            Form messageBox = new Form();

            try
            { 
                messageBox.Text = "الإشتراك";
                messageBox.Size = new System.Drawing.Size(300, 75);
                messageBox.FormBorderStyle = FormBorderStyle.FixedDialog;
                messageBox.StartPosition = FormStartPosition.CenterScreen;
                messageBox.MinimizeBox = false;
                messageBox.MaximizeBox = false;


                // Create a label to display the message
                Label messageLabel = new Label();
                messageLabel.Text = ".....جاري التحقق من الإشتراك"; // Set the message
                // Disabled so a second check cannot start while this one awaits; the finally block
                // re-enables it on every outcome past this point.
                check.Enabled = false; //disable

                messageLabel.Dock = DockStyle.Fill;
                messageLabel.Visible = true;

                messageLabel.Location = new System.Drawing.Point(10, 10); // Adjust the label position to fit the message box
                messageBox.Controls.Add(messageLabel); // Add the label to the message box

                messageBox.Show(); // Show the message box
                // Refresh paints the form and its label now, before the awaits below yield back to
                // the message loop.
                messageBox.Refresh();


                Subscribe subscribe = new Subscribe();
                // Copies the typed name into the settings entry that the API calls read, and into
                // _CompanyName.
                _CompanyName   = UserInfoobj.SettingInfoList[0].FormInfo.CompanyName = textCompanyName.Text;

                // If the token comes back empty, subscribe keeps the new instance created above
                // rather than null, so the non-null branch below still runs on that instance's
                // default values.
                AuthToken = await new Apis().ApiAuth(_logger, UserInfoobj);
                if (AuthToken != "")
                {
                    subscribe = await Api.GetSubscriptionsByName(_logger, UserInfoobj.SettingInfoList[0], _AppVersion, AuthToken);

                }
                else
                {
                    _logger.LogError("in RentaRa dlg GetSubscriptionsByName : خطا في جلب التوثيق ");
                }
               
                if (subscribe != null)
                {

                    // Versions compare as doubles. With _AppVersion 2.1 and minorVersion 2.3, the
                    // check stops here and leaves the flags and files as they were.
                    if (_AppVersion < subscribe.minorVersion)
                    {

                        messageBox.Hide();
                        _logger.LogError("أو نسخة أعلى" + subscribe.minorVersion + "يرجا تحديث النسخة ل نسخة  " + "_AppVersion:" + _AppVersion + "_subscribe.minorVersion:" + subscribe.minorVersion);

                        MessageBox.Show("أو نسخة أعلى" + subscribe.minorVersion + "يرجا تحديث النسخة ل نسخة  ", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return; // Stop execution
                    }
                   else if (subscribe.OId.Count >0)
                    {
                        messageBox.Hide();
                        if(subscribe.OId.Contains(1001))
                        {
                            IsVertexAuthorization = true;
                            MessageBox.Show("الباقة الخاصة بالربط مع المتجر الالكتروني  مفعلة", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                        }
                        else
                        {
                            IsVertexAuthorization = false;
                        }

                        if (subscribe.OId.Contains(1002))
                        {
                            IsDttsAuthorization = true;
                            MessageBox.Show("الباقة الخاصة برصد الصيدليات  مفعلة", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                        }
                        else
                        {
                            IsDttsAuthorization = false;
                        }

                        if (subscribe.OId.Contains(1006))
                        {
                            IsMdsAuthorization = true;
                            MessageBox.Show("الباقة الخاصة بالربط مع التوزيع  مفعلة", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                        }
                        else
                        {
                            IsMdsAuthorization = false;
                        }

                        if (subscribe.OId.Contains(1007))
                        {
                            IsSallaAuthorization = true;
                            MessageBox.Show("الباقة الخاصة بالربط مع سلة  مفعلة", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            
                            // Loads the settings file, replaces the SallaOAuth2 client id, secret
                            // and redirect URI with the subscription's values, and writes the
                            // result back.
                            UserInfoDTO userInfoDTO = new UserInfoDTO();
                            using (StreamReader r = new StreamReader(Pathes.SettingFilePath))
                            {
                                string json = r.ReadToEnd();
                                userInfoDTO = JsonConvert.DeserializeObject<UserInfoDTO>(json);
                                userInfoDTO.SallaOAuth2.client_id = subscribe.clientId;
                                userInfoDTO.SallaOAuth2.client_secret = subscribe.secretKey;
                                userInfoDTO.SallaOAuth2.redirectUri = subscribe.callBackUrl;

                                r.Close();
                            }
                            // Only the id and the secret are encrypted; redirectUri stays plain.
                            // RegKey.ReadJsonInfo decrypts these two only when client_id does not
                            // parse as a GUID.
                            userInfoDTO.SallaOAuth2.client_id = Cryptography.EncryptPlainTextToCipherText((userInfoDTO.SallaOAuth2.client_id));
                            userInfoDTO.SallaOAuth2.client_secret   = Cryptography.EncryptPlainTextToCipherText((userInfoDTO.SallaOAuth2.client_secret));

                            string output = JsonConvert.SerializeObject(userInfoDTO);
                            // Runs after the using block has ended, so the reader no longer holds
                            // the settings file open when it is overwritten.
                            File.WriteAllText(Pathes.SettingFilePath, output);


                        }
                        else
                        {
                            IsSallaAuthorization = false;
                        }
                        if (subscribe.OId.Contains(1005))
                        {
                            IsSaudiAuthorization = true;
                            MessageBox.Show("الباقة الخاصة بالفاتورة السعودية  مفعلة", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                        }
                        else
                        {
                            IsSaudiAuthorization = false;
                        }
                        if (subscribe.OId.Contains(1004))
                        {
                            IsSyrianAuthorization = true;
                            MessageBox.Show("الباقة الخاصة بالفاتورة السورية  مفعلة", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                        }
                        else
                        {
                            IsSyrianAuthorization = false;
                        }

                        // The check time is stamped on the subscription and the whole object is
                        // saved to the auth file. This happens only when at least one id was
                        // returned.
                        subscribe.CheckAuthorizeDate = DateTime.Now;
                        var output1 = JsonConvert.SerializeObject(subscribe);
                        File.WriteAllText(Pathes.AuthFilePath, output1);
                    }
                   else
                    {
                        messageBox.Hide();
                        MessageBox.Show("لا يوجد اي اشتراك", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }

                    // This test sits outside the id-count branch, so it also runs when OId is
                    // empty, and in that case it clears IsElbeviaWebAuthorization.
                    if (subscribe.OId.Contains(1009))
                    {
                        IsElbeviaWebAuthorization = true;
                        MessageBox.Show("الباقة الخاصة بالربط مع المنارة ويب  مفعلة", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    }
                    else
                    {
                        IsElbeviaWebAuthorization = false;
                    }


                    try
                    {

                        // Listeners are notified for any non-null subscription that passed the
                        // version check. Their exceptions are shown here and are not logged.
                        check_Clicked?.Invoke(this, EventArgs.Empty);

                    }
                    catch (Exception ex)
                    {
                        messageBox.Hide();
                        MessageBox.Show(ex.Message);
                    }
                }
                else
                {
                    // Null is reached only from GetSubscriptionsByName; the path with no token
                    // never gets here.
                    messageBox.Hide();
                    MessageBox.Show("لا يوجد اي اشتراك", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

            }
            catch (Exception ex)
            {
                // Failures from the API calls, file access or flag handling land here; each is
                // shown and logged.
                messageBox.Hide();
                MessageBox.Show(ex.Message);
                _logger.LogError("in RentaRa dlg check_Click: " + ex.Message);
            }
            finally
            {
                check.Enabled = true;
            }
        }
        /// <summary>
        /// Ignored until LoadGeneralPage has set UserInfoobj. After that, every edit updates the
        /// first settings entry and _CompanyName.
        /// </summary>
        private void textCompanyName_TextChanged(object sender, EventArgs e)
        {
            if (UserInfoobj != null)
                _CompanyName = UserInfoobj.SettingInfoList[0].FormInfo.CompanyName = textCompanyName.Text;

        }
        /// <summary>
        /// Looks up the service by its fixed name. Any exception, such as the service not being
        /// installed, is logged and shows the stopped icon.
        /// </summary>
        public void UpdateServiceStatusIcon()
        {
            string serviceName = "ElbeviaIntService";

            try
            {
                using (var checkservice = new ServiceController(serviceName))
                {
                    // Only Running counts as running; states such as StartPending or Paused show
                    // the stopped icon.
                    if (checkservice.Status == ServiceControllerStatus.Running)
                    {
                        ServiceStatusImage.Image = Properties.Resources.service_running;
                    }
                    else
                    {
                        ServiceStatusImage.Image = Properties.Resources.service_stopped;
                    }
                }
            }
            catch (Exception ex)
            {
                ServiceStatusImage.Image = Properties.Resources.service_stopped;
                _logger.LogError($"Error checking service: {ex.Message}");
            }
        }

        /// <summary>
        /// Upgrades each connection registered with ConnectionStringNotifier, one at a time, after
        /// a yes/no prompt for each database. Answering No skips only that database.
        /// </summary>
        public async void UpgradeSQLFiles_Click(object sender, EventArgs e)
        {
            try
            {
                var connections = ConnectionStringNotifier.Instance.ConnectionStrings;

                if (connections == null || connections.Count == 0)
                {
                    MessageBox.Show("لا يوجد قواعد بيانات متاحة للترقية.", "Elbevia Synch", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                // SQL is passed as the main script directory, and SQL/App is the root for the
                // per-service folders.
                string mainSqlDir = Path.Combine(Pathes.FilePath, "SQL");
                string appSqlRoot = Path.Combine(Pathes.FilePath, "SQL", "App");

                foreach (var conn in connections)
                {
                if(MessageBox.Show(
                    "سيتم تحديث قاعدة البيانات: " + conn.DatabaseName + " \nالخدمة: " + conn.ServiceName + "\n\nهل أنت متأكد؟",
                    "Elbevia Synch",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        progressBar1.Visible = true;
                        lblProgress.Visible = true;

                        string service = conn.ServiceName;
                        _logger.LogInformation("Starting update for service: {Service}", service);

                        // Service names not listed in the switch use the SQL/App root itself. Its
                        // recursive searches then also reach every service subfolder.
                        string appSqlDir = appSqlRoot;

                        // تحديد المجلد حسب اسم الخدمة
                        switch (service)
                        {
                            case "SaudiService":
                                appSqlDir = Path.Combine(appSqlDir, "EGIIntegration");
                                break;
                            case "ElbeviaWebService":
                                appSqlDir = Path.Combine(appSqlDir, "Replica");
                                break;
                            case "SallaService":
                                appSqlDir = Path.Combine(appSqlDir, "APIIntegration");
                                break;
                        }

                        // One executor per connection, bound to the chosen folder and to that
                        // connection's string.
                        var executor = new SqlProcedureExecutor(_logger, appSqlDir, conn.ConnectionString);

                        // ملفات الجداول
                        string[] tablesFiles = Directory.GetFiles(appSqlDir,
                            "Tables.sql", SearchOption.AllDirectories);

                        // Tables.sql files run before trigger.sql files, and both run before the
                        // dependency-ordered scripts. Within each group, files run in whatever
                        // order Directory.GetFiles returns them.
                        if (tablesFiles.Length > 0)
                        {
                            foreach (var file in tablesFiles)
                            {
                                _logger.LogInformation("Processing {FileName} for DB {Database}",
                                    Path.GetFileName(file), conn.DatabaseName);

                                executor.ProcessTablesOrTriggersFile(file);
                            }
                        }
                        else
                        {
                            _logger.LogWarning("No Tables.sql files found in {Path}", appSqlDir);
                        }

                        // ملفات التريجر
                        string[] triggerFiles = Directory.GetFiles(appSqlDir,
                            "trigger.sql", SearchOption.AllDirectories);

                        if (triggerFiles.Length > 0)
                        {
                            foreach (var file in triggerFiles)
                            {
                                _logger.LogInformation("Processing {FileName} for DB {Database}",
                                    Path.GetFileName(file), conn.DatabaseName);

                                executor.ProcessTablesOrTriggersFile(file);
                            }
                        }
                        else
                        {
                            _logger.LogWarning("No trigger.sql files found in {Path}", appSqlDir);
                        }

                        // الملفات المعتمدة
                        _logger.LogInformation("Processing dependent SQL files for DB {Database}...",
                            conn.DatabaseName);

                        // Awaited, so the next connection's prompt appears only after this one
                        // finishes; the progress bar and label are handed to the executor.
                        await executor.ExecuteAllSqlFilesWithDependencyOrderAsync(
                            progressBar1,
                            lblProgress,
                            mainSqlDir,
                            appSqlDir,
                            _AppVersion);

                        _logger.LogInformation("All scripts executed successfully for DB {Database}!",
                            conn.DatabaseName);

                        MessageBox.Show(
                            "تم إنهاء العملية بنجاح لقاعدة البيانات: " + conn.DatabaseName,
                            "Elbevia Synch");
                        lblProgress.Visible = false;
                        progressBar1.Visible = false;
                    }


                }
                
            }
            catch (Exception ex)
            {
                // An exception ends the whole loop, so databases after the failing one are not
                // processed in this click.
                _logger.LogError("Error UpgradeSQLFiles_Click: " + ex);

                MessageBox.Show(
                    "حدث خطأ أثناء الترقية: " + ex.Message,
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Disposes the designer container when there is one, then lets the base control dispose
        /// itself and its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textCompanyName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.check = new System.Windows.Forms.Button();
            this.ServiceStatus = new System.Windows.Forms.Label();
            this.ServiceStatusImage = new System.Windows.Forms.PictureBox();
            this.UpgradeSQLFiles = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblProgress = new System.Windows.Forms.Label();
            this.directoryEntry1 = new System.DirectoryServices.DirectoryEntry();
            ((System.ComponentModel.ISupportInitialize)(this.ServiceStatusImage)).BeginInit();
            this.SuspendLayout();
            // 
            // textCompanyName
            // 
            this.textCompanyName.Location = new System.Drawing.Point(128, 32);
            this.textCompanyName.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.textCompanyName.Name = "textCompanyName";
            this.textCompanyName.Size = new System.Drawing.Size(276, 20);
            this.textCompanyName.TabIndex = 138;
            this.textCompanyName.TextChanged += new System.EventHandler(this.textCompanyName_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label4.Location = new System.Drawing.Point(44, 34);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(82, 13);
            this.label4.TabIndex = 139;
            this.label4.Text = "Company Name";
            // 
            // check
            // 
            this.check.Location = new System.Drawing.Point(409, 25);
            this.check.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.check.Name = "check";
            this.check.Size = new System.Drawing.Size(69, 32);
            this.check.TabIndex = 141;
            this.check.Text = "check";
            this.check.UseVisualStyleBackColor = true;
            this.check.Click += new System.EventHandler(this.check_Click);
            // 
            // ServiceStatus
            // 
            this.ServiceStatus.AutoSize = true;
            this.ServiceStatus.Location = new System.Drawing.Point(52, 96);
            this.ServiceStatus.Name = "ServiceStatus";
            this.ServiceStatus.Size = new System.Drawing.Size(76, 13);
            this.ServiceStatus.TabIndex = 143;
            this.ServiceStatus.Text = "Service Status";
            this.ServiceStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // ServiceStatusImage
            // 
            this.ServiceStatusImage.Image = global::RentaRa.Properties.Resources.service_stopped;
            this.ServiceStatusImage.Location = new System.Drawing.Point(128, 93);
            this.ServiceStatusImage.Name = "ServiceStatusImage";
            this.ServiceStatusImage.Size = new System.Drawing.Size(19, 20);
            this.ServiceStatusImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.ServiceStatusImage.TabIndex = 142;
            this.ServiceStatusImage.TabStop = false;
            // 
            // UpgradeSQLFiles
            // 
            this.UpgradeSQLFiles.Location = new System.Drawing.Point(215, 89);
            this.UpgradeSQLFiles.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.UpgradeSQLFiles.Name = "UpgradeSQLFiles";
            this.UpgradeSQLFiles.Size = new System.Drawing.Size(280, 41);
            this.UpgradeSQLFiles.TabIndex = 144;
            this.UpgradeSQLFiles.Text = "Upgrade SQL Files";
            this.UpgradeSQLFiles.UseVisualStyleBackColor = true;
            this.UpgradeSQLFiles.Click += new System.EventHandler(this.UpgradeSQLFiles_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(215, 165);
            this.progressBar1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(280, 19);
            this.progressBar1.TabIndex = 145;
            this.progressBar1.Visible = false;
            // 
            // lblProgress
            // 
            this.lblProgress.AutoSize = true;
            this.lblProgress.Location = new System.Drawing.Point(344, 136);
            this.lblProgress.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(13, 13);
            this.lblProgress.TabIndex = 146;
            this.lblProgress.Text = "0";
            this.lblProgress.Visible = false;
            // 
            // GeneralService
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblProgress);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.UpgradeSQLFiles);
            this.Controls.Add(this.ServiceStatus);
            this.Controls.Add(this.ServiceStatusImage);
            this.Controls.Add(this.check);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.textCompanyName);
            this.Name = "GeneralService";
            this.Size = new System.Drawing.Size(578, 342);
            ((System.ComponentModel.ISupportInitialize)(this.ServiceStatusImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Null as declared; Dispose checks it before disposing.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textCompanyName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button check;
        private System.Windows.Forms.Label ServiceStatus;
        private System.Windows.Forms.PictureBox ServiceStatusImage;
        private System.Windows.Forms.Button UpgradeSQLFiles;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label lblProgress;
        private System.DirectoryServices.DirectoryEntry directoryEntry1;
    }
}
