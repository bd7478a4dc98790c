/*
 * These tests build a Status form and join the Text of its controls to check which server details
 * it shows. The details are first saved through SQLiteDataBase.RefreshDB or cleared with ClearDB.
 */
using System.Linq;
using System.Windows.Forms;
using SQLiteManager;
using Xunit;

namespace PasswordManagerTrayApp.Tests
{
    public class StatusTests
    {
        private static string Shown()
        {
            using (Status status = new Status())
            {
                // Only direct child controls are read. Their texts are joined with newlines so
                // that Contains can match any single label.
                return string.Join("\n", status.Controls.Cast<Control>().Select(c => c.Text));
            }
        }

        [Fact]
        public void Status_ShowsTheSavedServer()
        {
            Agent.Install(null);
            new SQLiteDataBase().RefreshDB("server.example", "8443", "HTTPS");

            string shown = Shown();

            Assert.Contains("Protocol: HTTPS", shown);
            Assert.Contains("Host name: server.example", shown);
            Assert.Contains("Port: 8443", shown);
        }

        [Fact]
        public void Status_SaysSoWhenNothingIsSaved()
        {
            Agent.Install(null);
            // The same message is expected on a fresh install and again after ClearDB.
            Assert.Contains("No server details are saved yet.", Shown());

            new SQLiteDataBase().ClearDB();
            Assert.Contains("No server details are saved yet.", Shown());
        }
    }
}
