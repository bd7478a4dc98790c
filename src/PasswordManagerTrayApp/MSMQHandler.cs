using System;
using System.Messaging;

namespace MSMQHandler
{
    /// <summary>
    /// The agent's message queue.
    /// </summary>
    class MSMQHandler
    {
        /// <summary>
        /// The agent's private queue on this machine.
        /// </summary>
        public const string QueuePath = @".\private$\PasswordSyncAgent";

        /// <summary>
        /// Drops every message waiting in the agent's queue.
        /// </summary>
        public static void purgeQueue()
        {
            // Under Mono, System.Messaging's RabbitMQ connection keeps threads that would keep
            // the program alive after Exit, so the purge runs in a domain of its own that is
            // unloaded, threads and all, afterwards.
            AppDomain domain = AppDomain.CreateDomain("purgeQueue", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(Purge);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void Purge()
        {
            new MessageQueue(QueuePath).Purge();
        }
    }
}
