/*
 * Provides a settings dialog for the server's protocol, host and port, and applies a change in the
 * background. Save starts a BackgroundWorker that asks the server whether the stored shared key is
 * still valid. It authenticates with a time-based one-time password built from the current UTC
 * ticks, plus HMAC digests of the key. On success the local database is refreshed and the agent
 * service restarted. On a key mismatch the user may confirm, and the key is then invalidated on
 * the server and cleared locally before the same refresh and restart. Logging helpers append
 * timestamped lines to files in the install directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using SQLiteManager;
using System.Data.SQLite;
using System.Security.Cryptography;
using System.Net;
using System.IO;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.ServiceProcess;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace PasswordManagerTrayApp
{
    /// <summary>
    /// Represents the Graphical Representation of the Password Manager Tray Application.
    /// </summary>
    public class EditSettings : Form
    {
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Supplies every user-visible string; chosen in InitializeComponent from the installed UI
        /// culture, falling back to the en_US resource set.
        /// </summary>
        private ResourceManager mgr;
        private Button saveBtn;
        private Label hostName;
        private Label portNum;
        private ComboBox protocol;
        private TextBox hostNameTxt;
        private TextBox portTxt;
        private Label protocolLbl;
        private Label seperator;
        private Button closeBtn;
        /// <summary>
        /// Shown while a save is in progress and hidden again by the validation early return or by
        /// the worker's completion handler.
        /// </summary>
        private Label waitingTxt;

        /// <summary>
        /// Initializes the Edit Settings Tray Application Form.
        /// </summary>
        public EditSettings()
        {
            InitializeComponent();
            // Selects "HTTP", the first of the two items InitializeComponent adds, so it must run
            // after InitializeComponent.
            protocol.SelectedIndex = 0;
        }

        /// <summary>
        /// Writes Info Level Logs
        /// </summary>
        /// <param name="txt">Log Info</param>
        public static void Logger_Level_Info(string txt)
        {
            // Builds the path by plain concatenation, so the install directory string must already
            // end with a path separator.
            SQLiteDataBase dbObj = new SQLiteDataBase();
            string logDir = dbObj.GetInstallDir();
            // Opens in append mode, creating the file if it is absent; each call opens and closes
            // the file, with no locking of its own.
            using (StreamWriter writer = new StreamWriter(logDir + "PwdManagerApp_Info.log", true))
            {
                writer.WriteLine("[" + DateTime.Now.ToLocalTime() + "]  " + txt);
            }
        }

        /// <summary>
        /// Writes Error Level Logs
        /// </summary>
        /// <param name="txt">Log Info</param>
        public static void Logger_Error(string txt)
        {
            SQLiteDataBase dbObj = new SQLiteDataBase();
            string logDir = dbObj.GetInstallDir();
            using (StreamWriter writer = new StreamWriter(logDir + "PwdManagerApp_Error.log", true))
            {
                writer.WriteLine("[" + DateTime.Now.ToLocalTime() + "]  " + txt);
            }
        }

        /// <summary>
        /// Gets the corresponding ticcket OTP for the timeBytes.
        /// </summary>
        /// <param name="timeBytes">TimeStamp calculated.</param>
        /// <returns>the corresponding OTP.</returns>
        private long GetOTP(byte[] timeBytes)
        {
            try
            {
                // The HMAC key is a fixed ASCII string, so the client and the server must use the
                // same seed for the codes to match.
                byte[] seed = Encoding.ASCII.GetBytes("OTP_SEED_PLACEHOLDER");
                HMACSHA1 myKey = new HMACSHA1(seed);
                byte[] hashedOut = myKey.ComputeHash(timeBytes);
                // Dynamic truncation as in HOTP: the low four bits of the last of the 20 hash
                // bytes give an offset from 0 to 15, so bytes offset..offset+3 always lie inside
                // the hash.
                int offset = hashedOut[hashedOut.Length - 1] & 0xf;
                // Masking the first byte with 0x7f clears the sign bit, so the assembled 32-bit
                // value is a non-negative 31-bit number.
                long otp = hashedOut[offset] & 0x7f;
                for (int i = 1; i < 4; i++)
                {
                    otp <<= 8;
                    otp |= hashedOut[offset + i] & 0xff;
                }
                // Keeps the last six decimal digits, e.g. 1234567890 % 1000000 gives 567890;
                // leading zeros are lost because the result is a long.
                return otp % (int)Math.Pow(10, 6);
            }
            catch (Exception e)
            {
            }
            // Any exception inside the try yields 0 as the code.
            return 0;
        }

        /// <summary>
        /// Encrypts the Shared Key before sending.
        /// </summary>
        /// <param name="key">To be encrypted key.</param>
        /// <returns>Hashed Key.</returns>
        private string EncryptKey(string key)
        {
            Encoding _encoder = new ASCIIEncoding();
            byte[] firstKey = _encoder.GetBytes(key);
            // The same bytes are used as both the HMAC key and the message, so the output depends
            // only on the key string.
            byte[] encodedBytes = _encoder.GetBytes(key);
            using (HMACSHA1 hmac = new HMACSHA1(firstKey))
            {
                byte[] hashedValue = hmac.ComputeHash(encodedBytes);
                // Base64 of the 20-byte SHA-1 MAC is 28 characters and may contain '+', '/' and
                // '=', which is why callers escape it.
                return System.Convert.ToBase64String(hashedValue);
            }
        }

        /// <summary>
        /// Encrypts the Shared Key 256 before sending.
        /// </summary>
        /// <param name="key">To be encrypted key.</param>
        /// <returns>Hashed Key.</returns>
        private string EncryptKey256(string key)
        {
            Encoding _encoder = new ASCIIEncoding();
            byte[] firstKey = _encoder.GetBytes(key);
            byte[] encodedBytes = _encoder.GetBytes(key);
            using (HMACSHA256 hmac = new HMACSHA256(firstKey))
            {
                byte[] hashedValue = hmac.ComputeHash(encodedBytes);
                // Same scheme as EncryptKey but with HMAC-SHA256, giving a 44-character Base64
                // string; both digests are posted together.
                return System.Convert.ToBase64String(hashedValue);
            }
        }

        /// <summary>
        /// Gets the Change in Sync Details from ADSelfService Plus.
        /// </summary>
        /// <returns>Operation Status</returns>
        private string GetChangeStatus(string[] hostDetails)
        {
            // Returns one of "success", "mismatch" or "failed"; bgWorker_DoWork matches on these
            // substrings.
            string returnValue = "";
            try
            {
                string timeBytesText = "";
                string domainName = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;
                string machineName = System.Net.Dns.GetHostName();
                DateTime dt = DateTime.UtcNow;
                dt = dt.ToUniversalTime();
                long timeStamp = dt.Ticks;
                byte[] timeBytes = new byte[8];
                using (MemoryStream m = new MemoryStream(8))
                {
                    using (BinaryWriter writer = new BinaryWriter(m))
                    {
                        // BinaryWriter writes the long in little-endian order, so timeBytes always
                        // has exactly 8 bytes, the same bytes fed to GetOTP.
                        writer.Write(timeStamp);
                    }
                    timeBytes = m.ToArray();
                }
                foreach (byte b in timeBytes)
                {
                    // Produces the decimal byte values joined with commas, e.g. "0,128,...".
                    // Sending the time bytes lets the server recompute the same one-time password.
                    timeBytesText = timeBytesText + b + ",";
                }

                // Drops the trailing comma; there are always 8 bytes, so the string is never empty
                // here.
                timeBytesText = timeBytesText.Substring(0, timeBytesText.Length - 1);

                long otp = GetOTP(timeBytes);
                Dictionary<string, string> agentDetails = SQLiteDataBase.GetAPIDetails("getchangestatus");
                string API_URL, MTCALL_NAME, MTCALL_VALUE;
                agentDetails.TryGetValue("API_URL", out API_URL);
                agentDetails.TryGetValue("MTCALL_NAME", out MTCALL_NAME);
                agentDetails.TryGetValue("MTCALL_VALUE", out MTCALL_VALUE);
                string key = SQLiteDataBase.GetEncryptedKey();
                // A stored key equal to "NULL" skips the server call and reports success, so the
                // settings are saved without a check.
                if (key.Equals("NULL"))
                    return "success";

                // Sets the process-wide certificate callback and TLS versions before the request
                // is created.
                SSLValidator.OverrideValidation();
                WebRequest request = WebRequest.Create(hostDetails[0] + "://" + hostDetails[1] + ":" + hostDetails[2] + "/" + API_URL + "?" + MTCALL_NAME + "=" + MTCALL_VALUE + "&PRODUCT_NAME=adssp&dN=" + domainName + "&mN=" + machineName + "&otp=" + otp + "&tB=" + timeBytesText + "&otp=" + otp + "&algorithm=hmacsha1");

                request.Method = "POST";
                // Both digests are URL-escaped because Base64 characters are reserved in
                // form-encoded bodies.
                string postData = "key=" + Uri.EscapeDataString(EncryptKey(key)) + "&key256=" + Uri.EscapeDataString(EncryptKey256 (key));

                byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                request.ContentType = "application/x-www-form-urlencoded";

                request.ContentLength = byteArray.Length;

                // The request is sent when the request stream is written and closed; GetResponse
                // throws on HTTP error statuses, which lands in the catch and returns "failed".
                Stream dataStream = request.GetRequestStream();

                dataStream.Write(byteArray, 0, byteArray.Length);

                dataStream.Close();

                WebResponse response = request.GetResponse();

                dataStream = response.GetResponseStream();

                StreamReader reader = new StreamReader(dataStream);

                string message = reader.ReadToEnd();

                reader.Close();
                dataStream.Close();
                response.Close();

                if (message.Contains("success"))
                {
                    string[] messageData = message.Split('|');
                    // Expects at least three '|'-separated fields with "name:value" pairs at
                    // indexes 1 and 2. For example "success|a:true|b:false" stores
                    // IS_PWDPOL_ENABLED=Y and BREACHED_PWD_ENABLED=N. Fewer fields throw, and the
                    // catch returns "failed".
                    if (messageData[1].Split(':')[1].Trim().Equals("true"))
                        SQLiteDataBase.PutPwdEnabledAttrib("IS_PWDPOL_ENABLED", "Y");
                    else
                        SQLiteDataBase.PutPwdEnabledAttrib("IS_PWDPOL_ENABLED", "N");

                    if (messageData[2].Split(':')[1].Trim().Equals("true"))
                        SQLiteDataBase.PutPwdEnabledAttrib("BREACHED_PWD_ENABLED", "Y");
                    else
                        SQLiteDataBase.PutPwdEnabledAttrib("BREACHED_PWD_ENABLED", "N");
                    return "success";
                }

                // Checked only when the body lacks "success"; any other body counts as a plain
                // failure.
                if (message.Contains("mismatch") || message.Contains("not Exist"))
                    return "mismatch";
                else
                    return "failed";
            }
            catch (Exception e)
            {
                return "failed";
            }
        }

        /// <summary>
        /// Asks the server to invalidate this machine's key using the initializeagent API with
        /// action=invalidate. forceDelete adds forcedelete=true. The response body is not read, and
        /// every exception is swallowed, so the caller cannot tell whether it succeeded.
        /// </summary>
        public void InvalidateKey(string[] hostDetails, bool forceDelete)
        {
            try
            {
                string timeBytesText = "";
                string domainName = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;
                string machineName = System.Net.Dns.GetHostName();
                string key = SQLiteDataBase.GetEncryptedKey();
                // Convert to Universal Time
                DateTime dt = DateTime.UtcNow;
                dt = dt.ToUniversalTime();
                long timeStamp = dt.Ticks;
                byte[] timeBytes = new byte[8];
                using (MemoryStream m = new MemoryStream(8))
                {
                    using (BinaryWriter writer = new BinaryWriter(m))
                    {
                        writer.Write(timeStamp);
                    }
                    timeBytes = m.ToArray();
                }
                foreach (byte b in timeBytes)
                {
                    timeBytesText = timeBytesText + b + ",";
                }

                timeBytesText = timeBytesText.Substring(0, timeBytesText.Length - 1);

                long otp = GetOTP(timeBytes);
                Dictionary<string, string> agentDetails = SQLiteDataBase.GetAPIDetails("initializeagent");
                string API_URL, MTCALL_NAME, MTCALL_VALUE;
                agentDetails.TryGetValue("API_URL", out API_URL);
                agentDetails.TryGetValue("MTCALL_NAME", out MTCALL_NAME);
                agentDetails.TryGetValue("MTCALL_VALUE", out MTCALL_VALUE);
                // Built the same way as the change-status URL, with the same one-time password and
                // time-byte parameters.
                string URL = hostDetails[0] + "://" + hostDetails[1] + ":" + hostDetails[2] + "/" + API_URL + "?" + MTCALL_NAME + "=" + MTCALL_VALUE + "&PRODUCT_NAME=adssp&action=invalidate&dN=" + domainName + "&mN=" + machineName + "&otp=" + otp + "&tB=" + timeBytesText + "&algorithm=hmacsha1";
                if (forceDelete)
                    URL = URL + "&forcedelete=true";

                SSLValidator.OverrideValidation();

                WebRequest request = WebRequest.Create(URL);

                // Set the Method property of the request to POST.
                request.Method = "POST";
                string postData = "key=" + Uri.EscapeDataString(EncryptKey(key)) + "&key256=" + Uri.EscapeDataString(EncryptKey256(key));

                // Create POST data and convert it to a byte array.

                byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                // Set the ContentType property of the WebRequest.
                request.ContentType = "application/x-www-form-urlencoded";

                // Set the ContentLength property of the WebRequest.
                request.ContentLength = byteArray.Length;

                // Get the request stream.
                Stream dataStream = request.GetRequestStream();

                // Write the data to the request stream.
                dataStream.Write(byteArray, 0, byteArray.Length);

                // Close the Stream object.
                dataStream.Close();

                // Get the response.
                WebResponse response = request.GetResponse();

                // Clean up the streams.
                dataStream.Close();
                // Only closes the response; no status is inspected.
                response.Close();
            }

            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Restarts the service
        /// </summary>
        private void RestartService()
        {
            try
            {
                ServiceController service = new ServiceController("WelreRel - Password Sync Agent");
                // Stops only a running or pending service, so a stopped service is just started.
                // The stop wait has no timeout and can block the worker thread.
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped);
                }
                service.Start();
                // Waits at most 10 seconds for Running; on timeout WaitForStatus throws, and the
                // message is shown by the catch below.
                service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 10));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        // Occurs when each and every state is updated.
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string[] hostDetails = new string[3];
            SQLiteDataBase dbObj = new SQLiteDataBase();
            List<string> hostDetailsList = e.Argument as List<string>;
            int i = 0;
            foreach (String item in hostDetailsList)
            {
                hostDetails[i++] = item;
            }
            string status = GetChangeStatus(hostDetails);
            if (status.Contains("mismatch"))
            {
                // OK continues with deletion; Cancel leaves both the server and the local settings
                // unchanged.
                DialogResult result = MessageBox.Show(mgr.GetString("REQUIRES_DELETION"), mgr.GetString("CAUTION_TITLE"), MessageBoxButtons.OKCancel);

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    MessageBox.Show(mgr.GetString("SERVERDETAIL_UPDATE"));
                    // Control access from the worker thread goes through Invoke; the button stays
                    // disabled after a successful update.
                    saveBtn.Invoke(new MethodInvoker(delegate { saveBtn.Enabled = false; }));
                    // The server-side invalidation runs first, then the local key is cleared, the
                    // queue purged, the database refreshed and the service restarted.
                    InvalidateKey(hostDetails, true);
                    dbObj.ClearKey();
                    MSMQHandler.MSMQHandler.purgeQueue();
                    // RefreshDB takes host, port, protocol, a different order from hostDetails.
                    dbObj.RefreshDB(hostDetails[1], hostDetails[2], hostDetails[0]);
                    RestartService();
                }
            }
            else if (status.Contains("success"))
            {
                MessageBox.Show(mgr.GetString("SERVERDETAIL_UPDATE"));
                saveBtn.Invoke(new MethodInvoker(delegate { saveBtn.Enabled = false; }));
                dbObj.RefreshDB(hostDetails[1], hostDetails[2], hostDetails[0]);
                RestartService();
            }
            else if (status.Contains("OTP"))
            {
                MessageBox.Show(mgr.GetString("CONTACT_ADMIN"));
            }
            else
            {
                MessageBox.Show(mgr.GetString("EXCEPTION_OCCURED"));
            }
        }

        // Occurs when the operation is finished.
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            waitingTxt.Hide();
            // e.Error is set only when DoWork throws past its own handling; GetChangeStatus and
            // InvalidateKey catch their own exceptions.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
            }
        }

        /// <summary>
        /// Event Method for the Save Button.
        /// </summary>
        /// <param name="sender">Instance of Current Form.</param>
        /// <param name="e">List of Operations.</param>
        private void saveBtn_Click(object sender, EventArgs e)
        {
            waitingTxt.Show();
            string protocolType = protocol.Text;
            string hostname = hostNameTxt.Text;
            string portNumber = portTxt.Text;
            // Only emptiness is checked here; portTxt_KeyPress limits the port to digits.
            if (hostname.Length == 0 || portNumber.Length == 0)
            {
                MessageBox.Show(mgr.GetString("INVALID_DETAILS"));
                waitingTxt.Hide();
                return;
            }

            // A new worker is created on every click; its list order (protocol, host, port) is
            // what bgWorker_DoWork indexes by.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);
            List<string> hostDetailsList = new List<string>();
            hostDetailsList.Add(protocolType);
            hostDetailsList.Add(hostname);
            hostDetailsList.Add(portNumber);
            worker.RunWorkerAsync(hostDetailsList);
        }

        /// <summary>
        ///  Event Method for the Close Button.
        /// </summary>
        /// <param name="sender">Instance of Current Form.</param>
        /// <param name="e">List of Operations.</param>
        private void closeBtn_Click(object sender, EventArgs e)
        {
            // Disposing the form closes it and releases its controls.
            Dispose();
        }
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Follows the standard dispose pattern: the container is released only on an explicit
            // Dispose, never from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        ///  Represents the graphical representation of the applet.
        /// </summary>
        private void InitializeComponent()
        {
            try
            {
                /* Generate the appropriate language string and check for its availability 
                 * in the resource folder. 
                 * If language is not available , default to English resource file.
                 */
                string strLocale = "PasswordManager_" + CultureInfo.InstalledUICulture.ToString().Replace('-', '_');
                string[] allResources = Assembly.GetExecutingAssembly().GetManifestResourceNames();

                int index = Array.IndexOf(allResources, strLocale);

                if (index != -1)
                {
                    mgr = new ResourceManager(strLocale, Assembly.GetExecutingAssembly());
                }
                else
                {
                    mgr = new ResourceManager("PasswordManager_en_US", Assembly.GetExecutingAssembly());
                }
            }
            catch (Exception e)
            {
                Logger_Error(e.Message + " occured while initializing EditSettings");
            }

            saveBtn = new Button();
            hostName = new Label();
            portNum = new Label();
            protocol = new ComboBox();
            hostNameTxt = new TextBox();
            portTxt = new TextBox();
            protocolLbl = new Label();
            seperator = new Label();
            closeBtn = new Button();
            waitingTxt = new Label();
            SuspendLayout();
            this.saveBtn.Text = mgr.GetString("SAVE_BUTTON");
            this.hostName.Text = mgr.GetString("HOST_NAME");
            this.portNum.Text = mgr.GetString("PORT");
            this.Name = mgr.GetString("EDIT_SETTINGS");
            this.Text = mgr.GetString("COMPANY_NAME") + "1.4";
            this.protocolLbl.Text = mgr.GetString("PROTOCOL");
            // 
            // saveBtn
            // 
            saveBtn.Location = new System.Drawing.Point(93, 218);
            saveBtn.Name = "saveBtn";
            saveBtn.Size = new System.Drawing.Size(75, 23);
            saveBtn.TabIndex = 0;
            saveBtn.TextAlign = ContentAlignment.BottomCenter;
            saveBtn.UseVisualStyleBackColor = true;
            saveBtn.Click += new System.EventHandler(this.saveBtn_Click);
            // 
            // hostName
            // 
            hostName.AutoSize = true;
            hostName.Location = new System.Drawing.Point(62, 56);
            hostName.Name = "hostName";
            hostName.Size = new System.Drawing.Size(0, 13);
            hostName.TabIndex = 2;
            hostName.TextAlign = ContentAlignment.MiddleRight;
            // 
            // portNum
            // 
            portNum.AutoSize = true;
            portNum.Location = new System.Drawing.Point(156, 82);
            portNum.Name = "portNum";
            portNum.Size = new System.Drawing.Size(0, 13);
            portNum.TabIndex = 3;
            portNum.TextAlign = ContentAlignment.MiddleRight;
            // 
            // protocol
            // 
            protocol.FormattingEnabled = true;
            protocol.Items.AddRange(new object[] {
            "HTTP",
            "HTTPS"});
            protocol.Location = new System.Drawing.Point(199, 108);
            protocol.Name = "protocol";
            protocol.Size = new System.Drawing.Size(121, 21);
            protocol.TabIndex = 5;
            // 
            // hostNameTxt
            // 
            hostNameTxt.Location = new System.Drawing.Point(199, 53);
            hostNameTxt.Name = "hostNameTxt";
            hostNameTxt.Size = new System.Drawing.Size(121, 20);
            hostNameTxt.TabIndex = 6;
            // 
            // portTxt
            // 
            portTxt.Location = new System.Drawing.Point(199, 79);
            portTxt.MaxLength = 5;
            portTxt.Name = "portTxt";
            portTxt.Size = new System.Drawing.Size(121, 20);
            portTxt.TabIndex = 7;
            portTxt.KeyPress += new KeyPressEventHandler(portTxt_KeyPress);

            // 
            // protocolLbl
            // 
            protocolLbl.AutoSize = true;
            protocolLbl.Location = new System.Drawing.Point(147, 111);
            protocolLbl.Name = "protocolLbl";
            protocolLbl.Size = new System.Drawing.Size(0, 13);
            protocolLbl.TabIndex = 8;
            protocolLbl.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // seperator
            //
            seperator.AutoSize = true;
            seperator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            seperator.Location = new System.Drawing.Point(4, 193);
            seperator.MaximumSize = new System.Drawing.Size(425, 1);
            seperator.MinimumSize = new System.Drawing.Size(425, 1);
            seperator.Name = "seperator";
            seperator.Size = new System.Drawing.Size(425, 1);
            seperator.TabIndex = 9;
            // 
            // close button
            //
            closeBtn.Location = new System.Drawing.Point(245, 219);
            closeBtn.Name = "closeBtn";
            closeBtn.Size = new System.Drawing.Size(75, 23);
            closeBtn.TabIndex = 10;
            closeBtn.Text = "Close";
            closeBtn.UseVisualStyleBackColor = true;
            closeBtn.Click += new System.EventHandler(this.closeBtn_Click);

            // 
            // wait label
            //
            waitingTxt.AutoSize = true;
            waitingTxt.Location = new System.Drawing.Point(129, 154);
            waitingTxt.Name = "waitingTxt";
            waitingTxt.Size = new System.Drawing.Size(143, 13);
            waitingTxt.TabIndex = 11;
            waitingTxt.Hide();
            this.waitingTxt.Text = mgr.GetString("WAITING_TO_CONNECT");

            // 
            // EditSettings
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(431, 262);
            Controls.Add(waitingTxt);
            Controls.Add(closeBtn);
            Controls.Add(seperator);
            Controls.Add(protocolLbl);
            Controls.Add(portTxt);
            Controls.Add(hostNameTxt);
            Controls.Add(protocol);
            Controls.Add(portNum);
            Controls.Add(hostName);
            Controls.Add(saveBtn);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Icon = PasswordManagerTrayApp.Properties.Resources.SystemTrayApp;
            Name = "EditSettings";
            ShowInTaskbar = false;
            ResumeLayout(false);
            PerformLayout();

        }
        
        private void portTxt_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Letters and other non-control characters are always swallowed; control keys such as
            // Backspace fall through to normal TextBox handling.
            if (Char.IsDigit(e.KeyChar) || Char.IsLetter(e.KeyChar) || Char.IsControl(e.KeyChar))
            {
                // Inserts the digit manually at the caret or over the selection when the text is
                // shorter than five. For example "844" plus '3' gives "8443". At five characters
                // the key is left unhandled, and MaxLength limits it.
                if (Char.IsDigit(e.KeyChar) && portTxt.Text.Length < 5)
                {
                    e.Handled = true;
                    portTxt.SelectedText = e.KeyChar.ToString();
                }
                else if (Char.IsLetter(e.KeyChar))
                    e.Handled = true;

            }
            else
                e.Handled = true;

        }

    }

    /// <summary>
    /// Validator Class for SSL over HTTPS protocol.
    /// </summary>
    public static class SSLValidator
    {
        private static bool OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a server certificate only when chain, name and availability checks all
            // report no errors.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Validates and overrides the security protocol.
        /// </summary>
        public static void OverrideValidation()
        {
            // These ServicePointManager settings are process-wide, so they apply to every later
            // request from this application, not just the next one.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(OnValidateCertificate);
            System.Net.ServicePointManager.Expect100Continue = true;
            // Allows TLS 1.0, 1.1 and 1.2 for HTTPS connections.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls |
                                    System.Net.SecurityProtocolType.Tls11 |
                                    System.Net.SecurityProtocolType.Tls12;
        }
    }
}
