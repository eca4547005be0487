/*
 * Stand-in for the Windows service control manager (System.ServiceProcess.ServiceController),
 * which Mono does not implement on Linux: only the members that ServiceMonitor calls (Status, and
 * Dispose through Component). A service counts as Running while a process runs the stand-in
 * program <name>.exe, else as Stopped.
 */
using System.IO;
using System.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController : System.ComponentModel.Component
    {
        private readonly string serviceName;

        public ServiceController(string name)
        {
            serviceName = name;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                foreach (string process in Directory.GetDirectories("/proc"))
                {
                    try
                    {
                        if (File.ReadAllText(Path.Combine(process, "cmdline")).Split('\0').Any(arg => Path.GetFileName(arg) == serviceName + ".exe"))
                        {
                            return ServiceControllerStatus.Running;
                        }
                    }
                    catch (IOException)
                    {
                        // The process ended while it was read.
                    }
                }
                return ServiceControllerStatus.Stopped;
            }
        }
    }
}
