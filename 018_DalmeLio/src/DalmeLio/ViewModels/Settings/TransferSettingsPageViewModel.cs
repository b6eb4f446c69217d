/*
 * Backs the transfer settings page: the download folder and two flags for what happens after a
 * transfer. Each property reads and writes a SettingsTransfers object fetched lazily from the
 * settings service, and every setter raises a change notification. The download-folder command
 * opens a Windows Forms folder picker and assigns the chosen path through DownloadLocation, so
 * bound views update.
 */
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Views.Settings;
using GalaSoft.MvvmLight;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.ViewModels.Settings
{
    public class TransferSettingsPageViewModel : DialogViewModel<TransferSettingsPageView>
    {
        /// <summary>
        /// Null until Settings is first read; SettingsService must be set by then.
        /// </summary>
        private SettingsTransfers _settings;

        public TransferSettingsPageViewModel()
        {
        }
      
        public ISettingsService SettingsService { get; set; }

        public override string Title
        {
            get { return Localization.Current["SettingsPageGeneral_TransferTitle"]; }
        }

        public ICommand ChangeDownloadLocationCommand
        {
            // A new command instance is created on each read of this property.
            get { return new DelegateCommand(ChangeDownloadLocationAsync); }
        }

        public SettingsTransfers Settings
        {
            get
            {
                if (_settings != null)
                    return _settings;

                _settings = SettingsService.GetSettings<SettingsTransfers>();
                return _settings;
            }
        }

        public string DownloadLocation
        {
            get { return Settings.DownloadLocation; }
            set
            {
                Settings.DownloadLocation = value;
                RaisePropertyChanged(() => DownloadLocation);
            }
        }

        public bool AutoCloseWindowOnTransferFinish
        {
            get { return Settings.AutoCloseWindowOnTransferFinish; }
            set
            {
                Settings.AutoCloseWindowOnTransferFinish = value;
                RaisePropertyChanged(() => AutoCloseWindowOnTransferFinish);
            }
        }

        public bool OpenWindowsExplorerOnTransferToLocalPc
        {
            get { return Settings.OpenWindowsExplorerOnTransferToLocalPc; }
            set
            {
                Settings.OpenWindowsExplorerOnTransferToLocalPc = value;
                RaisePropertyChanged(() => OpenWindowsExplorerOnTransferToLocalPc);
            }
        }

        /// <summary>
        /// Runs synchronously: ShowDialog blocks until the folder picker is closed.
        /// </summary>
        private void ChangeDownloadLocationAsync()
        {
            var fileDialog = new System.Windows.Forms.FolderBrowserDialog();

            // If the picker is cancelled, the current download location is left untouched.
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DownloadLocation = fileDialog.SelectedPath;
            }
        }
    }
}
