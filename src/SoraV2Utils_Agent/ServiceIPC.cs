/*
 * Caches the mouse's status and battery runtime in static fields. A thread-pool loop refreshes
 * them every five seconds by querying the service over a named pipe. The tray icon reads these
 * fields, and Exit asks the service to quit before ending this process.
 */
using EasyPipes;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace SoraV2Utils_Agent
{
    public class ServiceIPC
    {
        /// <summary>
        /// Assigned by the constructor; the tray's Exit menu item calls through it, so a ServiceIPC
        /// must be constructed before that menu is used.
        /// </summary>
        public static ServiceIPC Instance;

        public static DeviceStatus DeviceStatus;
        /// <summary>
        /// Holds 0 until the first successful fetch, which the tray shows as "0 minutes".
        /// </summary>
        public static double BatteryRuntime;
        public ServiceIPC()
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                while (true)
                {
                    // This blocks the ThreadPool thread (background), but not the main panel thread
                    GetDeviceDataFromService();

                    Thread.Sleep(5000);
                }
            });

            Instance = this;
        }

        public static void GetDeviceDataFromService()
        {
            var clientStatus = new EasyPipes.Client("SoraV2UtilsDeviceData");
            var proxyStatus = clientStatus.GetServiceProxy<IMouseData>();
            try
            {
                // Deserialize the device status from bytes
                int size = Marshal.SizeOf(typeof(DeviceStatus));
                IntPtr ptr = Marshal.AllocHGlobal(size);

                try
                {
                    // Copies exactly the struct's size (four sequential byte fields, so 4 bytes)
                    // from the returned array. A shorter array makes Copy throw, and the catch
                    // below keeps the previous status.
                    Marshal.Copy(proxyStatus.GetDeviceStatus(), 0, ptr, size);
                    DeviceStatus = (DeviceStatus)Marshal.PtrToStructure(ptr, typeof(DeviceStatus));
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }

                // Fetched only after the status decoded, so an earlier failure also leaves the old
                // runtime in place.
                BatteryRuntime = proxyStatus.GetBatteryRuntime();
            }
            catch (Exception e)
            {
                // Failures are only logged; the polling loop simply tries again five seconds
                // later.
                Console.WriteLine("Error fetching device data: " + e.Message);
            }
        }

        public void Exit()
        {
            try
            {
                var proxyStatus = new EasyPipes.Client("SoraV2UtilsDeviceData").GetServiceProxy<IMouseData>();
                proxyStatus.Exit();
            }
            catch (TimeoutException)
            {
            }
            // A timeout from the service is swallowed above, so in that case the agent still exits
            // with code 0.
            Environment.Exit(0);
        }
    }
}
