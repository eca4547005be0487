/*
 * Stand-in for the device service "SoraV2Utils_Service", the Windows service that reads the mouse
 * and is not part of this project. It serves IMouseData on the pipe "SoraV2UtilsDeviceData" with
 * the values from its command line, and with a toast given it sends that toast to the agent.
 * Usage: mono SoraV2Utils_Service.exe <battery> <charging 0|1> <runtime minutes> [<toast xml> <title>]
 */
using EasyPipes;
using SoraV2Utils_Agent;
using System;
using System.Threading;

namespace SoraV2Utils_Service
{
    class Program : IMouseData
    {
        private byte battery;
        private byte charging;
        private double runtime;

        public byte[] GetDeviceStatus()
        {
            return new byte[] { battery, charging, (byte)(battery == 100 ? 1 : 0), 1 };
        }

        public double GetBatteryRuntime()
        {
            return runtime;
        }

        public void Exit()
        {
            Console.WriteLine("Exit requested");
            // The reply goes out before the process ends.
            new Thread(() => { Thread.Sleep(200); Environment.Exit(0); }).Start();
        }

        static void Main(string[] args)
        {
            var service = new Program { battery = byte.Parse(args[0]), charging = byte.Parse(args[1]), runtime = double.Parse(args[2]) };
            var server = new Server("SoraV2UtilsDeviceData");
            server.RegisterService<IMouseData>(service);
            server.Start();
            if (args.Length > 4)
            {
                SendToast(args[3], args[4]);
            }
            Thread.Sleep(Timeout.Infinite);
        }

        // The agent may still be starting, so a timeout is tried again for a while.
        private static void SendToast(string xml, string title)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    new Client("SoraV2UtilsNotifcation").GetServiceProxy<IToastNotification>().SendToastNotification(xml, title);
                    Console.WriteLine("Toast sent");
                    return;
                }
                catch (TimeoutException) when (attempt < 30)
                {
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Toast failed: " + ex.Message);
                    return;
                }
            }
        }
    }
}
