using System;
using System.Windows.Forms;

namespace PasswordManagerTrayApp
{
    /// <summary>
    /// The program's one tray icon, carrying the menu that ContextMenus builds.
    /// </summary>
    class ProcessIcon : IDisposable
    {
        private static ProcessIcon instance;
        private NotifyIcon ni;

        private ProcessIcon()
        {
            ni = new NotifyIcon();
        }

        public static ProcessIcon Instance
        {
            get
            {
                if (instance == null)
                    instance = new ProcessIcon();
                return instance;
            }
        }

        /// <summary>
        /// Shows the icon in the tray with its menu.
        /// </summary>
        public void Display()
        {
            ni.Icon = Properties.Resources.SystemTrayApp;
            ni.Text = "WelreRel - Password Sync Agent";
            ni.ContextMenuStrip = new ContextMenus().Create();
            ni.Visible = true;
        }

        public void showBalloon(string title, string text)
        {
            ni.ShowBalloonTip(5000, title, text, ToolTipIcon.Info);
        }

        public void Dispose()
        {
            ni.Dispose();
        }
    }
}
