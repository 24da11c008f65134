/*
 * Saves a zip package to a file on a background worker and reports its progress through property
 * change notifications. The constructor starts the save at once, so callers subscribe to
 * PropertyChanged after the work has begun. Per-entry fractions are queued onto the dispatcher
 * captured at construction, and when Save ends the completion handler fills Error and then sets
 * Completed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Ionic.Zip;
using System.Windows.Threading;

namespace ICanAnimate2.Model
{
    public class ShareProgressFuture : INotifyPropertyChanged
    {
        private ZipFile zipFile;
        private String shareFileName;
        private Dispatcher dispatcher;  
        private bool completed = false;
        private double progress = 0;

        public ShareProgressFuture(ZipFile zipFile, String shareFileName)
        {
            this.zipFile = zipFile;
            this.shareFileName = shareFileName;

            // The Progress setters queued below run on the thread that constructs this object, not
            // on the worker thread.
            dispatcher = Dispatcher.CurrentDispatcher;

            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.DoWork += new DoWorkEventHandler(worker_DoWork);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);  
            // The save starts here; no further call is needed.
            bgWorker.RunWorkerAsync();

        }

        /// <summary>
        /// Runs after Save returns or throws; Error holds what Save threw.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Error = e.Error;
            Completed = true;
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The handler is attached before Save, so the events for every entry reach it.
            zipFile.SaveProgress += zipFile_SaveProgress;
            zipFile.Save(shareFileName);
        }

        private void zipFile_SaveProgress(object sender, SaveProgressEventArgs e)
        {
            // Only after-entry events change the fraction. For example, with 4 entries the third
            // write gives 3/4 = 0.75 and the last gives 1.0.
            if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
            {
                // This local shadows the field, so each queued lambda captures its own value.
                double progress = (double)e.EntriesSaved / (double)e.EntriesTotal;
                // Queued at one priority, updates arrive in order, and before Completed.
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { Progress =  progress; }));
            }
        }


        public bool Completed
        {
            get
            {
                return this.completed;
            }
            set
            {
                this.completed = value;
                // When there are no subscribers, the new value is stored but no event is raised.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Completed"));
                }
            }
        }

        /// <summary>
        /// Null when the package was saved.
        /// </summary>
        public Exception Error { get; private set; }

        public double Progress
        {
            get
            {
                return this.progress;
            }

            set
            {
                this.progress = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Progress"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
