/*
 * Checks the pipe pair end to end with a real server and client under a shared name. Received
 * messages pass from the listener thread to the test thread through a blocking collection.
 */
using DSInterProcessCommunicator;
using System;
using System.Collections.Concurrent;
using Xunit;

namespace ApplicationServices.Tests
{
    public class PipeTests
    {
        [Fact]
        public void MessageArrivesWithItsTypeAndNullAsNull()
        {
            BlockingCollection<MessageReceivedEventArgs> received = new BlockingCollection<MessageReceivedEventArgs>();
            // The server is already listening when this returns. The handler is attached before
            // anything is sent, so no message is dropped.
            IServer server = Factory.Instance.CreateServer("ApplicationServices.Tests");
            server.ClientMessageReceived += delegate (object sender, MessageReceivedEventArgs e)
            {
                received.Add(e);
            };
            IClient client = Factory.Instance.CreateClient("ApplicationServices.Tests");
            // Each send closes its connection before the next one starts, and the server reads
            // them one by one, so 42 is taken first and null second.
            client.SendMessageToServer(42);
            client.SendMessageToServer(null);
            MessageReceivedEventArgs message;
            Assert.True(received.TryTake(out message, 10000));
            // The type name brought 42 back as a boxed Int32, so it equals the int 42 rather than
            // a JSON element.
            Assert.Equal(42, message.Message);
            Assert.True(received.TryTake(out message, 10000));
            Assert.Null(message.Message);
        }

        [Fact]
        public void SendingTimesOutWhenNoServerListens()
        {
            IClient client = Factory.Instance.CreateClient("ApplicationServices.Tests.None");
            Assert.Throws<TimeoutException>(delegate
            {
                // No server uses this name, so Connect gives up after its five-second timeout.
                client.SendMessageToServer(null);
            });
        }
    }
}
