/*
 * Polls a background service over a named pipe every five seconds. The latest device status and
 * battery runtime are kept in static fields that other threads read. The status arrives as raw
 * bytes and is copied into a four-byte struct. Exit asks the service to stop and then ends this
 * process.
 */
using EasyPipes;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace SoraV2Utils_Agent
{
    public interface IMouseData
    {
        byte[] GetDeviceStatus();
        double GetBatteryRuntime();
        void Exit();
    }

    /// <summary>
    /// The field order follows the byte order of the status reply: byte 0 is the battery, byte 1
    /// charging, byte 2 full charge and byte 3 online.
    /// </summary>
    public struct DeviceStatus
    {
        public byte Battery;
        public byte Charging;
        public byte FullCharge;
        public byte Online;
    }
    
    public class ServiceIPC  {
        public static ServiceIPC Instance;

        /// <summary>
        /// These fields hold their defaults, zero bytes and 0.0, until the first fetch succeeds.
        /// They keep their previous values when a fetch fails.
        /// </summary>
        public static DeviceStatus DeviceStatus;
        public static double BatteryRuntime;

        public ServiceIPC()
        {
            // Start a thread to continuously fetch device data from the service
            ThreadPool.QueueUserWorkItem(state =>
            {
                while (true)
                {
                    GetDeviceDataFromService();
                    Thread.Sleep(5000);
                }
            });
            Instance = this;
        }
        public static void GetDeviceDataFromService()
        {
            // Connect to the service over its named pipe
            var client = new Client("SoraV2UtilsDeviceData");
            IMouseData service = client.GetServiceProxy<IMouseData>();

            try
            {
                // Call methods on the service to get device data
                int size = Marshal.SizeOf(typeof(DeviceStatus));

                IntPtr ptr = Marshal.AllocHGlobal(size);
                try
                {
                    // Exactly the struct size in bytes is copied. A shorter reply throws, the
                    // catch below logs it, and the previous status stays.
                    Marshal.Copy(service.GetDeviceStatus(), 0, ptr, size);
                    // Convert the result to a DeviceStatus struct
                    DeviceStatus = (DeviceStatus)Marshal.PtrToStructure(ptr, typeof(DeviceStatus));

                }
                finally
                {
                    // Clean up memory
                    Marshal.FreeHGlobal(ptr);
                }
                BatteryRuntime = service.GetBatteryRuntime();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error fetching device data: " + ex.Message);
            }
        }

        public void Exit() {
            try
            {
                var client = new Client("SoraV2UtilsDeviceData");
                IMouseData service = client.GetServiceProxy<IMouseData>();
                service.Exit();
            }
            catch (TimeoutException)
            {
                
            }
            // This runs whether or not the service answered; a timeout from the request is
            // ignored.
            Environment.Exit(1);
        }

    }
}
