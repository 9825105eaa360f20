/*
 * Registers the service with Windows when the installer tool runs; RunInstaller(true) makes the
 * tool pick up this class, which adds a process installer and a service installer.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace WindowsServiceTest
{
    using System.ComponentModel;

    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components;
        private System.ServiceProcess.ServiceInstaller serviceInstaller;
        public System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        private void serviceInstaller1_AfterInstall(object sender,
          InstallEventArgs e)
        {

        }

        private void serviceInstaller_BeforeUninstall(object sender, InstallEventArgs e)
        {

        }

        /// <summary> 
        /// Clean up any resources being used.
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
        /// The service runs as LocalSystem, so the empty user name and password are not used, and
        /// it starts automatically; its name matches the name the service class sets.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = "";
            this.serviceProcessInstaller.Username = "";
            // 
            // serviceInstaller
            // 
            this.serviceInstaller.ServiceName = "ElbeviaIntService";
            this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller});
        }
    }
}
