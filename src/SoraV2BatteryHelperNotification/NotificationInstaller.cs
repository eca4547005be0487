/*
 * Installer class marked for discovery by install tooling; its before-uninstall handler ends the
 * running process with exit code 1.
 */
using System;
using System.Configuration.Install;

namespace SoraV2BatteryHelperNotification
{
    [System.ComponentModel.RunInstaller(true)]
    public partial class NotificationInstaller : Installer
    {
        public NotificationInstaller()
        {
            InitializeComponent();
        }

        void NotificationInstaller_BeforeUninstall(object sender, InstallEventArgs e)
        {
            Environment.Exit(1);
        }
    }
}
