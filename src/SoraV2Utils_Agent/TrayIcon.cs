/*
 * Shows a tray icon whose context menu has Exit plus two disabled lines for battery level and
 * remaining runtime. A background loop rewrites those lines every second from ServiceIPC's static
 * fields. The constructor then runs the Windows Forms message loop and blocks until the
 * application ends.
 */
using System.Drawing;
using System.Runtime;
using System.Threading;
using System.Windows.Forms;


namespace SoraV2Utils_Agent
{
    public class TrayIcon
    {
        public TrayIcon()
        {
            // The using block disposes the icon, removing it from the tray, only after
            // Application.Run returns.
            using (NotifyIcon trayIcon = new NotifyIcon())
            {
                trayIcon.Icon = new Icon(SystemIcons.WinLogo, 40, 40);
                trayIcon.Visible = true;

                // Set up context menu
                var contextMenu = new ContextMenu();

                var batteryRuntimeItem = new MenuItem("Battery Runtime: Loading...");
                var batteryLevelItem = new MenuItem("Battery Level: Loading...");

                // Disabled so the two info lines read as plain text and cannot be clicked.
                batteryLevelItem.Enabled = false;
                batteryRuntimeItem.Enabled = false;

                contextMenu.MenuItems.Add("Exit", (sender, e) => { ServiceIPC.Instance.Exit(); });

                contextMenu.MenuItems.Add(batteryLevelItem);
                contextMenu.MenuItems.Add(batteryRuntimeItem);

                trayIcon.ContextMenu = contextMenu;

                ThreadPool.QueueUserWorkItem(state =>
                {
                    while (true)
                    {
                        // A Charging value of 1 adds the charging suffix; any other value shows
                        // the bare level.
                        var batteryLevelText = ServiceIPC.DeviceStatus.Charging == 1
                                              ? $"Battery Level: {ServiceIPC.DeviceStatus.Battery} (Charging...)"
                                              : $"Battery Level: {ServiceIPC.DeviceStatus.Battery}";

                        var batteryLifeText = FormatBatteryRuntime(ServiceIPC.BatteryRuntime);

                        batteryLevelItem.Text = batteryLevelText;
                        batteryRuntimeItem.Text = "Battery Runtime: " + batteryLifeText;

                        Thread.Sleep(1000);
                    }
                });

                Application.Run(); // Keeps the icon active
            }
        }

        public void Display()
        {
        }


        /// <summary>
        /// Turns a runtime given in minutes into readable hours and minutes.
        /// </summary>
        private string FormatBatteryRuntime(double runtimeInMinutes)
        {
            // Negative runtimes display as "No data yet"; zero still formats as "0 minutes".
            if (runtimeInMinutes < 0) 
            {
                return "No data yet";
            }

            // Splitting the runtime to hours and minutes
            int hours = (int)(runtimeInMinutes / 60);
            // Example: 135.7 gives hours 2 and minutes 15 (135.7 % 60 = 15.7, truncated), shown as
            // "2 hours 15 minutes".
            int minutes = (int)(runtimeInMinutes % 60);

            // Displaying the runtime in the format 1 hour xxx minutes
            if (hours > 0)
            {
                // Hours take an s only above 1, minutes on any count but 1, e.g. "1 hour 0
                // minutes".
                return $"{hours} hour{(hours > 1 ? "s" : "")} {minutes} minute{(minutes != 1 ? "s" : "")}";
            }
            else
            {
                // Under an hour only minutes show, e.g. 0.5 gives "0 minutes".
                return $"{minutes} minute{(minutes != 1 ? "s" : "")}";
            }
        }

    }
}
