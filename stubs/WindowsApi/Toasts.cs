/*
 * Stand-in for Windows' toast notification API (Windows.Data.Xml.Dom and Windows.UI.Notifications),
 * which exists only on Windows: only the members that NotificationSender calls. The toast XML is
 * parsed by System.Xml, and ToastNotifier.Show writes the toast to standard output in place of the
 * desktop's notification centre.
 */
using System;
using System.Linq;
using System.Xml;

namespace Windows.Data.Xml.Dom
{
    public class XmlDocument
    {
        internal readonly System.Xml.XmlDocument Document = new System.Xml.XmlDocument();

        public void LoadXml(string xml)
        {
            Document.LoadXml(xml);
        }
    }
}

namespace Windows.UI.Notifications
{
    public enum ToastNotificationPriority
    {
        Default,
        High
    }

    public class ToastNotification
    {
        internal readonly Windows.Data.Xml.Dom.XmlDocument Content;

        public ToastNotification(Windows.Data.Xml.Dom.XmlDocument content)
        {
            Content = content;
        }

        public ToastNotificationPriority Priority { get; set; }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier(applicationId);
        }
    }

    public class ToastNotifier
    {
        private readonly string applicationId;

        internal ToastNotifier(string applicationId)
        {
            this.applicationId = applicationId;
        }

        public void Show(ToastNotification notification)
        {
            var texts = notification.Content.Document.GetElementsByTagName("text").Cast<XmlNode>().Select(node => node.InnerText);
            Console.WriteLine("Toast [" + applicationId + ", " + notification.Priority + "]: " + string.Join(" / ", texts));
        }
    }
}
