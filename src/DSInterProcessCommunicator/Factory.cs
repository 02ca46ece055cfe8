/*
 * Single shared factory that pairs a server and a client over named pipes by the same name. A
 * server starts listening as soon as it is made, while a client only keeps the name.
 */
namespace DSInterProcessCommunicator
{
    public sealed class Factory
    {
        private static Factory instance = new Factory();

        public static Factory Instance
        {
            get
            {
                return Factory.instance;
            }
        }

        public IServer CreateServer(string serverName)
        {
            return new PipeServer(serverName);
        }

        public IClient CreateClient(string serverName)
        {
            return new PipeClient(serverName);
        }

        private Factory()
        {
        }
    }
}
