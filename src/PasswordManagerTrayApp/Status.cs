/*
 * Reads the saved server row once, while the dialog is built, and shows its protocol, host and
 * port in the chosen resource set's words, or a no-details message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using SQLiteManager;

namespace PasswordManagerTrayApp
{
    /// <summary>
    /// The Server status dialog: the protocol, host and port saved in ADSProductDetails.
    /// </summary>
    public class Status : Form
    {
        private ResourceManager mgr;
        private Label detailsTxt;
        private Button closeBtn;

        public Status()
        {
            InitializeComponent();
        }

        private void closeBtn_Click(object sender, EventArgs e)
        {
            // Close disposes the form at once rather than calling Close.
            Dispose();
        }

        private void InitializeComponent()
        {
            try
            {
                // The same resource set as EditSettings: the installed culture's, else en_US.
                string strLocale = "PasswordManager_" + CultureInfo.InstalledUICulture.ToString().Replace('-', '_');
                int index = Array.IndexOf(Assembly.GetExecutingAssembly().GetManifestResourceNames(), strLocale);
                mgr = new ResourceManager(index != -1 ? strLocale : "PasswordManager_en_US", Assembly.GetExecutingAssembly());
            }
            catch (Exception e)
            {
                EditSettings.Logger_Error(e.Message + " occured while initializing Status");
            }

            detailsTxt = new Label();
            closeBtn = new Button();
            SuspendLayout();

            // GetProductDetails gives null when the file has no tables, and an empty dictionary
            // when no server is saved yet.
            Dictionary<string, string> details = SQLiteDataBase.GetProductDetails();
            string protocolType, hostname, portNumber;
            if (details != null && details.TryGetValue("PROTOCOL", out protocolType) && details.TryGetValue("HOST", out hostname) && details.TryGetValue("PORT", out portNumber))
            {
                detailsTxt.Text = mgr.GetString("PROTOCOL") + ": " + protocolType + "\n" + mgr.GetString("HOST_NAME") + ": " + hostname + "\n" + mgr.GetString("PORT") + ": " + portNumber;
            }
            else
            {
                detailsTxt.Text = mgr.GetString("NO_SERVER_DETAILS");
            }
            detailsTxt.AutoSize = true;
            detailsTxt.Location = new System.Drawing.Point(62, 40);
            detailsTxt.Name = "detailsTxt";

            closeBtn.Location = new System.Drawing.Point(245, 140);
            closeBtn.Name = "closeBtn";
            closeBtn.Size = new System.Drawing.Size(75, 23);
            closeBtn.Text = "Close";
            closeBtn.UseVisualStyleBackColor = true;
            closeBtn.Click += new System.EventHandler(this.closeBtn_Click);

            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(431, 180);
            Controls.Add(detailsTxt);
            Controls.Add(closeBtn);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Icon = PasswordManagerTrayApp.Properties.Resources.SystemTrayApp;
            Name = "Status";
            Text = mgr.GetString("SERVER_STATUS");
            ShowInTaskbar = false;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
