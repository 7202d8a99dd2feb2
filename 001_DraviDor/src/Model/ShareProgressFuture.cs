/*
 * Saves a zip package to a file on a background thread and reports it through bindable properties.
 * The constructor records the creating thread's dispatcher and starts the save at once. Each
 * written entry updates Progress through that dispatcher, and when the worker ends, Error is
 * filled before Completed is set.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using Ionic.Zip;

namespace DraviDor.Model
{
    public class ShareProgressFuture : INotifyPropertyChanged
    {
        public bool Completed { get { return completed; } set { completed = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Completed")); } }
        public double Progress { get { return progress; } set { progress = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Progress")); } }
        /// <summary>
        /// Why the save failed, set before Completed; null when the package was saved.
        /// </summary>
        public Exception Error { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private ZipFile zipFile;
        private String shareFileName;
        private Dispatcher dispatcher;
        private bool completed;
        private double progress;

        public ShareProgressFuture(ZipFile zipFile, String shareFileName)
        {
            this.zipFile = zipFile;
            this.shareFileName = shareFileName;

            // Captured on the constructing thread because the progress handler runs on the worker
            // thread and must route property changes back through this dispatcher.
            dispatcher = Dispatcher.CurrentDispatcher;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork) ;
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted) ;
            worker.RunWorkerAsync();
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Error = e.Error;
            Completed = true;
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Subscribed on the worker just before the blocking Save, so progress events fire on
            // the worker thread while entries are written.
            zipFile.SaveProgress += new EventHandler<SaveProgressEventArgs>(zipFile_SaveProgress);
            zipFile.Save(shareFileName);
        }

        void zipFile_SaveProgress(object sender, SaveProgressEventArgs e)
        {
            if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
            {

                // Fraction of entries written so far, for example 3 of 12 entries gives 0.25.
                double p = (double)e.EntriesSaved / e.EntriesTotal;
                // Invoke blocks the worker until the dispatcher thread has applied the value.
                dispatcher.Invoke(new Action(() => Progress = p));
            }
        }
    }
}
