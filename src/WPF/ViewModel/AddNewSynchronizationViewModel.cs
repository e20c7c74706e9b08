/*
 * View model for naming a new synchronization of a given folder. The constructor proposes the
 * folder's own name and, while the path controller rejects it, tries numbered variants. The
 * CreateSync command asks the path controller to create the synchronized directory and closes the
 * parent window on success; on failure it shows a temporary error instead. IsFieldValid reports
 * the controller's error for SyncName.
 */
namespace Telmeria.Sysatia.Sync.WPF.ViewModel
{
    using Telmeria.Sysatia.Sync.ViewModel;
    using Telmeria.Utility;
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;

    internal class AddNewSynchronizationViewModel : AViewModelErrorInfo
    {
        public string SyncName { get; set; }

        public ICommand CreateSync { get; private set; }

        private string _syncPath;

        private Window _parentWindow;

        public AddNewSynchronizationViewModel(string syncPath, Window parentWindow)
            : base(new string[] { "SyncName" })
        {
            this._syncPath = syncPath;
            this._parentWindow = parentWindow;
            this.CreateSync = new RelayCommand<object>(CreateSyncAction);
            this.SyncName = Path.GetFileName(RootPathController.NormalizedPath(syncPath));
            string tmp;
            // Tries "Name (2)", "Name (3)" and so on, so a folder named Docs whose name is taken
            // becomes Docs (2); the loop ends only when the controller accepts a name.
            for (int i = 2; !Model.Instance.PathController.IsSynchronizationNameValid(this.SyncName, out tmp); ++i)
            {
                this.SyncName = string.Format("{0} ({1})", Path.GetFileName(RootPathController.NormalizedPath(syncPath)), i);
            }
        }

        public void CreateSyncAction(object sender)
        {
            try
            {
                // If creation throws, the window stays open. The more specific catches come first,
                // and only unexpected exceptions are logged.
                Model.Instance.PathController.CreateNewSynchronizedDir(this.SyncName, this._syncPath, true);
                this._parentWindow.Close();
            }
            catch (RootPathController.NestedSyncException)
            {
                this.SetTemporaryError(Translations.NESTED_HUB_ERROR);
            }
            catch (ApplicationException ex)
            {
                this.SetTemporaryError(ex.Message);
            }
            catch (Exception ex)
            {
                this.SetTemporaryError(string.Format(Translations.HUB_CREATION_ERROR, ex.Message));
                Log.Main.Error("Error while creating a synchronized dir: {0}", ex);
            }
        }

        public override string IsFieldValid(string columnName)
        {
            string error;
            switch (columnName)
            {
                case "SyncName":
                    // Checks the current SyncName against the same rule the constructor used, so
                    // user edits get the controller's own error text.
                    if (!Model.Instance.PathController.IsSynchronizationNameValid(this.SyncName, out error))
                    {
                        return error;
                    }
                    break;
            }
            return null;
        }

    }
}
