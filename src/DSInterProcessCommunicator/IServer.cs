/*
 * A server raises this event once for each message a client sends to it.
 */
using System;

namespace DSInterProcessCommunicator
{
    public interface IServer
    {
        event EventHandler<MessageReceivedEventArgs> ClientMessageReceived;
    }
}
