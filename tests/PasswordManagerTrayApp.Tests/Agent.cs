using System;
using System.IO;
using System.ServiceProcess;
using Xunit;

// Every test works in a working folder of its own (details.s3db, services.txt), so none runs
// beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PasswordManagerTrayApp.Tests
{
    static class Agent
    {
        public const string ServiceName = "WelreRel - Password Sync Agent";

        /// <summary>
        /// Makes a new working folder set up by the installer stand-in, with the key when one is
        /// given, and registers the given services.
        /// </summary>
        public static string Install(string key, params string[] services)
        {
            string folder = Path.Combine(Path.GetTempPath(), "pmta-" + Guid.NewGuid().ToString("N"));
            AgentInstaller.Program.Install(folder, key);
            foreach (string service in services)
                ServiceController.Install(service);
            return folder;
        }
    }
}
