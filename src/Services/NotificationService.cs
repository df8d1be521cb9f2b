/*
 * Holds one shared tray icon and uses it to show balloon messages; Init sets its icon and tooltip
 * and has to run before the first message.
 */
using System.Windows.Forms;

using EvlaNia.Properties;

namespace EvlaNia.Services
{
    public static class NotificationService
    {
        private static NotifyIcon notifyIcon = new NotifyIcon();
        public static NotifyIcon NotifyIcon
        {
            get { return notifyIcon; }
            set { notifyIcon = value; }
        }

        public static void Init()
        {
            notifyIcon.Icon = Resources.MELLALIO_icon_client;
            notifyIcon.Text = "MELLALIO Billing";
            notifyIcon.Visible = false;
            // The icon shows only while a balloon is up: it hides once the balloon is closed or clicked.
            notifyIcon.BalloonTipClosed += (sender, e) => notifyIcon.Visible = false;
            notifyIcon.BalloonTipClicked += (sender, e) => notifyIcon.Visible = false;
        }

        public static void ShowNotification(string message, string title = "", int timeout = 5000)
        {
            // An empty title leaves the previous balloon's title in place.
            notifyIcon.BalloonTipText = message;
            if (!string.IsNullOrEmpty(title))
                notifyIcon.BalloonTipTitle = title;

            notifyIcon.Visible = true;
            notifyIcon.ShowBalloonTip(timeout);
        }
    }
}
