/*
 * These tests drive the tray context menu by item index, where 1 is start and 2 is stop for the
 * service named Agent.ServiceName. Each test reads the result back through a new
 * ServiceController. Every service test first sets up the agent with Agent.Install before it
 * builds a menu. The last test sends two messages to MSMQHandler's queue path and checks that
 * purgeQueue leaves nothing to peek.
 */
using System;
using System.Messaging;
using System.ServiceProcess;
using System.Windows.Forms;
using Xunit;

namespace PasswordManagerTrayApp.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// ServiceController caches Status after the first read, so a new controller on each call
        /// gives the current state.
        /// </summary>
        private static ServiceControllerStatus AgentStatus()
        {
            return new ServiceController(Agent.ServiceName).Status;
        }

        [Fact]
        public void StartService_StartsTheStoppedAgent()
        {
            Agent.Install(null, Agent.ServiceName, "MSMQ");
            ContextMenuStrip menu = new ContextMenus().Create();
            // After an install given "MSMQ", both service items are enabled, whereas StartTests
            // shows them disabled after Agent.Install(null).
            Assert.True(menu.Items[1].Enabled);
            Assert.True(menu.Items[2].Enabled);

            menu.Items[1].PerformClick();

            Assert.Equal(ServiceControllerStatus.Running, AgentStatus());
        }

        [Fact]
        public void StartService_DoesNotStartWithoutMSMQ()
        {
            // The only difference from the test above is the missing "MSMQ" argument, and here the
            // start click leaves the service Stopped.
            Agent.Install(null, Agent.ServiceName);

            new ContextMenus().Create().Items[1].PerformClick();

            Assert.Equal(ServiceControllerStatus.Stopped, AgentStatus());
        }

        [Fact]
        public void StopService_StopsTheAgent()
        {
            Agent.Install(null, Agent.ServiceName, "MSMQ");
            new ServiceController(Agent.ServiceName).Start();

            new ContextMenus().Create().Items[2].PerformClick();

            Assert.Equal(ServiceControllerStatus.Stopped, AgentStatus());
        }

        [Fact]
        public void PurgeQueue_EmptiesTheAgentsQueue()
        {
            MessageQueue queue = new MessageQueue(MSMQHandler.MSMQHandler.QueuePath);
            queue.Send("first");
            queue.Send("second");

            MSMQHandler.MSMQHandler.purgeQueue();

            // Peek with a one-second timeout throws MessageQueueException when no message arrives,
            // so the throw shows the queue is empty.
            Assert.Throws<MessageQueueException>(() => queue.Peek(TimeSpan.FromSeconds(1)));
        }
    }
}
