namespace RentaRa.Resources
{
    partial class DTTSService
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ErrorMsg = new System.Windows.Forms.Button();
            this.ServiceDate = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.ImportEndTime = new System.Windows.Forms.DateTimePicker();
            this.ImportStartTime = new System.Windows.Forms.DateTimePicker();
            this.Endatlbl = new System.Windows.Forms.Label();
            this.ExportEndTime = new System.Windows.Forms.DateTimePicker();
            this.Startatlbl = new System.Windows.Forms.Label();
            this.ExportStartTime = new System.Windows.Forms.DateTimePicker();
            this.ImportTime = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.textSyncImport = new System.Windows.Forms.TextBox();
            this.ExportTime = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textSyncExport = new System.Windows.Forms.TextBox();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textUsername = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.Databaserefresh = new System.Windows.Forms.Button();
            this.DatabasecomboBox = new System.Windows.Forms.ComboBox();
            this.ServerComboBox = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.ConnectionType = new System.Windows.Forms.CheckBox();
            this.ServiceStatusImage = new System.Windows.Forms.PictureBox();
            this.Refreshbutton = new System.Windows.Forms.Button();
            this.label10 = new System.Windows.Forms.Label();
            this.textAccDetermined = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.ServerPanel = new System.Windows.Forms.Panel();
            this.DatabasePanel = new System.Windows.Forms.Panel();
            this.TimePanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.ServiceStatusImage)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.ServerPanel.SuspendLayout();
            this.DatabasePanel.SuspendLayout();
            this.TimePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ErrorMsg
            // 
            this.ErrorMsg.BackColor = System.Drawing.SystemColors.Control;
            this.ErrorMsg.Location = new System.Drawing.Point(555, 70);
            this.ErrorMsg.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ErrorMsg.Name = "ErrorMsg";
            this.ErrorMsg.Size = new System.Drawing.Size(104, 28);
            this.ErrorMsg.TabIndex = 0;
            this.ErrorMsg.Text = "Error Msg";
            this.ErrorMsg.UseVisualStyleBackColor = false;
            this.ErrorMsg.Click += new System.EventHandler(this.ErrorMsg_Click);
            // 
            // ServiceDate
            // 
            this.ServiceDate.AutoSize = true;
            this.ServiceDate.Location = new System.Drawing.Point(532, 50);
            this.ServiceDate.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.ServiceDate.Name = "ServiceDate";
            this.ServiceDate.Size = new System.Drawing.Size(145, 16);
            this.ServiceDate.TabIndex = 130;
            this.ServiceDate.Text = "1980-01-01 00:00:00 PM";
            this.ServiceDate.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label9.Location = new System.Drawing.Point(527, 50);
            this.label9.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(45, 16);
            this.label9.TabIndex = 6;
            this.label9.Text = "End at";
            this.label9.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label8.Location = new System.Drawing.Point(333, 50);
            this.label8.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(48, 16);
            this.label8.TabIndex = 127;
            this.label8.Text = "Start at";
            this.label8.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // ImportEndTime
            // 
            this.ImportEndTime.CustomFormat = "hh:mm tt";
            this.ImportEndTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.ImportEndTime.Location = new System.Drawing.Point(588, 46);
            this.ImportEndTime.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.ImportEndTime.Name = "ImportEndTime";
            this.ImportEndTime.ShowUpDown = true;
            this.ImportEndTime.Size = new System.Drawing.Size(107, 22);
            this.ImportEndTime.TabIndex = 7;
            this.ImportEndTime.Value = new System.DateTime(2020, 8, 2, 23, 59, 0, 0);
            // 
            // ImportStartTime
            // 
            this.ImportStartTime.CustomFormat = "hh:mm tt";
            this.ImportStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.ImportStartTime.Location = new System.Drawing.Point(401, 46);
            this.ImportStartTime.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.ImportStartTime.Name = "ImportStartTime";
            this.ImportStartTime.ShowUpDown = true;
            this.ImportStartTime.Size = new System.Drawing.Size(116, 22);
            this.ImportStartTime.TabIndex = 6;
            this.ImportStartTime.Value = new System.DateTime(2020, 8, 2, 0, 1, 0, 0);
            // 
            // Endatlbl
            // 
            this.Endatlbl.AutoSize = true;
            this.Endatlbl.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.Endatlbl.Location = new System.Drawing.Point(527, 18);
            this.Endatlbl.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.Endatlbl.Name = "Endatlbl";
            this.Endatlbl.Size = new System.Drawing.Size(45, 16);
            this.Endatlbl.TabIndex = 124;
            this.Endatlbl.Text = "End at";
            this.Endatlbl.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // ExportEndTime
            // 
            this.ExportEndTime.CustomFormat = "hh:mm tt";
            this.ExportEndTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.ExportEndTime.Location = new System.Drawing.Point(588, 14);
            this.ExportEndTime.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.ExportEndTime.Name = "ExportEndTime";
            this.ExportEndTime.ShowUpDown = true;
            this.ExportEndTime.Size = new System.Drawing.Size(107, 22);
            this.ExportEndTime.TabIndex = 3;
            this.ExportEndTime.Value = new System.DateTime(2020, 8, 2, 23, 59, 0, 0);
            // 
            // Startatlbl
            // 
            this.Startatlbl.AutoSize = true;
            this.Startatlbl.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.Startatlbl.Location = new System.Drawing.Point(333, 18);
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
            this.ExportStartTime.Location = new System.Drawing.Point(401, 14);
            this.ExportStartTime.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.ExportStartTime.Name = "ExportStartTime";
            this.ExportStartTime.ShowUpDown = true;
            this.ExportStartTime.Size = new System.Drawing.Size(116, 22);
            this.ExportStartTime.TabIndex = 2;
            this.ExportStartTime.Value = new System.DateTime(2020, 8, 2, 0, 1, 0, 0);
            // 
            // ImportTime
            // 
            this.ImportTime.FormattingEnabled = true;
            this.ImportTime.Location = new System.Drawing.Point(201, 46);
            this.ImportTime.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.ImportTime.Name = "ImportTime";
            this.ImportTime.Size = new System.Drawing.Size(124, 24);
            this.ImportTime.TabIndex = 5;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label6.Location = new System.Drawing.Point(21, 50);
            this.label6.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(111, 16);
            this.label6.TabIndex = 7;
            this.label6.Text = "Sync Import Time";
            // 
            // textSyncImport
            // 
            this.textSyncImport.Location = new System.Drawing.Point(144, 48);
            this.textSyncImport.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.textSyncImport.Name = "textSyncImport";
            this.textSyncImport.Size = new System.Drawing.Size(48, 22);
            this.textSyncImport.TabIndex = 4;
            // 
            // ExportTime
            // 
            this.ExportTime.FormattingEnabled = true;
            this.ExportTime.Location = new System.Drawing.Point(201, 14);
            this.ExportTime.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.ExportTime.Name = "ExportTime";
            this.ExportTime.Size = new System.Drawing.Size(124, 24);
            this.ExportTime.TabIndex = 1;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label5.Location = new System.Drawing.Point(21, 18);
            this.label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(112, 16);
            this.label5.TabIndex = 3;
            this.label5.Text = "Sync Export Time";
            // 
            // textSyncExport
            // 
            this.textSyncExport.Location = new System.Drawing.Point(144, 16);
            this.textSyncExport.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.textSyncExport.Name = "textSyncExport";
            this.textSyncExport.Size = new System.Drawing.Size(48, 22);
            this.textSyncExport.TabIndex = 0;
            // 
            // textPassword
            // 
            this.textPassword.Location = new System.Drawing.Point(131, 145);
            this.textPassword.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.textPassword.Name = "textPassword";
            this.textPassword.Size = new System.Drawing.Size(296, 22);
            this.textPassword.TabIndex = 1;
            this.textPassword.TextChanged += new System.EventHandler(this.textPassword_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label3.Location = new System.Drawing.Point(25, 150);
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
            this.label7.Location = new System.Drawing.Point(20, 47);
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
            this.label1.Location = new System.Drawing.Point(25, 116);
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
            this.textUsername.Location = new System.Drawing.Point(131, 111);
            this.textUsername.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.textUsername.Name = "textUsername";
            this.textUsername.Size = new System.Drawing.Size(296, 22);
            this.textUsername.TabIndex = 0;
            this.textUsername.TextChanged += new System.EventHandler(this.textUsername_TextChanged);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label11.Location = new System.Drawing.Point(20, 15);
            this.label11.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(67, 16);
            this.label11.TabIndex = 132;
            this.label11.Text = "Database";
            // 
            // Databaserefresh
            // 
            this.Databaserefresh.BackColor = System.Drawing.SystemColors.Control;
            this.Databaserefresh.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Databaserefresh.Location = new System.Drawing.Point(555, 6);
            this.Databaserefresh.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.Databaserefresh.Name = "Databaserefresh";
            this.Databaserefresh.Size = new System.Drawing.Size(104, 31);
            this.Databaserefresh.TabIndex = 1;
            this.Databaserefresh.Text = "Connect";
            this.Databaserefresh.UseVisualStyleBackColor = false;
            this.Databaserefresh.Click += new System.EventHandler(this.Databaserefresh_Click);
            // 
            // DatabasecomboBox
            // 
            this.DatabasecomboBox.FormattingEnabled = true;
            this.DatabasecomboBox.Location = new System.Drawing.Point(128, 10);
            this.DatabasecomboBox.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.DatabasecomboBox.Name = "DatabasecomboBox";
            this.DatabasecomboBox.Size = new System.Drawing.Size(295, 24);
            this.DatabasecomboBox.TabIndex = 0;
            this.DatabasecomboBox.SelectedIndexChanged += new System.EventHandler(this.DatabasecomboBox_SelectedIndexChanged);
            // 
            // ServerComboBox
            // 
            this.ServerComboBox.FormattingEnabled = true;
            this.ServerComboBox.Location = new System.Drawing.Point(128, 42);
            this.ServerComboBox.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.ServerComboBox.Name = "ServerComboBox";
            this.ServerComboBox.Size = new System.Drawing.Size(295, 24);
            this.ServerComboBox.TabIndex = 4;
            this.ServerComboBox.DropDown += new System.EventHandler(this.ServerComboBox_DropDown);
            this.ServerComboBox.SelectedIndexChanged += new System.EventHandler(this.ServerComboBox_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(156, 78);
            this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(148, 16);
            this.label4.TabIndex = 2;
            this.label4.Text = "Windows Authontication";
            // 
            // ConnectionType
            // 
            this.ConnectionType.AutoSize = true;
            this.ConnectionType.Location = new System.Drawing.Point(131, 76);
            this.ConnectionType.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.ConnectionType.Name = "ConnectionType";
            this.ConnectionType.Size = new System.Drawing.Size(18, 17);
            this.ConnectionType.TabIndex = 5;
            this.ConnectionType.UseVisualStyleBackColor = true;
            this.ConnectionType.CheckedChanged += new System.EventHandler(this.ConnectionType_CheckedChanged);
            // 
            // ServiceStatusImage
            // 
            this.ServiceStatusImage.Image = global::RentaRa.Properties.Resources.Blue;
            this.ServiceStatusImage.Location = new System.Drawing.Point(595, 11);
            this.ServiceStatusImage.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ServiceStatusImage.Name = "ServiceStatusImage";
            this.ServiceStatusImage.Size = new System.Drawing.Size(36, 33);
            this.ServiceStatusImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.ServiceStatusImage.TabIndex = 129;
            this.ServiceStatusImage.TabStop = false;
            // 
            // Refreshbutton
            // 
            this.Refreshbutton.BackColor = System.Drawing.SystemColors.Control;
            this.Refreshbutton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.Refreshbutton.Location = new System.Drawing.Point(531, 82);
            this.Refreshbutton.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.Refreshbutton.Name = "Refreshbutton";
            this.Refreshbutton.Size = new System.Drawing.Size(168, 30);
            this.Refreshbutton.TabIndex = 8;
            this.Refreshbutton.Text = "service status refresh";
            this.Refreshbutton.UseVisualStyleBackColor = false;
            this.Refreshbutton.Click += (sender, e) => this.Refreshbutton_Click();
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label10.Location = new System.Drawing.Point(21, 92);
            this.label10.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label10.Name = "label10";
            this.label10.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.label10.Size = new System.Drawing.Size(128, 16);
            this.label10.TabIndex = 12;
            this.label10.Text = "Account Determined";
            this.label10.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // textAccDetermined
            // 
            this.textAccDetermined.Enabled = false;
            this.textAccDetermined.Location = new System.Drawing.Point(164, 87);
            this.textAccDetermined.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.textAccDetermined.Name = "textAccDetermined";
            this.textAccDetermined.Size = new System.Drawing.Size(48, 22);
            this.textAccDetermined.TabIndex = 10;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label12.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label12.Location = new System.Drawing.Point(19, 16);
            this.label12.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(117, 16);
            this.label12.TabIndex = 133;
            this.label12.Text = "SQL Connection";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.ServerPanel);
            this.flowLayoutPanel1.Controls.Add(this.DatabasePanel);
            this.flowLayoutPanel1.Controls.Add(this.TimePanel);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 2);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(732, 416);
            this.flowLayoutPanel1.TabIndex = 165;
            // 
            // ServerPanel
            // 
            this.ServerPanel.Controls.Add(this.label3);
            this.ServerPanel.Controls.Add(this.label12);
            this.ServerPanel.Controls.Add(this.label1);
            this.ServerPanel.Controls.Add(this.label7);
            this.ServerPanel.Controls.Add(this.textUsername);
            this.ServerPanel.Controls.Add(this.textPassword);
            this.ServerPanel.Controls.Add(this.ServerComboBox);
            this.ServerPanel.Controls.Add(this.ServiceStatusImage);
            this.ServerPanel.Controls.Add(this.label4);
            this.ServerPanel.Controls.Add(this.ConnectionType);
            this.ServerPanel.Controls.Add(this.ErrorMsg);
            this.ServerPanel.Controls.Add(this.ServiceDate);
            this.ServerPanel.Location = new System.Drawing.Point(3, 2);
            this.ServerPanel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ServerPanel.Name = "ServerPanel";
            this.ServerPanel.Size = new System.Drawing.Size(729, 183);
            this.ServerPanel.TabIndex = 0;
            // 
            // DatabasePanel
            // 
            this.DatabasePanel.Controls.Add(this.label11);
            this.DatabasePanel.Controls.Add(this.DatabasecomboBox);
            this.DatabasePanel.Controls.Add(this.Databaserefresh);
            this.DatabasePanel.Location = new System.Drawing.Point(3, 189);
            this.DatabasePanel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.DatabasePanel.Name = "DatabasePanel";
            this.DatabasePanel.Size = new System.Drawing.Size(729, 48);
            this.DatabasePanel.TabIndex = 2;
            this.DatabasePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.DatabasePanel_Paint);
            // 
            // TimePanel
            // 
            this.TimePanel.Controls.Add(this.label5);
            this.TimePanel.Controls.Add(this.textSyncExport);
            this.TimePanel.Controls.Add(this.textAccDetermined);
            this.TimePanel.Controls.Add(this.ExportTime);
            this.TimePanel.Controls.Add(this.label10);
            this.TimePanel.Controls.Add(this.textSyncImport);
            this.TimePanel.Controls.Add(this.Refreshbutton);
            this.TimePanel.Controls.Add(this.label6);
            this.TimePanel.Controls.Add(this.ImportTime);
            this.TimePanel.Controls.Add(this.label9);
            this.TimePanel.Controls.Add(this.ExportStartTime);
            this.TimePanel.Controls.Add(this.label8);
            this.TimePanel.Controls.Add(this.Startatlbl);
            this.TimePanel.Controls.Add(this.ImportEndTime);
            this.TimePanel.Controls.Add(this.ExportEndTime);
            this.TimePanel.Controls.Add(this.ImportStartTime);
            this.TimePanel.Controls.Add(this.Endatlbl);
            this.TimePanel.Location = new System.Drawing.Point(3, 241);
            this.TimePanel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.TimePanel.Name = "TimePanel";
            this.TimePanel.Size = new System.Drawing.Size(729, 126);
            this.TimePanel.TabIndex = 3;
            this.TimePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.TimePanel_Paint);
            // 
            // DTTSService
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "DTTSService";
            this.Size = new System.Drawing.Size(737, 421);
            ((System.ComponentModel.ISupportInitialize)(this.ServiceStatusImage)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ServerPanel.ResumeLayout(false);
            this.ServerPanel.PerformLayout();
            this.DatabasePanel.ResumeLayout(false);
            this.DatabasePanel.PerformLayout();
            this.TimePanel.ResumeLayout(false);
            this.TimePanel.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button ErrorMsg;
        private System.Windows.Forms.Label ServiceDate;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.DateTimePicker ImportEndTime;
        private System.Windows.Forms.DateTimePicker ImportStartTime;
        private System.Windows.Forms.Label Endatlbl;
        private System.Windows.Forms.DateTimePicker ExportEndTime;
        private System.Windows.Forms.Label Startatlbl;
        private System.Windows.Forms.DateTimePicker ExportStartTime;
        private System.Windows.Forms.ComboBox ImportTime;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox textSyncImport;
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
        private System.Windows.Forms.ComboBox DatabasecomboBox;
        private System.Windows.Forms.ComboBox ServerComboBox;
        private System.Windows.Forms.Button Databaserefresh;
        private System.Windows.Forms.Button Refreshbutton;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox textAccDetermined;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Panel TimePanel;
        private System.Windows.Forms.Panel DatabasePanel;
        private System.Windows.Forms.Panel ServerPanel;
    }
}
