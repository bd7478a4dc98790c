using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using SQLiteManager;
using Xunit;

namespace PasswordManagerTrayApp.Tests
{
    public class EditSettingsTests
    {
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Fills in Edit settings, presses Save and waits for the save to end, answering every
        /// message box it shows with answer. Gives the messages' texts in the order shown.
        /// </summary>
        private static List<string> Save(string host, int port, DialogResult answer)
        {
            // Only the answerer thread fills this list, and it is read only after Join, so the
            // texts stay in the order the boxes appeared.
            List<string> messages = new List<string>();
            // This is the answerer's stop flag; it is cleared only once the form has been
            // disposed.
            bool saving = true;
            // Mono's message box keeps its text in this field.
            FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            // The answerer polls every 100 ms for a shown message box, records its text, then ends
            // the box's modal loop with answer.
            Thread answerer = new Thread(() =>
            {
                while (saving)
                {
                    try
                    {
                        // MessageBoxForm is not public, so it is matched by its type name; a box
                        // that is not visible is not read.
                        Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
                        if (box != null)
                        {
                            messages.Add((string)text.GetValue(box));
                            // Setting DialogResult on a modal form ends its ShowDialog with that
                            // result. Invoke runs the change on the box's own thread.
                            box.Invoke((MethodInvoker)(() => box.DialogResult = answer));
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // The forms changed while they were read; look again.
                    }
                    Thread.Sleep(100);
                }
            });
            answerer.Start();
            bool changedOnAnotherThread = false;

            using (EditSettings settings = new EditSettings())
            {
                settings.Show();
                // Mono's message box disables and enables the whole form from the thread that
                // shows it. The Save button's own disable, with the form enabled, must come on the
                // form's thread.
                settings.Controls["saveBtn"].EnabledChanged += (s, a) => changedOnAnotherThread |= settings.Enabled && !((Control)s).Enabled && ((Control)s).InvokeRequired;
                // The controls are found by name among the form's direct children, so renaming
                // hostNameTxt, portTxt, saveBtn or waitingTxt breaks these tests.
                settings.Controls["hostNameTxt"].Text = host;
                settings.Controls["portTxt"].Text = port.ToString();
                ((Button)settings.Controls["saveBtn"]).PerformClick();
                DateTime end = DateTime.Now.AddSeconds(30);
                // DoEvents lets queued Invoke calls reach the form. For example, a save that ends
                // in 2 s leaves after about 40 rounds of 50 ms; a hung save gives up after 30 s.
                while (settings.Controls["waitingTxt"].Visible && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
            }
            // The flag is cleared after the using block, so the answerer keeps looking until the
            // form is gone. Join makes sure the list no longer changes when it is returned.
            saving = false;
            answerer.Join();
            Assert.False(changedOnAnotherThread);
            return messages;
        }

        [Fact]
        public void EmptyHost_SaysInvalidDetails_SavesNothing()
        {
            Agent.Install(null);

            List<string> messages = Save("", 8444, DialogResult.OK);

            Assert.Equal(new[] { "Enter the host name and the port." }, messages);
            // Edit settings rejects the empty host before storing anything. GetProductDetails
            // gives an empty dictionary, not null, because the tables exist.
            Assert.Empty(SQLiteDataBase.GetProductDetails());
        }

        [Fact]
        public void NoKeyStored_SavesTheDetails_RestartsTheService()
        {
            Agent.Install(null, Agent.ServiceName);

            // Nothing listens on this port, yet the test expects success. With no key stored, the
            // save makes no server call.
            List<string> messages = Save("127.0.0.1", FreePort(), DialogResult.OK);

            Assert.Equal(new[] { "The server details are updated." }, messages);
            Assert.Equal("127.0.0.1", SQLiteDataBase.GetProductDetails()["HOST"]);
            Assert.Equal(ServiceControllerStatus.Running, new ServiceController(Agent.ServiceName).Status);
        }

        [Fact]
        public void KeyAccepted_SavesTheDetailsAndThePolicyFlags()
        {
            Agent.Install("agent-key", Agent.ServiceName);
            // This flag is set to Y first so the test can see the server's false answer turn it to
            // N.
            SQLiteDataBase.PutPwdEnabledAttrib("BREACHED_PWD_ENABLED", "Y");
            int port = FreePort();
            // The server knows this machine's name with the same key, so both posted key hashes
            // match and it answers with its policy flags.
            ProductServer.Server server = new ProductServer.Server(port, true, false, new Dictionary<string, string> { { Dns.GetHostName(), "agent-key" } });
            server.Start();
            try
            {
                List<string> messages = Save("127.0.0.1", port, DialogResult.OK);

                Assert.Equal(new[] { "The server details are updated." }, messages);
                Assert.Equal(port.ToString(), SQLiteDataBase.GetProductDetails()["PORT"]);
                Dictionary<string, string> policy = new SQLiteDataBase().ExecuteQuery("select * from ADSPasswordPolicy");
                Assert.Equal("Y", policy["IS_PWDPOL_ENABLED"]);
                Assert.Equal("N", policy["BREACHED_PWD_ENABLED"]);
                Assert.Equal("agent-key", SQLiteDataBase.GetEncryptedKey());
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void KeyMismatch_AnsweredOK_ClearsTheKey_RemovesTheAgent_SavesTheDetails()
        {
            Agent.Install("agent-key", Agent.ServiceName);
            int port = FreePort();
            // The server holds another key for this machine, so the hashes differ and the first
            // answer is "key mismatch".
            Dictionary<string, string> agents = new Dictionary<string, string> { { Dns.GetHostName(), "another-key" } };
            ProductServer.Server server = new ProductServer.Server(port, true, true, agents);
            server.Start();
            try
            {
                List<string> messages = Save("127.0.0.1", port, DialogResult.OK);

                Assert.Equal(new[] { "The server does not know this agent's key. Press OK to remove the agent from the server, clear its key and save the new server details.", "The server details are updated." }, messages);
                // After OK, the invalidate call matched the machine and removed it from this
                // shared dictionary. The stored key then reads back as the text "NULL".
                Assert.Empty(agents);
                Assert.Equal("NULL", SQLiteDataBase.GetEncryptedKey());
                Assert.Equal(port.ToString(), SQLiteDataBase.GetProductDetails()["PORT"]);
                Assert.Equal(ServiceControllerStatus.Running, new ServiceController(Agent.ServiceName).Status);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ServerUnreachable_SaysExceptionOccured_SavesNothing()
        {
            Agent.Install("agent-key", Agent.ServiceName);

            // With a key stored, the save calls the server. Nothing listens there, so it fails
            // before storing anything, and the service stays Stopped as installed.
            List<string> messages = Save("127.0.0.1", FreePort(), DialogResult.OK);

            Assert.Equal(new[] { "The server could not be reached or refused the request. The details are not saved." }, messages);
            Assert.Empty(SQLiteDataBase.GetProductDetails());
            Assert.Equal(ServiceControllerStatus.Stopped, new ServiceController(Agent.ServiceName).Status);
        }

        [Fact]
        public void PortBox_TakesDigitsOnly()
        {
            using (EditSettings settings = new EditSettings())
            {
                TextBox portTxt = (TextBox)settings.Controls["portTxt"];
                // OnKeyPress is protected. Calling it raises KeyPress, so the form's handler can
                // mark a rejected character as Handled. Only unhandled characters are appended, as
                // typing would do: "8a4-4x4" keeps 8, 4, 4, 4.
                MethodInfo onKeyPress = typeof(TextBox).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (char typed in "8a4-4x4")
                {
                    KeyPressEventArgs press = new KeyPressEventArgs(typed);
                    onKeyPress.Invoke(portTxt, new object[] { press });
                    if (!press.Handled)
                        portTxt.AppendText(typed.ToString());
                }

                Assert.Equal("8444", portTxt.Text);
            }
        }
    }
}
