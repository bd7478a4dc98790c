/*
 * These tests check start-up behaviour: the five menu items and their order, and that a second
 * process exits at once with code 0 while this process has called SingletonHandler.Run. They also
 * check that the Exit item ends a running message loop. The last test checks that the loggers
 * append to files in the folder that Agent.Install returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PasswordManagerTrayApp.Tests
{
    public class StartTests
    {
        [Fact]
        public void Menu_HoldsEveryItemInOrder_ServiceItemsDisabledWhenServiceIsUnknown()
        {
            Agent.Install(null);
            ContextMenuStrip menu = new ContextMenus().Create();

            // The indexes are 0 for edit, 1 for start, 2 for stop, 3 for status and 4 for exit.
            // The other tests click items by these indexes.
            Assert.Equal(new[] { "Edit settings", "Start service", "Stop service", "Server status", "Exit" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
            // After Agent.Install(null) with no service name, both service items start disabled.
            Assert.False(menu.Items[1].Enabled);
            Assert.False(menu.Items[2].Enabled);
        }

        [Fact]
        public void SecondCopy_EndsAtOnce()
        {
            string folder = Agent.Install(null);
            // This test process takes the place of the copy that runs first.
            Assert.True(SingletonHandler.Run());

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PasswordManagerTrayApp.exe");
            // The built exe is launched through mono, with the install folder as its working
            // directory.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\"") { WorkingDirectory = folder, UseShellExecute = false };
            using (Process second = Process.Start(start))
            {
                // The test waits up to 20 seconds. A copy still running after that is killed so it
                // does not outlive the test, and the assert then fails.
                bool ended = second.WaitForExit(20000);
                if (!ended)
                    second.Kill();
                Assert.True(ended);
                Assert.Equal(0, second.ExitCode);
            }
        }

        [Fact]
        public void Exit_EndsTheProgramsMessageLoop()
        {
            Agent.Install(null);
            // The form and its message loop run on their own thread, so the test can bound its
            // wait with Join. Shown fires once the loop is running, so the click happens inside
            // the loop.
            Thread program = new Thread(() =>
            {
                using (Form main = new Form())
                {
                    ToolStripItem exit = new ContextMenus().Create().Items[4];
                    main.Shown += (sender, e) => exit.PerformClick();
                    Application.Run(main);
                }
            });
            program.Start();

            // Join returns false after 20 seconds if Exit did not end Application.Run.
            Assert.True(program.Join(20000));
        }

        [Fact]
        public void Logs_AppendToInstallDir()
        {
            string folder = Agent.Install(null);

            ContextMenus.Logger_Error("first");
            EditSettings.Logger_Error("second");
            EditSettings.Logger_Level_Info("info");

            // Errors from ContextMenus and EditSettings share one file, one line each in call
            // order, while info goes to a separate file.
            string[] errors = File.ReadAllLines(Path.Combine(folder, "PwdManagerApp_Error.log"));
            Assert.Equal(2, errors.Length);
            Assert.EndsWith("first", errors[0]);
            Assert.EndsWith("second", errors[1]);
            Assert.EndsWith("info", File.ReadAllText(Path.Combine(folder, "PwdManagerApp_Info.log")).Trim());
        }
    }
}
