/*
 * Polls a Windows service's status on a one-second timer and raises ServiceStopped when the
 * service reports Stopped. It then stops the timer.
 */
using System;
using System.ServiceProcess;
using System.Timers;

namespace SoraV2Utils_Agent
{
    public class ServiceMonitor
    {
        private System.Timers.Timer _timer;
        private string _serviceName;

        public event EventHandler ServiceStopped;

        public ServiceMonitor(string serviceName)
        {
            _serviceName = serviceName;
            // Elapsed fires on thread-pool threads, so ServiceStopped subscribers run off the UI
            // thread.
            _timer = new System.Timers.Timer(1000);
            _timer.Elapsed += CheckServiceStatus;
            _timer.Start();
        }

        private void CheckServiceStatus(object sender, ElapsedEventArgs e)
        {
            try
            {
                using var sc = new ServiceController(_serviceName);
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    // The event is raised before the timer stops, so a handler that exits the
                    // process ends everything here.
                    OnServiceStopped();
                    _timer.Stop();
                }
            }
            catch (Exception ex)
            {
                // Errors, such as a service name that does not exist, are logged, and checking
                // resumes on the next tick.
                Console.WriteLine("Error checking service status: " + ex.Message);
            }
        }

        protected virtual void OnServiceStopped()
        {
            ServiceStopped?.Invoke(this, EventArgs.Empty);
        }
    }
}
