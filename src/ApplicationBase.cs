/*
 * Lets one process of an application act as primary. Run takes a named mutex: the process that
 * gets it starts an inter-process server and raises CreateMainFormNotification. A later process
 * connects as a client and either forwards ApplicationInstance.Message to the primary or raises
 * the same notification as a non-primary instance. Messages that reach the primary's server are
 * raised again through InstanceMsgReceivedNotification. All state is static, so the server and the
 * client are each created at most once per process, and handlers must be attached before Run.
 */
using DSInterProcessCommunicator;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ApplicationServices
{
    public abstract class ApplicationBase
    {
        /// <summary>
        /// Created only in a non-primary process by CreateClient; SendMessage does nothing while it
        /// is null.
        /// </summary>
        private static IClient client;

        /// <summary>
        /// Created only in the primary process; its ClientMessageReceived event feeds
        /// OnClientMessageReceived.
        /// </summary>
        private static IServer server;

        private static EventHandler<EventArgs> createMainFormNotification;

        private static EventHandler<MessageReceivedEventArgs> instanceMsgReceivedNotification;

        /// <summary>
        /// Set true when this process gets the mutex and false when a later instance opens its own
        /// form; left unchanged when the message is forwarded instead.
        /// </summary>
        protected static bool IsPrimaryInstance;

        public static event EventHandler<EventArgs> CreateMainFormNotification
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Lock-free subscribe: read the current delegate, build the combined one and
                // publish it only if no other thread changed the field meanwhile; otherwise retry
                // with the newer value so no concurrent subscription is lost.
                EventHandler<EventArgs> current = ApplicationBase.createMainFormNotification;
                EventHandler<EventArgs> eventHandler;
                do
                {
                    eventHandler = current;
                    EventHandler<EventArgs> value2 = (EventHandler<EventArgs>)Delegate.Combine(eventHandler, value);
                    current = Interlocked.CompareExchange<EventHandler<EventArgs>>(ref ApplicationBase.createMainFormNotification, value2, eventHandler);
                }
                while (current != eventHandler);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                // Same compare-and-retry loop as add, using Delegate.Remove; removing a handler
                // that is not attached leaves the list unchanged.
                EventHandler<EventArgs> current = ApplicationBase.createMainFormNotification;
                EventHandler<EventArgs> eventHandler;
                do
                {
                    eventHandler = current;
                    EventHandler<EventArgs> value2 = (EventHandler<EventArgs>)Delegate.Remove(eventHandler, value);
                    current = Interlocked.CompareExchange<EventHandler<EventArgs>>(ref ApplicationBase.createMainFormNotification, value2, eventHandler);
                }
                while (current != eventHandler);
            }
        }

        public static event EventHandler<MessageReceivedEventArgs> InstanceMsgReceivedNotification
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Same retry loop as the other event, so handlers added from several threads at
                // once are all kept.
                EventHandler<MessageReceivedEventArgs> current = ApplicationBase.instanceMsgReceivedNotification;
                EventHandler<MessageReceivedEventArgs> eventHandler;
                do
                {
                    eventHandler = current;
                    EventHandler<MessageReceivedEventArgs> value2 = (EventHandler<MessageReceivedEventArgs>)Delegate.Combine(eventHandler, value);
                    current = Interlocked.CompareExchange<EventHandler<MessageReceivedEventArgs>>(ref ApplicationBase.instanceMsgReceivedNotification, value2, eventHandler);
                }
                while (current != eventHandler);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                EventHandler<MessageReceivedEventArgs> current = ApplicationBase.instanceMsgReceivedNotification;
                EventHandler<MessageReceivedEventArgs> eventHandler;
                do
                {
                    eventHandler = current;
                    EventHandler<MessageReceivedEventArgs> value2 = (EventHandler<MessageReceivedEventArgs>)Delegate.Remove(eventHandler, value);
                    current = Interlocked.CompareExchange<EventHandler<MessageReceivedEventArgs>>(ref ApplicationBase.instanceMsgReceivedNotification, value2, eventHandler);
                }
                while (current != eventHandler);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static void Run(ApplicationInstance applicationInstance)
        {
            // The pipe name depends only on the short name, major version and background flag, so
            // the primary and a later instance must be configured alike to reach each other.
            string serverName = ApplicationBase.CreatePipeServerName(applicationInstance);
            // Initial ownership is granted only when this call creates the mutex; if another
            // process already holds it, WaitOne below decides. A null MutexName gives an unnamed
            // mutex that no other process can see.
            using (Mutex mutex = new Mutex(true, applicationInstance.MutexName))
            {
                // A zero timeout tests without waiting; ownership lasts only until the using block
                // ends.
                if (mutex.WaitOne(TimeSpan.Zero, true))
                {
                    ApplicationBase.IsPrimaryInstance = true;
                    ApplicationBase.CreateServer(serverName);
                    // Invoked without a null check, so a handler must already be attached to
                    // CreateMainFormNotification.
                    ApplicationBase.createMainFormNotification(null, EventArgs.Empty);
                }
                else
                {
                    // Later instance: connect to the primary's server under the same derived name.
                    ApplicationBase.CreateClient(serverName);
                    if (applicationInstance.InvokePrimaryInstance)
                    {
                        // Forward the payload; this process raises no main-form notification, and
                        // Run then returns.
                        ApplicationBase.SendMessage(applicationInstance.Message);
                    }
                    else
                    {
                        ApplicationBase.IsPrimaryInstance = false;
                        ApplicationBase.createMainFormNotification(null, EventArgs.Empty);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string CreatePipeServerName(ApplicationInstance applicationInstance)
        {
            string result;
            if (applicationInstance.IsBackgroundInstance)
            {
                // Background and foreground instances use different format strings, so they get
                // separate pipe names and do not exchange messages. Each format takes the short
                // name as argument 0 and the major version as argument 1, formatted with the
                // invariant culture so local culture settings cannot change the name.
                result = string.Format(CultureInfo.InvariantCulture, StringTable.GetString(0), new object[]
                {
                    applicationInstance.ApplicationShortName,
                    applicationInstance.ApplicationMajorVersionNumber
                });
            }
            else
            {
                result = string.Format(CultureInfo.InvariantCulture, StringTable.GetString(58), new object[]
                {
                    applicationInstance.ApplicationShortName,
                    applicationInstance.ApplicationMajorVersionNumber
                });
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CreateServer(string serverName)
        {
            if (ApplicationBase.server == null)
            {
                // Only the first call creates the server and subscribes to it; later calls reuse
                // it, so the handler is never attached twice.
                ApplicationBase.server = Factory.Instance.CreateServer(serverName);
                ApplicationBase.server.ClientMessageReceived += new EventHandler<MessageReceivedEventArgs>(ApplicationBase.OnClientMessageReceived);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnClientMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Copies only the message into new arguments and raises with a null sender, so
            // subscribers never receive the server object.
            ApplicationBase.OnInstanceMessageReceivedNotification(new MessageReceivedEventArgs(e.Message));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnInstanceMessageReceivedNotification(MessageReceivedEventArgs e)
        {
            // Reading the field once means it cannot become null between the check and the call.
            EventHandler<MessageReceivedEventArgs> eventHandler = ApplicationBase.instanceMsgReceivedNotification;
            if (eventHandler != null)
            {
                eventHandler(null, e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CreateClient(string serverName)
        {
            if (ApplicationBase.client == null)
            {
                // Created once; later calls keep the first client even if they pass a different
                // name.
                ApplicationBase.client = Factory.Instance.CreateClient(serverName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SendMessage(object message)
        {
            // Does nothing when no client exists, as in the primary process.
            if (ApplicationBase.client != null)
            {
                ApplicationBase.client.SendMessageToServer(message);
            }
        }

        /// <summary>
        /// Protected, so only subclasses can be created; every other member is static.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ApplicationBase()
        {
        }
    }
}
