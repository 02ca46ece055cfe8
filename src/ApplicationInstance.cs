/*
 * Holds the settings that Run reads to choose the mutex and pipe name and to decide what a later
 * instance does: forward Message to the primary or open its own main form.
 */
namespace ApplicationServices
{
    public sealed class ApplicationInstance
    {
        /// <summary>
        /// Name of the system-wide mutex; instances must use the same value to detect each other.
        /// </summary>
        private string mutexName;

        private string name;

        private int versionNumber;

        private bool invokePrimaryInstance;

        /// <summary>
        /// Payload sent to the primary when this process is not primary and InvokePrimaryInstance
        /// is true; ignored otherwise.
        /// </summary>
        private object message;

        /// <summary>
        /// Chooses which of the two pipe-name formats Run uses.
        /// </summary>
        private bool isBackgroundInstance;

        public string MutexName
        {
            get
            {
                return this.mutexName;
            }
            set
            {
                this.mutexName = value;
            }
        }

        public string ApplicationShortName
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public int ApplicationMajorVersionNumber
        {
            get
            {
                return this.versionNumber;
            }
            set
            {
                this.versionNumber = value;
            }
        }

        public bool InvokePrimaryInstance
        {
            get
            {
                return this.invokePrimaryInstance;
            }
            set
            {
                this.invokePrimaryInstance = value;
            }
        }

        public object Message
        {
            get
            {
                return this.message;
            }
            set
            {
                this.message = value;
            }
        }

        public bool IsBackgroundInstance
        {
            get
            {
                return this.isBackgroundInstance;
            }
            set
            {
                this.isBackgroundInstance = value;
            }
        }

        public ApplicationInstance()
        {
            // Default: a later instance forwards Message and leaves Run without opening a form;
            // set false to let it open one as a non-primary instance.
            this.InvokePrimaryInstance = true;
        }
    }
}
