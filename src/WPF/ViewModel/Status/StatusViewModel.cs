/*
 * Publishes the progress of the running synchronization to a status window: downloads, uploads,
 * other operations and whether indexing is under way. A one-second dispatcher timer pulls a fresh
 * status snapshot from the model's API proxy, copies it into properties and raises change
 * notifications by name. State changes from the model's state manager start or stop that polling
 * and hide the sections when synchronization is disconnected or stopped. Dispose must be called to
 * stop the timer and detach from the state manager event.
 */
using System.Windows;
using System.Windows.Controls;
using Telmeria.Sysatia.Sync.AI;
using Telmeria.Sysatia.Sync.Miscellaneous;
using Telmeria.Sysatia.Sync.ViewModel;
using System;
using System.Windows.Threading;
using static Telmeria.Sysatia.Sync.StateManager;

namespace Telmeria.Sysatia.Sync.WPF.ViewModel.Status
{
    internal class StatusViewModel : AViewModel, IDisposable
    {
        /// <summary>
        /// Polls once per second; started in the constructor, stopped for disconnected or stopped
        /// states and restarted when synchronizing.
        /// </summary>
        DispatcherTimer _refreshTimer;

        /// <summary>
        /// These counters have plain setters; Refresh raises their change notifications by name
        /// after copying a snapshot.
        /// </summary>
        public int TotalDownloads { get; private set; }
        public int CompletedDownloads { get; private set; }
        public double TotalBytesToDownload { get; private set; }
        public double BytesDownloaded { get; private set; }

        public int TotalUploads { get; private set; }
        public int CompletedUploads { get; private set; }
        public double TotalBytesToUpload { get; private set; }
        public double BytesUploaded { get; private set; }

        public double TotalMiscOperations { get; private set; }
        public double CompletedMiscOperations { get; private set; }

        /// <summary>
        /// Formatted on each read, so Refresh notifies them alongside the raw byte counts they are
        /// derived from.
        /// </summary>
        public string FriendlyTotalBytesToDownload => Measure.GetHumanFriendlyValue(TotalBytesToDownload);
        public string FriendlyBytesDownloaded => Measure.GetHumanFriendlyValue(BytesDownloaded);
        public string FriendlyTotalBytesToUpload => Measure.GetHumanFriendlyValue(TotalBytesToUpload);
        public string FriendlyBytesUploaded => Measure.GetHumanFriendlyValue(BytesUploaded);

        #region Special state
        /// <summary>
        /// True when no section, including the indexing panel, is shown, letting the view display
        /// an empty state instead.
        /// </summary>
        public bool NothingVisible => !UploadsVisible && !DownloadsVisible && !MiscVisible && !UpperIndexingVisible;
        #endregion

        #region Component Visibility
        public bool UploadsVisible { get; private set; }
        public bool DownloadsVisible { get; private set; }
        public bool MiscVisible { get; private set; }
        /// <summary>
        /// While indexing, exactly one indexing panel shows: the upper one when no other section is
        /// visible, the lower one as soon as uploads, downloads or other operations are. For
        /// example, with indexing on and two pending uploads, Lower is true and Upper is false.
        /// </summary>
        public bool UpperIndexingVisible => Model.Instance.StateManager.IsIndexing && !UploadsVisible && !DownloadsVisible && !MiscVisible;
        public bool LowerIndexingVisible => Model.Instance.StateManager.IsIndexing && (UploadsVisible || DownloadsVisible || MiscVisible);
        #endregion

        public StatusViewModel()
        {
            _refreshTimer = new DispatcherTimer();

            // DispatcherTimer raises Tick on the UI thread, so Refresh can raise binding
            // notifications directly.
            _refreshTimer.Tick += (object sender, EventArgs e) =>
            {
                this.Refresh();
            };

            _refreshTimer.Interval = new TimeSpan(0, 0, 1);
            _refreshTimer.Start();

            Model.Instance.StateManager.StateChangedEvent += StateManager_StateChangedEvent;
            // Applies the current state once, since the event only reports later changes.
            SetComponentsVisibility(Model.Instance.StateManager.CurrentState);
        }

        private void StateManager_StateChangedEvent(object sender, StateChangedEventArgs e)
        {
            SetComponentsVisibility(e.NewState);
        }

