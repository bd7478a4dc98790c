/*
 * Starts the tray application: it shows the notification icon, returns at once if
 * SingletonHandler.Run reports false, and otherwise runs a message loop with no main form. The
 * using block disposes the icon on exit.
 */
using System;
using System.Windows.Forms;

namespace PasswordManagerTrayApp
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            using (ProcessIcon pi = ProcessIcon.Instance)
            {
                pi.Display();

                if (!SingletonHandler.Run())
                    return;

                Application.Run();
            }
        }
    }
}
