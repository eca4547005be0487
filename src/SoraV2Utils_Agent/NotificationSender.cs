/*
 * Shows a high-priority toast built from caller-supplied toast XML.
 */
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace SoraV2Utils_Agent
{
    public class NotificationSender : IToastNotification
    {
        public void SendToastNotification(string xml, string title)
        {
            XmlDocument toastXml = new XmlDocument();
            // LoadXml throws on malformed XML, so nothing is shown and the exception reaches the
            // caller.
            toastXml.LoadXml(xml);

            ToastNotification toast = new ToastNotification(toastXml);
            toast.Priority = ToastNotificationPriority.High;

            // The title argument is used as the notifier's application identifier, not as visible
            // toast text.
            ToastNotifier notifier = ToastNotificationManager.CreateToastNotifier(title);
            notifier.Show(toast);

        }
    }
}
