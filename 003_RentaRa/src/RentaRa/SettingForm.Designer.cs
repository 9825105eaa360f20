namespace RentaRa
{
    partial class SettingForm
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingForm));
            this.ExitBtn = new System.Windows.Forms.Button();
            this.OkBtn = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.GeneralPanel = new System.Windows.Forms.Panel();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.lblVersion = new System.Windows.Forms.Label();
            this.version = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.ResetDateBtn = new System.Windows.Forms.Button();
            this.Start_Service = new System.Windows.Forms.Button();
            this.RefreshDate = new System.Windows.Forms.Button();
            this.SynchTrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.trayContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.Open = new System.Windows.Forms.ToolStripMenuItem();
            this.Exit = new System.Windows.Forms.ToolStripMenuItem();
            this.startServiceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.trayContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // ExitBtn
            // 
            this.ExitBtn.BackColor = System.Drawing.SystemColors.Control;
            this.ExitBtn.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.ExitBtn.Location = new System.Drawing.Point(184, 353);
            this.ExitBtn.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.ExitBtn.Name = "ExitBtn";
            this.ExitBtn.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.ExitBtn.Size = new System.Drawing.Size(59, 29);
            this.ExitBtn.TabIndex = 1;
            this.ExitBtn.Text = "Exit";
            this.ExitBtn.UseVisualStyleBackColor = false;
            this.ExitBtn.Click += new System.EventHandler(this.ExitBtn_Click);
            // 
            // OkBtn
            // 
            this.OkBtn.BackColor = System.Drawing.SystemColors.Control;
            this.OkBtn.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.OkBtn.Location = new System.Drawing.Point(117, 354);
            this.OkBtn.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.Size = new System.Drawing.Size(59, 28);
            this.OkBtn.TabIndex = 0;
            this.OkBtn.Text = "Save";
            this.OkBtn.UseVisualStyleBackColor = false;
            this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Location = new System.Drawing.Point(0, 10);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(545, 336);
            this.tabControl1.TabIndex = 114;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.GeneralPanel);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.tabPage1.Size = new System.Drawing.Size(537, 310);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "General";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // GeneralPanel
            // 
            this.GeneralPanel.Location = new System.Drawing.Point(-4, 5);
            this.GeneralPanel.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.GeneralPanel.Name = "GeneralPanel";
            this.GeneralPanel.Size = new System.Drawing.Size(534, 301);
            this.GeneralPanel.TabIndex = 0;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblVersion.Location = new System.Drawing.Point(11, 357);
            this.lblVersion.Margin = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(45, 13);
            this.lblVersion.TabIndex = 116;
            this.lblVersion.Text = "Version:";
            // 
            // version
            // 
            this.version.AutoSize = true;
            this.version.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.version.Location = new System.Drawing.Point(59, 357);
            this.version.Margin = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.version.Name = "version";
            this.version.Size = new System.Drawing.Size(0, 13);
            this.version.TabIndex = 117;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(59, 357);
            this.label1.Margin = new System.Windows.Forms.Padding(10, 0, 10, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 13);
            this.label1.TabIndex = 118;
            // 
            // ResetDateBtn
            // 
            this.ResetDateBtn.AccessibleRole = System.Windows.Forms.AccessibleRole.OutlineButton;
            this.ResetDateBtn.BackColor = System.Drawing.SystemColors.Control;
            this.ResetDateBtn.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.ResetDateBtn.Location = new System.Drawing.Point(457, 354);
            this.ResetDateBtn.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.ResetDateBtn.Name = "ResetDateBtn";
            this.ResetDateBtn.Size = new System.Drawing.Size(82, 28);
            this.ResetDateBtn.TabIndex = 119;
            this.ResetDateBtn.Text = "Reset Time";
            this.ResetDateBtn.UseVisualStyleBackColor = false;
            this.ResetDateBtn.Click += new System.EventHandler(this.ResetDateBtn_Click_1);
            // 
            // Start_Service
            // 
            this.Start_Service.AccessibleRole = System.Windows.Forms.AccessibleRole.OutlineButton;
            this.Start_Service.BackColor = System.Drawing.SystemColors.Control;
            this.Start_Service.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Start_Service.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.Start_Service.Location = new System.Drawing.Point(267, 354);
            this.Start_Service.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Start_Service.Name = "Start_Service";
            this.Start_Service.Size = new System.Drawing.Size(100, 28);
            this.Start_Service.TabIndex = 121;
            this.Start_Service.Text = "Start Service";
            this.Start_Service.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.Start_Service.UseVisualStyleBackColor = false;
            this.Start_Service.Click += new System.EventHandler(this.Start_Service_Click);
            // 
            // RefreshDate
            // 
            this.RefreshDate.AccessibleRole = System.Windows.Forms.AccessibleRole.OutlineButton;
            this.RefreshDate.BackColor = System.Drawing.SystemColors.Control;
            this.RefreshDate.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.RefreshDate.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.RefreshDate.Location = new System.Drawing.Point(371, 353);
            this.RefreshDate.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.RefreshDate.Name = "RefreshDate";
            this.RefreshDate.Size = new System.Drawing.Size(82, 29);
            this.RefreshDate.TabIndex = 120;
            this.RefreshDate.Text = "Check Status";
            this.RefreshDate.UseVisualStyleBackColor = false;
            this.RefreshDate.Click += new System.EventHandler(this.RefreshDate_Click);
            // 
            // SynchTrayIcon
            // 
            this.SynchTrayIcon.ContextMenuStrip = this.trayContextMenu;
            this.SynchTrayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("SynchTrayIcon.Icon")));
            this.SynchTrayIcon.Text = "notifyIcon1";
            this.SynchTrayIcon.Visible = true;
            this.SynchTrayIcon.DoubleClick += new System.EventHandler(this.SynchTrayIcon_DoubleClick);
            // 
            // trayContextMenu
            // 
            this.trayContextMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.trayContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Open,
            this.Exit,
            this.startServiceToolStripMenuItem});
            this.trayContextMenu.Name = "trayContextMenu";
            this.trayContextMenu.Size = new System.Drawing.Size(111, 82);
            this.trayContextMenu.Click += new System.EventHandler(this.trayContextMenu_Click);
            this.trayContextMenu.DoubleClick += new System.EventHandler(this.trayContextMenu_DoubleClick);
            // 
            // Open
            // 
            this.Open.Name = "Open";
            this.Open.Size = new System.Drawing.Size(110, 26);
            this.Open.Text = "Open";
            this.Open.Click += new System.EventHandler(this.Open_Click);
            // 
            // Exit
            // 
            this.Exit.Name = "Exit";
            this.Exit.Size = new System.Drawing.Size(110, 26);
            this.Exit.Text = "Exit";
            this.Exit.Click += new System.EventHandler(this.Exit_Click);
            // 
            // startServiceToolStripMenuItem
            // 
            this.startServiceToolStripMenuItem.Image = global::RentaRa.Properties.Resources.service_stopped;
            this.startServiceToolStripMenuItem.Name = "startServiceToolStripMenuItem";
            this.startServiceToolStripMenuItem.Size = new System.Drawing.Size(110, 26);
            this.startServiceToolStripMenuItem.Text = "Status";
            this.startServiceToolStripMenuItem.Click += new System.EventHandler(this.startServiceToolStripMenuItem_Click);
            // 
            // SettingForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.ClientSize = new System.Drawing.Size(545, 388);
            this.Controls.Add(this.Start_Service);
            this.Controls.Add(this.RefreshDate);
            this.Controls.Add(this.ResetDateBtn);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.version);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.ExitBtn);
            this.Controls.Add(this.OkBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.MaximizeBox = false;
            this.Name = "SettingForm";
            this.Text = "Elbevia Synch";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SettingForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SettingForm_FormClosed);
            this.Load += new System.EventHandler(this.SettingForm_Load);
            this.Resize += new System.EventHandler(this.SettingForm_Resize);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.trayContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button ExitBtn;
        private System.Windows.Forms.Button OkBtn;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Panel GeneralPanel;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Label version;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button ResetDateBtn;
        private System.Windows.Forms.Button RefreshDate;
        private System.Windows.Forms.Button Start_Service;
        private System.Windows.Forms.NotifyIcon SynchTrayIcon;
        private System.Windows.Forms.ContextMenuStrip trayContextMenu;
        private System.Windows.Forms.ToolStripMenuItem Open;
        private System.Windows.Forms.ToolStripMenuItem Exit;
        private System.Windows.Forms.ToolStripMenuItem startServiceToolStripMenuItem;
    }
}
