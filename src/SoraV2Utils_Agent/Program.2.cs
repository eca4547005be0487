/*
 * Starts the agent. It begins polling device data, serves toast requests on a named pipe and exits
 * when the watched service stops. It then stays in the tray icon's message loop.
 */
using System;
using EasyPipes;


namespace SoraV2Utils_Agent
{
    class Program
    {
        static void Main(string[] args)
        {
            // Constructing it starts background polling and sets ServiceIPC.Instance, which the
            // tray's Exit item needs.
            new ServiceIPC();

            Server server = new Server("SoraV2UtilsNotifcation");
            server.RegisterService<IToastNotification>(new NotificationSender());
            server.Start();


            var monitor = new ServiceMonitor("SoraV2Utils_Service");
            monitor.ServiceStopped += (sender, e) =>
            {
                server.Stop();
                Environment.Exit(1);
            };

            TrayIcon trayIcon = new TrayIcon();
            trayIcon.Display();
        }
    }
}
