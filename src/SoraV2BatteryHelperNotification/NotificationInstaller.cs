using System.ComponentModel;
using System.Configuration.Install;
using System.Security.Principal;

namespace SoraV2BatteryHelperNotification
{
    [RunInstaller(true)]
    public class NotificationInstaller : Installer
    {
        private IContainer components;

        public NotificationInstaller()
        {
            InitializeComponent();

        }

        private void NotificationInstaller_BeforeUninstall(object sender, InstallEventArgs e)
        {
            System.Environment.Exit(1);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.BeforeUninstall += new InstallEventHandler(this.NotificationInstaller_BeforeUninstall);
        }
    }

}
