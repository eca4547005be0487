using System.ServiceProcess;

namespace SoraV2Utils_Agent
{
    //EasyPipes requires this to be an interface, in which way both the service and the agent can use the same interface to communicate.
    public interface IMouseData
    {
        byte[] GetDeviceStatus();
        double GetBatteryRuntime();
        void Exit();
    }
}
