/*
 * Starts the agent. It begins polling the service, hosts a named-pipe server through which toast
 * requests are received, runs a blocking update check, watches the service status and builds the
 * tray icon. The tray icon's constructor runs the message loop on the main thread. ServiceIPC is
 * created first so that its Instance is set before the update check or the Exit menu item calls
 * it. When the service reports Stopped, the pipe server stops and the process exits.
 */
using EasyPipes;

using System;

using System.Drawing;
using System.Timers;
using Timer = System.Timers.Timer;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Configuration;

namespace SoraV2Utils_Agent
{
    public class UpdateCheck
    {
        /// <summary>
        /// This blocks on the HTTP call through Result, so network failures reach the caller as
        /// exceptions. A reply without tag_name throws when the tag is read.
        /// </summary>
        private static string GetLatestReleaseTag()
        {
            using (var httpClient = new HttpClient())
            {
                string url = ConfigurationManager.AppSettings["ReleaseApiUrl"];

                string response = httpClient.GetStringAsync(url).Result;

                JObject data = JObject.Parse(response);
                return data["tag_name"].ToString();
            }
        }

        private static string GetCurrentVersion()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        private static bool IsVersionLower(string currentVersion, string releaseVersion)
        {
            // Parse the current version and release version
            Version current = Version.Parse(currentVersion);
            Version release = Version.Parse(releaseVersion);

            // Compare the versions
            return current.CompareTo(release) < 0; // true if current version is lower than release version
        }

        /// <summary>
        /// This runs once at start-up and again from the menu. Accepting the update opens the
        /// release page, then ends both the service and this agent through ServiceIPC.Exit.
        /// </summary>
        public static void CheckUpdate() {
            string currentVersion = GetCurrentVersion();
            string releaseTag;
            bool updateAvailable;
            // Without network, or with a tag that is not a version, the check is logged and skipped.
            try
            {
                releaseTag = GetLatestReleaseTag();
                updateAvailable = IsVersionLower(currentVersion, releaseTag);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error checking for update: " + ex.Message);
                return;
            }
            if (updateAvailable)
            {
                DialogResult result = MessageBox.Show("Version " + releaseTag + " is available. You are running " + currentVersion + "\nDo you want to Update now?", "SoraV2 Utils Updater", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    Process.Start(ConfigurationManager.AppSettings["ReleasePageUrl"]);
                    ServiceIPC.Instance.Exit();
                }
            }
        }

    }

    class Program
    {
        
        static void Main(string[] args)
        {
            new ServiceIPC();
            var notificationServer = new Server("SoraV2UtilsNotifcation");
            
            notificationServer.RegisterService<IToastNotification>(new NotificationSender());

            notificationServer.Start();
            UpdateCheck.CheckUpdate();
            ServiceMonitor monitor = new ServiceMonitor("SoraV2Utils_Service");

            // This handler runs on a timer thread, and Environment.Exit ends the process there,
            // including the tray's message loop.
            monitor.ServiceStopped += (sender, e) =>
            {
                notificationServer.Stop();
                Environment.Exit(1);
            };

            // The constructor returns only after the message loop ends, so Display runs only after
            // that.
            TrayIconForm trayIconProgram = new TrayIconForm();
            trayIconProgram.Display();

        }
        
    }

    public class ServiceMonitor
    {
        private Timer _timer;
        private string _serviceName;

        // Event to notify when the service has stopped
        public event EventHandler ServiceStopped;

        public ServiceMonitor(string serviceName)
        {
            _serviceName = serviceName;

            // Create a new timer that will elapse every second
            _timer = new Timer(1000);

            // Set the event handler for the timer
            _timer.Elapsed += new ElapsedEventHandler(CheckServiceStatus);

            // Start the timer
            _timer.Start();
        }

        /// <summary>
        /// Any failure, such as a service name that is not installed, is logged, and the next tick
        /// tries again.
        /// </summary>
        private void CheckServiceStatus(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Get the service using ServiceController
                using ServiceController service = new ServiceController(_serviceName);

                // Check if the service is stopped
                if (service.Status == ServiceControllerStatus.Stopped)
                {
                    // If the service is stopped, stop the timer and notify
                    OnServiceStopped();
                    // The event fires before the timer stops. With the handler in Main, the
                    // process exits inside the event, so this line is not reached.
                    _timer.Stop();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error checking service status: " + ex.Message);
            }
        }

