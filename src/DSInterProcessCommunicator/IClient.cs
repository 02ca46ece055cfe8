/*
 * Sends one object to the server whose name the client was created with.
 */
namespace DSInterProcessCommunicator
{
    public interface IClient
    {
        void SendMessageToServer(object message);
    }
}
