using System;
using System.IO;
using System.Messaging;
using System.ServiceProcess;
using SQLiteManager;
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
        /// Makes a new working folder with details.s3db set up as the installer stand-in does,
        /// the key stored when one is given, the given services registered and the agent's queue
        /// made.
        /// </summary>
        public static string Install(string key, params string[] services)
        {
            string folder = Path.Combine(Path.GetTempPath(), "pmta-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            SQLiteDataBase db = new SQLiteDataBase();
            db.Initialize();
            db.PopulateDefaultTableValues();
            db.AddInstallDir(folder + Path.DirectorySeparatorChar);
            if (key != null)
                SQLiteDataBase.PutEncryptedKey(key, "hmacsha1");
            foreach (string service in services)
                ServiceController.Install(service);
            // RabbitMQ declares the agent's queue on its first read.
            try
            {
                new MessageQueue(MSMQHandler.MSMQHandler.QueuePath).Peek(TimeSpan.Zero);
            }
            catch (MessageQueueException)
            {
            }
            return folder;
        }
    }
}
