/*
 * Receives messages on a background thread that serves one pipe connection at a time. For each
 * connection it rebuilds the message from its type name and JSON text and raises
 * ClientMessageReceived with it on that same thread. The handler runs before the next connection
 * is read, so messages are delivered one after another in the order their connections were served.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Threading;

namespace DSInterProcessCommunicator
{
    internal sealed class PipeServer : IServer
    {
        private string serverName;

        public event EventHandler<MessageReceivedEventArgs> ClientMessageReceived;

        public PipeServer(string serverName)
        {
            this.serverName = serverName;
            // A background thread does not keep the process alive, so the endless loop ends with
            // the process. Listening begins before the caller can attach a handler, and a message
            // read while no handler is attached is dropped.
            Thread thread = new Thread(new ThreadStart(this.Listen));
            thread.IsBackground = true;
            thread.Start();
        }

        // The next pipe is open before the last one closes, so that a client that comes in between is not lost.
        private void Listen()
        {
            NamedPipeServerStream pipe = new NamedPipeServerStream(this.serverName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
            while (true)
            {
                pipe.WaitForConnection();
                NamedPipeServerStream next = new NamedPipeServerStream(this.serverName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
                using (BinaryReader reader = new BinaryReader(pipe))
                {
                    // The second argument makes an unknown type name throw instead of giving null.
                    Type type = Type.GetType(reader.ReadString(), true);
                    object message = JsonSerializer.Deserialize(reader.ReadString(), type);
                    // Copied to a local so that a handler removed on another thread between the
                    // check and the call cannot leave a null to invoke.
                    EventHandler<MessageReceivedEventArgs> eventHandler = this.ClientMessageReceived;
                    if (eventHandler != null)
                    {
                        eventHandler(this, new MessageReceivedEventArgs(message));
                    }
                }
                // Disposing the reader has closed the served pipe, so the instance made before
                // reading takes its place.
                pipe = next;
            }
        }
    }
}
