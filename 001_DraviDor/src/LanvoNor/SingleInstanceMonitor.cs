using System;

namespace LanvoNor
{
    /// <summary>
    /// A class that works with an internal name we pass in to ensure the app
    /// is not already running.
    /// </summary>
    public class SingleInstanceMonitor
    {
        private System.Threading.Mutex singleInstanceMutex;

        private bool isAlreadyRunning;
        public bool IsAlreadyRunning { get { return this.isAlreadyRunning; } }

        private string appSpecificId;

        public SingleInstanceMonitor(string appSpecificId)
        {

            if (String.IsNullOrEmpty(appSpecificId))
            {
                throw new ArgumentNullException("appSpecificId");
            }

            this.appSpecificId = appSpecificId;

            // determine if this is the single instance running
            bool instanceCreated;
            // The named mutex is held for the life of this object; instanceCreated is false when
            // another process already owns that name.
            this.singleInstanceMutex = new System.Threading.Mutex(true, appSpecificId, out instanceCreated);

            this.isAlreadyRunning = !instanceCreated;
        }
    }
}
