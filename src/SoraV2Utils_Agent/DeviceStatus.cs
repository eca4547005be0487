using System.ServiceProcess;
using System.Runtime.InteropServices;

namespace SoraV2Utils_Agent
{
    [StructLayout(LayoutKind.Sequential)]
    public struct DeviceStatus
    {
        public byte Battery;   // Battery level (0-100)
        public byte Charging;  // Charging status (0/1)
        public byte FullCharge;// Fully charged status (0/1)
        public byte Online;
    }
}
