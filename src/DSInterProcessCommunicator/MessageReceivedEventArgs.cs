/*
 * Carries one received message, read-only after construction. The value is null when the client
 * sent null.
 */
using System;

namespace DSInterProcessCommunicator
{
    public class MessageReceivedEventArgs : EventArgs
    {
        private object message;

        public object Message
        {
            get
            {
                return this.message;
            }
        }

        public MessageReceivedEventArgs(object message)
        {
            this.message = message;
        }
    }
}
