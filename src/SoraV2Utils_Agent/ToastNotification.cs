/*
 * Each request parses the given toast XML, marks the toast as high priority and shows it.
 */
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace SoraV2Utils_Agent
{
    public interface IToastNotification
    {
        void SendToastNotification(string xml, string title);
    }
    public class NotificationSender : IToastNotification
    {
        public void SendToastNotification(string xml, string title)
        {
            var toastXml = new XmlDocument();
            toastXml.LoadXml(xml);

            var toast = new ToastNotification(toastXml);
            toast.Priority = ToastNotificationPriority.High;

            // The title argument is passed as the notifier's application identifier.
            var notifier = ToastNotificationManager.CreateToastNotifier(title);
            notifier.Show(toast);
        }
    }
}