        protected virtual void OnServiceStopped()
        {
            // Raise the ServiceStopped event
            ServiceStopped?.Invoke(this, EventArgs.Empty);
        }
    }




    /// <summary>
    /// Builds the tray icon and its menu, then starts a loop that refreshes the menu text and icon
    /// from ServiceIPC's static fields once a second. It then runs the message loop inside the
    /// constructor.
    /// </summary>
    public class TrayIconForm
    {
        public TrayIconForm()
        {
            // Create the tray icon
            using (NotifyIcon trayIcon = new NotifyIcon())
            {
                trayIcon.Icon = new Icon(DynamicIcon.CreateIcon("##", Color.Red, SystemFonts.IconTitleFont), 40, 40);
                trayIcon.Visible = true;
                // Environment.Exit skips the using block; Mono would then finalize the icon
                // after its X connection is closed and end with an unhandled exception.
                GC.SuppressFinalize(trayIcon);

                // Create context menu
                ContextMenu contextMenu = new ContextMenu();

                // Both items are disabled, so they only display values that the refresh loop
                // rewrites.
                MenuItem batteryLevelItem = new MenuItem("Battery Level: Loading...");
                MenuItem batteryRuntimeItem = new MenuItem("Battery Runtime: Loading...");
                batteryLevelItem.Enabled = false;
                batteryRuntimeItem.Enabled = false;

                contextMenu.MenuItems.Add("Exit", (sender, e) =>
                {
                    ServiceIPC.Instance.Exit();
                });

                contextMenu.MenuItems.Add("Check for Update ", (sender, e) =>
                {
                    UpdateCheck.CheckUpdate();
                });

                contextMenu.MenuItems.Add(batteryLevelItem);
                contextMenu.MenuItems.Add(batteryRuntimeItem);

                // Associate the context menu with the tray icon
                trayIcon.ContextMenu = contextMenu;

                // Start a thread to update the battery level and runtime periodically
                ThreadPool.QueueUserWorkItem(state =>
                {
                    Font iconFont = new Font(new FontFamily("Arial"), 32.0f);
                    while (true)
                    {
                        // Only a Charging value of exactly 1 adds the charging note. The battery
                        // byte renders as one to three digits, which stays within DynamicIcon's
                        // length limit.
                        string batteryText = ServiceIPC.DeviceStatus.Charging == 1 ? $"Battery Level: {ServiceIPC.DeviceStatus.Battery} (Charging...)" : $"Battery Level: {ServiceIPC.DeviceStatus.Battery}";
                        string runtimeText = FormatBatteryRuntime(ServiceIPC.BatteryRuntime);
                        batteryLevelItem.Text = batteryText;
                        batteryRuntimeItem.Text = $"Battery Runtime: {runtimeText}"; // Update battery runtime
                        // The tray holds only the copy, so the drawn icon and the replaced one are released.
                        Icon oldIcon = trayIcon.Icon;
                        using (Icon icon = DynamicIcon.CreateIcon(ServiceIPC.DeviceStatus.Battery.ToString(), Color.White, iconFont))
                        {
                            trayIcon.Icon = new Icon(icon, 32, 32);
                        }
                        oldIcon.Dispose();
                        Thread.Sleep(1000); // Update every second
                    }
                });

                // Run the application
                Application.Run();
            }
        }

        // Method to format battery runtime
        private string FormatBatteryRuntime(double runtimeInMinutes)
        {
            // The input is in minutes, and any negative value reads as no data. For example, 125.7
            // gives 2 hours and 5 minutes, shown as "2 hours 5 minutes". A value of 45 gives "45
            // minutes" because the hours are 0.
            if (runtimeInMinutes < 0)
            {
                return "No data yet";
            }
            else
            {
                int hours = (int)(runtimeInMinutes / 60);
                int minutes = (int)(runtimeInMinutes % 60);
                if (hours > 0)
                {
                    return $"{hours} hour{(hours > 1 ? "s" : "")} {minutes} minute{(minutes != 1 ? "s" : "")}";
                }
                else
                {
                    return $"{minutes} minute{(minutes != 1 ? "s" : "")}";
                }
            }
        }

        public void Display() {}
    }
}
