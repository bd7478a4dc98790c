// Stand-in for the agent's installer, which is not part of this code. In the given folder it
// creates details.s3db through the real SQLiteDataBase calls, stores the agent's key when one is
// given, registers the agent's service (stopped) and MSMQ with the service-manager stand-in and
// creates the agent's message queue.
// Usage: mono AgentInstaller.exe <folder> [key]
using System;
using System.IO;
using System.Messaging;
using System.ServiceProcess;
using SQLiteManager;

namespace AgentInstaller
{
    public static class Program
    {
        static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args[0]);
            Install(folder, args.Length > 1 ? args[1] : null);
            ServiceController.Install("WelreRel - Password Sync Agent");
            ServiceController.Install("MSMQ");
            Console.WriteLine("Agent installed in " + folder);
            // The RabbitMQ connection's threads would keep the process alive.
            Environment.Exit(0);
        }

        /// <summary>
        /// Makes folder the working folder, sets up details.s3db there with the key when one is
        /// given, and creates the agent's queue.
        /// </summary>
        public static void Install(string folder, string key)
        {
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;

            SQLiteDataBase db = new SQLiteDataBase();
            db.Initialize();
            db.PopulateDefaultTableValues();
            // INSTALL_DIR must end in a separator, so that the logs land in the folder.
            db.AddInstallDir(folder + Path.DirectorySeparatorChar);
            if (key != null)
                SQLiteDataBase.PutEncryptedKey(key, "hmacsha1");

            if (!MessageQueue.Exists(MSMQHandler.MSMQHandler.QueuePath))
                MessageQueue.Create(MSMQHandler.MSMQHandler.QueuePath);
            // Mono's Create stays in this process; RabbitMQ declares the queue on its first read.
            // It does not outlive a restart of RabbitMQ, so run the installer again after one.
            try
            {
                new MessageQueue(MSMQHandler.MSMQHandler.QueuePath).Peek(TimeSpan.Zero);
            }
            catch (MessageQueueException)
            {
                // Empty: the queue now exists.
            }
        }
    }
}
