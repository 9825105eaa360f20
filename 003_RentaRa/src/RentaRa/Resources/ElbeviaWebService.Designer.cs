namespace RentaRa.Resources
{
    partial class ElbeviaWebService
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
            this.TestConnect = new System.Windows.Forms.Button();
            this.DatabasecomboBox = new System.Windows.Forms.ComboBox();
            this.ServerComboBox = new System.Windows.Forms.ComboBox();
            this.ServiceStatusImage = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.ConnectionType = new System.Windows.Forms.CheckBox();
            this.label12 = new System.Windows.Forms.Label();
            this.ServerPanel = new System.Windows.Forms.Panel();
            this.InitializeFile = new System.Windows.Forms.Button();
            this.DatabasePanel = new System.Windows.Forms.Panel();
            this.CompanyNameTxt = new System.Windows.Forms.TextBox();
            this.CompanyLbl = new System.Windows.Forms.Label();
            this.TimePanel = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.ServiceStatusImage)).BeginInit();
            this.ServerPanel.SuspendLayout();
            this.DatabasePanel.SuspendLayout();
            this.TimePanel.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ErrorMsg
            // 
            this.ErrorMsg.BackColor = System.Drawing.SystemColors.Control;
            this.ErrorMsg.Location = new System.Drawing.Point(499, 79);
            this.ErrorMsg.Margin = new System.Windows.Forms.Padding(4);
            this.ErrorMsg.Name = "ErrorMsg";
            this.ErrorMsg.Size = new System.Drawing.Size(139, 28);
            this.ErrorMsg.TabIndex = 0;
            this.ErrorMsg.Text = "Error Msg";
            this.ErrorMsg.UseVisualStyleBackColor = false;
            this.ErrorMsg.Click += new System.EventHandler(this.ErrorMsg_Click);
            // 
            // ServiceDate
            // 
            this.ServiceDate.AutoSize = true;
            this.ServiceDate.Location = new System.Drawing.Point(485, 57);
            this.ServiceDate.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.ServiceDate.Name = "ServiceDate";
            this.ServiceDate.Size = new System.Drawing.Size(145, 16);
            this.ServiceDate.TabIndex = 130;
            this.ServiceDate.Text = "1980-01-01 00:00:00 PM";
            this.ServiceDate.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // Endatlbl
            // 
            this.Endatlbl.AutoSize = true;
            this.Endatlbl.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.Endatlbl.Location = new System.Drawing.Point(525, 21);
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
            this.ExportEndTime.Location = new System.Drawing.Point(597, 16);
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
            this.Startatlbl.Location = new System.Drawing.Point(333, 21);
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
            this.ExportStartTime.Location = new System.Drawing.Point(401, 16);
            this.ExportStartTime.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.ExportStartTime.Name = "ExportStartTime";
            this.ExportStartTime.ShowUpDown = true;
            this.ExportStartTime.Size = new System.Drawing.Size(116, 22);
            this.ExportStartTime.TabIndex = 2;
            this.ExportStartTime.Value = new System.DateTime(2020, 8, 2, 0, 1, 0, 0);
            // 
            // ExportTime
            // 
            this.ExportTime.FormattingEnabled = true;
            this.ExportTime.Location = new System.Drawing.Point(201, 16);
            this.ExportTime.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.ExportTime.Name = "ExportTime";
            this.ExportTime.Size = new System.Drawing.Size(124, 24);
            this.ExportTime.TabIndex = 1;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label5.Location = new System.Drawing.Point(21, 21);
            this.label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(112, 16);
            this.label5.TabIndex = 116;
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
            this.textPassword.Location = new System.Drawing.Point(144, 149);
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
            this.label3.Location = new System.Drawing.Point(21, 155);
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
            this.label7.Location = new System.Drawing.Point(21, 53);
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
            this.label1.Location = new System.Drawing.Point(24, 124);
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
            this.textUsername.Location = new System.Drawing.Point(144, 118);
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
            this.label11.Location = new System.Drawing.Point(21, 14);
            this.label11.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(67, 16);
            this.label11.TabIndex = 182;
            this.label11.Text = "Database";
            // 
            // TestConnect
            // 
            this.TestConnect.BackColor = System.Drawing.SystemColors.Control;
            this.TestConnect.ForeColor = System.Drawing.SystemColors.ControlText;
            this.TestConnect.Location = new System.Drawing.Point(501, 44);
            this.TestConnect.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.TestConnect.Name = "TestConnect";
            this.TestConnect.Size = new System.Drawing.Size(141, 30);
            this.TestConnect.TabIndex = 1;
            this.TestConnect.Text = "Test Connect";
            this.TestConnect.UseVisualStyleBackColor = false;
            this.TestConnect.Click += new System.EventHandler(this.TestConnect_Click);
            // 
            // DatabasecomboBox
            // 
            this.DatabasecomboBox.FormattingEnabled = true;
            this.DatabasecomboBox.Location = new System.Drawing.Point(144, 11);
            this.DatabasecomboBox.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.DatabasecomboBox.Name = "DatabasecomboBox";
            this.DatabasecomboBox.Size = new System.Drawing.Size(295, 24);
            this.DatabasecomboBox.TabIndex = 0;
            this.DatabasecomboBox.SelectedIndexChanged += new System.EventHandler(this.DatabasecomboBox_SelectedIndexChanged);
            this.DatabasecomboBox.Click += new System.EventHandler(this.DatabasecomboBox_Click);
            // 
            // ServerComboBox
            // 
            this.ServerComboBox.FormattingEnabled = true;
            this.ServerComboBox.Location = new System.Drawing.Point(144, 49);
            this.ServerComboBox.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.ServerComboBox.Name = "ServerComboBox";
            this.ServerComboBox.Size = new System.Drawing.Size(295, 24);
            this.ServerComboBox.TabIndex = 1;
            this.ServerComboBox.DropDown += new System.EventHandler(this.ServerComboBox_DropDown);
            this.ServerComboBox.SelectedIndexChanged += new System.EventHandler(this.ServerComboBox_SelectedIndexChanged);
            // 
            // ServiceStatusImage
            // 
            this.ServiceStatusImage.Image = global::RentaRa.Properties.Resources.Blue;
            this.ServiceStatusImage.Location = new System.Drawing.Point(540, 17);
            this.ServiceStatusImage.Margin = new System.Windows.Forms.Padding(4);
            this.ServiceStatusImage.Name = "ServiceStatusImage";
            this.ServiceStatusImage.Size = new System.Drawing.Size(30, 26);
            this.ServiceStatusImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.ServiceStatusImage.TabIndex = 129;
            this.ServiceStatusImage.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(179, 82);
            this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(148, 16);
            this.label4.TabIndex = 122;
            this.label4.Text = "Windows Authontication";
            // 
            // ConnectionType
            // 
            this.ConnectionType.AutoSize = true;
            this.ConnectionType.Location = new System.Drawing.Point(144, 82);
            this.ConnectionType.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.ConnectionType.Name = "ConnectionType";
            this.ConnectionType.Size = new System.Drawing.Size(18, 17);
            this.ConnectionType.TabIndex = 0;
            this.ConnectionType.UseVisualStyleBackColor = true;
            this.ConnectionType.CheckedChanged += new System.EventHandler(this.ConnectionType_CheckedChanged);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label12.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label12.Location = new System.Drawing.Point(21, 17);
            this.label12.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(117, 16);
            this.label12.TabIndex = 1;
            this.label12.Text = "SQL Connection";
            // 
            // ServerPanel
            // 
            this.ServerPanel.Controls.Add(this.label12);
            this.ServerPanel.Controls.Add(this.label1);
            this.ServerPanel.Controls.Add(this.label7);
            this.ServerPanel.Controls.Add(this.textUsername);
            this.ServerPanel.Controls.Add(this.label3);
            this.ServerPanel.Controls.Add(this.ConnectionType);
            this.ServerPanel.Controls.Add(this.textPassword);
            this.ServerPanel.Controls.Add(this.ErrorMsg);
            this.ServerPanel.Controls.Add(this.label4);
            this.ServerPanel.Controls.Add(this.ServiceStatusImage);
            this.ServerPanel.Controls.Add(this.ServiceDate);
            this.ServerPanel.Controls.Add(this.ServerComboBox);
            this.ServerPanel.Location = new System.Drawing.Point(3, 2);
            this.ServerPanel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ServerPanel.Name = "ServerPanel";
            this.ServerPanel.Size = new System.Drawing.Size(760, 183);
            this.ServerPanel.TabIndex = 0;
            // 
            // InitializeFile
            // 
            this.InitializeFile.BackColor = System.Drawing.SystemColors.Control;
            this.InitializeFile.ForeColor = System.Drawing.SystemColors.ControlText;
            this.InitializeFile.Location = new System.Drawing.Point(501, 7);
            this.InitializeFile.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.InitializeFile.Name = "InitializeFile";
            this.InitializeFile.Size = new System.Drawing.Size(141, 30);
            this.InitializeFile.TabIndex = 185;
            this.InitializeFile.Text = "Initialize File";
            this.InitializeFile.UseVisualStyleBackColor = false;
            this.InitializeFile.Click += new System.EventHandler(this.InitializeFile_Click);
            // 
            // DatabasePanel
            // 
            this.DatabasePanel.Controls.Add(this.InitializeFile);
            this.DatabasePanel.Controls.Add(this.CompanyNameTxt);
            this.DatabasePanel.Controls.Add(this.CompanyLbl);
            this.DatabasePanel.Controls.Add(this.label11);
            this.DatabasePanel.Controls.Add(this.DatabasecomboBox);
            this.DatabasePanel.Controls.Add(this.TestConnect);
            this.DatabasePanel.Location = new System.Drawing.Point(3, 189);
            this.DatabasePanel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.DatabasePanel.Name = "DatabasePanel";
            this.DatabasePanel.Size = new System.Drawing.Size(760, 84);
            this.DatabasePanel.TabIndex = 2;
            this.DatabasePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.DatabasePanel_Paint);
            // 
            // CompanyNameTxt
            // 
            this.CompanyNameTxt.Location = new System.Drawing.Point(144, 46);
            this.CompanyNameTxt.Margin = new System.Windows.Forms.Padding(4, 2, 4, 2);
            this.CompanyNameTxt.Name = "CompanyNameTxt";
            this.CompanyNameTxt.Size = new System.Drawing.Size(295, 22);
            this.CompanyNameTxt.TabIndex = 185;
            // 
            // CompanyLbl
            // 
            this.CompanyLbl.AutoSize = true;
            this.CompanyLbl.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.CompanyLbl.Location = new System.Drawing.Point(21, 49);
            this.CompanyLbl.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.CompanyLbl.Name = "CompanyLbl";
            this.CompanyLbl.Size = new System.Drawing.Size(105, 16);
            this.CompanyLbl.TabIndex = 184;
            this.CompanyLbl.Text = "Company Name";
            // 
            // TimePanel
            // 
            this.TimePanel.Controls.Add(this.label5);
            this.TimePanel.Controls.Add(this.textSyncExport);
            this.TimePanel.Controls.Add(this.ExportTime);
            this.TimePanel.Controls.Add(this.ExportStartTime);
            this.TimePanel.Controls.Add(this.Endatlbl);
            this.TimePanel.Controls.Add(this.Startatlbl);
            this.TimePanel.Controls.Add(this.ExportEndTime);
            this.TimePanel.Location = new System.Drawing.Point(3, 277);
            this.TimePanel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.TimePanel.Name = "TimePanel";
            this.TimePanel.Size = new System.Drawing.Size(760, 53);
            this.TimePanel.TabIndex = 3;
            this.TimePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.TimePanel_Paint);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.ServerPanel);
            this.flowLayoutPanel1.Controls.Add(this.DatabasePanel);
            this.flowLayoutPanel1.Controls.Add(this.TimePanel);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(5, 2);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(765, 404);
            this.flowLayoutPanel1.TabIndex = 166;
            // 
            // ElbeviaWebService
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ElbeviaWebService";
            this.Size = new System.Drawing.Size(771, 421);
            ((System.ComponentModel.ISupportInitialize)(this.ServiceStatusImage)).EndInit();
            this.ServerPanel.ResumeLayout(false);
            this.ServerPanel.PerformLayout();
            this.DatabasePanel.ResumeLayout(false);
            this.DatabasePanel.PerformLayout();
            this.TimePanel.ResumeLayout(false);
            this.TimePanel.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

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
        private System.Windows.Forms.ComboBox DatabasecomboBox;
        private System.Windows.Forms.ComboBox ServerComboBox;
        private System.Windows.Forms.Button TestConnect;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Panel ServerPanel;
        private System.Windows.Forms.Panel DatabasePanel;
        private System.Windows.Forms.Panel TimePanel;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.TextBox CompanyNameTxt;
        private System.Windows.Forms.Label CompanyLbl;
        private System.Windows.Forms.Button InitializeFile;
    }
}