        /// <summary>
        /// Disconnected and stopped states stop polling, hide all sections and notify the view.
        /// Synchronizing restarts polling and refreshes at once, leaving the sections to be set
        /// from the new snapshot. Any other state changes nothing.
        /// </summary>
        private void SetComponentsVisibility(State state)
        {
            switch (state)
            {
                case (State.Disconnected):
                case (State.SynchonizationStopped):
                    _refreshTimer.Stop();

                    UploadsVisible = false;
                    DownloadsVisible = false;
                    MiscVisible = false;
                    break;

                case (State.Synchonizing):
                    _refreshTimer.Start();
                    Refresh();
                    // Returns before the notifications below because Refresh has already raised
                    // them from the fresh snapshot.
                    return; // We don't want to clear all displays

                default:
                    return;
            }

            NotifyPropertyChanged("PendingMessageVisible");
            NotifyPropertyChanged("NothingVisible");
            NotifyPropertyChanged("LowerIndexingVisible");
            NotifyPropertyChanged("UpperIndexingVisible");
            NotifyPropertyChanged("DownloadsVisible");
            NotifyPropertyChanged("UploadsVisible");
            NotifyPropertyChanged("MiscVisible");
        }

        private void Refresh()
        {
            SynchronizationStatus status = null;

            try
            {
                // A NullReferenceException from this call is swallowed, leaving status null so the
                // fallback below is used.
                status = Model.Instance.ApiProxy.GetSynchronizationStatus();
            }
            catch (NullReferenceException)
            {
            }

            if (status == null)
            {
                // A new snapshot stands in for a missing one, so the counts and visibility flags
                // come from its default values.
                status = new SynchronizationStatus();
            }

            TotalDownloads = status.TotalDownloads;
            CompletedDownloads = status.CompletedDownloads;
            TotalBytesToDownload = status.TotalBytesToDownload;
            BytesDownloaded = status.BytesDownloaded;
            TotalUploads = status.TotalUploads;
            CompletedUploads = status.CompletedUploads;
            TotalBytesToUpload = status.TotalBytesToUpload;
            BytesUploaded = status.BytesUploaded;
            TotalMiscOperations = status.TotalMiscOperations;
            CompletedMiscOperations = status.CompletedMiscOperations;

            NotifyPropertyChanged("TotalDownloads");
            NotifyPropertyChanged("CompletedDownloads");
            NotifyPropertyChanged("TotalBytesToDownload");
            NotifyPropertyChanged("BytesDownloaded");
            NotifyPropertyChanged("TotalUploads");
            NotifyPropertyChanged("CompletedUploads");
            NotifyPropertyChanged("TotalBytesToUpload");
            NotifyPropertyChanged("BytesUploaded");
            NotifyPropertyChanged("TotalMiscOperations");
            NotifyPropertyChanged("CompletedMiscOperations");
            NotifyPropertyChanged("FriendlyTotalBytesToDownload");
            NotifyPropertyChanged("FriendlyBytesDownloaded");
            NotifyPropertyChanged("FriendlyTotalBytesToUpload");
            NotifyPropertyChanged("FriendlyBytesUploaded");

            // Each section is shown only while its total is above zero; for example TotalDownloads
            // 3 shows downloads, while 0 hides them.
            DownloadsVisible = status.TotalDownloads > 0;
            UploadsVisible = status.TotalUploads > 0;
            MiscVisible = status.TotalMiscOperations > 0;

            NotifyPropertyChanged("DownloadsVisible");
            NotifyPropertyChanged("UploadsVisible");
            NotifyPropertyChanged("MiscVisible");
            // The indexing and empty-state flags are computed from the visibility flags, so they
            // are notified after those are set.
            NotifyPropertyChanged("LowerIndexingVisible");
            NotifyPropertyChanged("UpperIndexingVisible");
            NotifyPropertyChanged("NothingVisible");
        }

        /// <summary>
        /// Detaching from the model's event matters because the state manager would otherwise keep
        /// calling into this view model after its window is gone.
        /// </summary>
        public void Dispose()
        {
            _refreshTimer.Stop();
            Model.Instance.StateManager.StateChangedEvent -= StateManager_StateChangedEvent;
        }
    }
}
