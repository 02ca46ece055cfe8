/*
 * Sends each message over its own connection to a local named pipe. It writes the
 * assembly-qualified type name and then the JSON text, each as a length-prefixed string, and
 * PipeServer reads them back in that order.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;

namespace DSInterProcessCommunicator
{
    internal sealed class PipeClient : IClient
    {
        /// <summary>
        /// Milliseconds. With no server listening under the name, Connect throws TimeoutException
        /// after this wait, as PipeTests checks.
        /// </summary>
        private const int ConnectTimeout = 5000;

        private string serverName;

        public PipeClient(string serverName)
        {
            this.serverName = serverName;
        }

        // The server reads the type name first, so that the message comes back as an object of the same type.
        public void SendMessageToServer(object message)
        {
            // Null has no runtime type, so it is sent as object with the JSON "null", which the
            // server turns back into null. The value 42 is sent as System.Int32 with the text
            // "42".
            Type type = typeof(object);
            if (message != null)
            {
                type = message.GetType();
            }
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", this.serverName, PipeDirection.Out))
            {
                pipe.Connect(PipeClient.ConnectTimeout);
                using (BinaryWriter writer = new BinaryWriter(pipe))
                {
                    writer.Write(type.AssemblyQualifiedName);
                    writer.Write(JsonSerializer.Serialize(message, type));
                }
            }
        }
    }
}
