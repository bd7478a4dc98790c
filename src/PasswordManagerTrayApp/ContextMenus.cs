/*
 * Builds the tray icon's context menu and handles its clicks: opening the settings and status
 * dialogs, starting and stopping the sync agent Windows service, and exiting. The constructor
 * picks a ResourceManager from the installed UI culture, falling back to en_US, and Create reads
 * the service and status captions from it, so Create relies on the constructor having set mgr. The
 * start, stop and status handlers query the service through ServiceController and report each
 * outcome in a balloon on the ProcessIcon singleton. The static loggers append timestamped lines
 * to files in the install directory, which is read from the SQLite database.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace PasswordManagerTrayApp
{
    class ContextMenus
    {
        /// <summary>
        /// Supplies the localized captions. It stays null if the constructor's lookup throws.
        /// </summary>
        private ResourceManager mgr;
        /// <summary>
        /// Set while EditSettings is shown, so that a second click while the dialog is open is
        /// ignored.
        /// </summary>
        private bool issettingsLoaded = false;
        /// <summary>
        /// Set while the Status dialog is shown, so that a second click while it is open is
        /// ignored.
        /// </summary>
        private bool isstatusLoaded = false;

        public ContextMenus()
        {
            try
            {
                // Example: installed culture "de-DE" gives "PasswordManager_de_DE". The manifest
                // resource "PasswordManager_de_DE.resources" must exist, or en_US is used.
                String resourceName = "PasswordManager_" + CultureInfo.InstalledUICulture.ToString().Replace('-', '_');
                String[] allResources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                // Array.IndexOf returns -1 when no embedded resource has this exact name.
                int index = Array.IndexOf(allResources, resourceName + ".resources");
                if (index != -1)
                {
                    mgr = new ResourceManager(resourceName, Assembly.GetExecutingAssembly());
                }
                else
                {
                    mgr = new ResourceManager("PasswordManager_en_US", Assembly.GetExecutingAssembly());
                }
            }
            catch (Exception ex)
            {
                // Logging needs its own database lookup, so an error here also opens a connection
                // to the SQLite file.
                Logger_Error(ex.Message + " occured while initializing Context Menu");
            }
        }
        /// <summary>
        /// Each call opens the database to find the install directory and appends to the log file,
        /// because the true argument means append. If GetInstallDir returns null, the concatenation
        /// gives just the file name, so the log is written to the working directory.
        /// </summary>
        public static void Logger_Level_Info(String txt)
        {
            SQLiteManager.SQLiteDataBase obj = new SQLiteManager.SQLiteDataBase();
            string log_dest = obj.GetInstallDir();

            using (System.IO.StreamWriter file = new System.IO.StreamWriter(log_dest + "PwdManagerApp_Info.log", true))
                file.WriteLine("[" + DateTime.Now.ToLocalTime() + "]  " + txt);

        }
        /// <summary>
        /// Works the same way as Logger_Level_Info, but writes to the error log file.
        /// </summary>
        public static void Logger_Error(String txt)
        {
            SQLiteManager.SQLiteDataBase obj = new SQLiteManager.SQLiteDataBase();
            string log_dest = obj.GetInstallDir();

            using (System.IO.StreamWriter file = new System.IO.StreamWriter(log_dest + "PwdManagerApp_Error.log", true))
                file.WriteLine("[" + DateTime.Now.ToLocalTime() + "]  " + txt);

        }


        /// <summary>
        /// Create and attach the context menu
        /// </summary>
        public System.Windows.Forms.ContextMenuStrip Create()
        {
            // Items are added in this order: Edit settings, Start, Stop, server status, Exit.
            ContextMenuStrip menu = new System.Windows.Forms.ContextMenuStrip();
            ToolStripMenuItem item;

            /////Edit Settings
            item = new ToolStripMenuItem();
            item.Text = "Edit settings";
            item.Click += new EventHandler(Edit_Click);
            menu.Items.Add(item);


            try
            {
                // Creating the controller does not contact the service. Reading DisplayName does,
                // and it throws when no such service is installed, which sends control to the
                // catch.
                System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("WelreRel - Password Sync Agent");

                if (sc.DisplayName.Equals("WelreRel - Password Sync Agent"))
                {
                    item = new ToolStripMenuItem();
                    item.Text = mgr.GetString("START_SERVICE");
                    item.Click += new EventHandler(Start_Click);
                    menu.Items.Add(item);

                    item = new ToolStripMenuItem();
                    item.Text = mgr.GetString("STOP_SERVICE");
                    item.Click += new EventHandler(Stop_Click);
                    menu.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                // When the service cannot be found, the Start and Stop items are still added but
                // disabled, so the menu keeps the same layout.
                item = new ToolStripMenuItem();
                item.Text = mgr.GetString("START_SERVICE");
                item.Click += new EventHandler(Start_Click);
                item.Enabled = false;
                menu.Items.Add(item);

                item = new ToolStripMenuItem();
                item.Text = mgr.GetString("STOP_SERVICE");
                item.Enabled = false;
                item.Click += new EventHandler(Stop_Click);
                menu.Items.Add(item);
            }

            /////Server status
            item = new ToolStripMenuItem();
            item.Text = mgr.GetString("SERVER_STATUS");
            item.Click += new EventHandler(Status_Click);
            menu.Items.Add(item);

            /////Exit
            item = new ToolStripMenuItem();
            // This caption and Edit settings are fixed English strings and are not read from mgr.
            item.Text = "Exit";
            item.Click += new EventHandler(Exit_Click);
            menu.Items.Add(item);

            return menu;
        }

        void Start_Click(object sender, EventArgs e)
        {
            ProcessIcon pi = ProcessIcon.Instance;
            try
            {
                // The service is not started unless a service named MSMQ is present.
                if (!(isMSMQInstalled()))
                {
                    pi.showBalloon("WelreRel - Password Sync Agent", "Microsoft Message Queuing Service is not installed. Unable to start WelreRel - Password Sync Agent");
                    return;
                }
                System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("WelreRel - Password Sync Agent");
                if (sc.Status != System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    sc.Start();
                    // The wait is at most 20 seconds. A timeout throws, and its message is shown
                    // by the catch, so showStatus runs only after the service reaches Running.
                    sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, new TimeSpan(0, 0, 20));
                    showStatus();
                }
                else
                {
                    pi.showBalloon("Service Status", "Password Sync Agent is already running");
                }
            }
            catch (Exception exc)
            {
                pi.showBalloon("WelreRel - Password Sync Agent", exc.Message);
            }
        }
        /// <summary>
        /// Compares each installed service's ServiceName, not its display name, exactly and
        /// case-sensitively. Any failure while enumerating services is reported as not installed.
        /// </summary>
        private bool isMSMQInstalled()
        {
            try
            {
                bool result = false;
                foreach (System.ServiceProcess.ServiceController controller in System.ServiceProcess.ServiceController.GetServices())
                {
                    if (controller.ServiceName == "MSMQ")
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }
            catch (Exception exc)
            {
                return false;
            }
        }
        void Stop_Click(object sender, EventArgs e)
        {
            ProcessIcon pi = ProcessIcon.Instance;
            try
            {
                System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("WelreRel - Password Sync Agent");
                // Any state other than Stopped, including StopPending, leads to a Stop request.
                if (sc.Status != System.ServiceProcess.ServiceControllerStatus.Stopped)
                {
                    sc.Stop();
                    // The UI thread waits at most 10 seconds for Stopped; a timeout lands in the catch.
                    sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 10));
                    // The UI thread is blocked until the stop completes or the wait times out.
                    pi.showBalloon("Service Status", "Password Sync Agent stopped successfully");
                }
                else
                {
                    pi.showBalloon("Service Status", "Password Sync Agent is not running");
                }
            }
            catch (Exception exc)
            {
                pi.showBalloon("WelreRel - Password Sync Agent", exc.Message);
            }
        }

        /// <summary>
        /// Compares status names as strings. Any state other than Running, such as StartPending
        /// right after a timed start, gives the not-running balloon.
        /// </summary>
        public void showStatus()
        {
            ProcessIcon pi = ProcessIcon.Instance;
            try
            {
                System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("WelreRel - Password Sync Agent");
                string status = sc.Status.ToString();

                // The string comparison matches only the Running state.
                if (status.Equals(System.ServiceProcess.ServiceControllerStatus.Running.ToString()))
                {
                    pi.showBalloon("WelreRel - Password Sync Agent", "Service is Active");

                }
                else
                {
                    pi.showBalloon("WelreRel - Password Sync Agent", "Service isn't running! Refer the Exception Log File");

                }
            }
            catch (Exception exc)
            {
                pi.showBalloon("WelreRel - Password Sync Agent", exc.Message);
            }
        }

        //=======Status Button========

        public void Status_Click(object sender, EventArgs e)
        {
            if (isstatusLoaded == false)
            {
                // ShowDialog blocks until the form closes, so the flag is cleared only after the
                // dialog is gone.
                isstatusLoaded = true;
                Status s = new Status();
                s.ShowDialog();
                isstatusLoaded = false;
            }
        }

        //open settings button
        private void Edit_Click(object sender, EventArgs e)
        {
            if (issettingsLoaded == false)
            {
                // This follows the same pattern as Status_Click, using issettingsLoaded as the
                // guard.
                issettingsLoaded = true;
                EditSettings set = new EditSettings();
                set.ShowDialog();
                issettingsLoaded = false;
            }
        }

        //exit
        void Exit_Click(object sender, EventArgs e)
        {
            // Quit without further ado.
            Application.Exit();
        }
    }
}
