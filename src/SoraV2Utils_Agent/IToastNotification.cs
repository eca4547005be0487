/*
 * Pipe contract through which another process asks this agent to show a toast.
 */
using System.ServiceProcess;

namespace SoraV2Utils_Agent
{
    public interface IToastNotification
    {
        void SendToastNotification(string xml, string title);
    }
}
