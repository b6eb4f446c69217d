/*
 * Defines SFTP settings for connection count and timeout, a settings-page view model that reads
 * and writes them, and the view bound to that view model. Edits on the page go through
 * StorageSettingsPage properties into SftpSettings, and each layer raises its own change
 * notification.
 */
using DalmeLio.Browser.Services;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Dialogs.ViewModels;
using DalmeLio.Dialogs.Views;
using NeatView.Misc;
using System;
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SFTP.Settings
{
    public class SftpSettings : SettingsBase
    {
        int? _maxConnections;
        int? _connectionTimeoutSeconds;

        public SftpSettings()
        {
        }

        public int MaxConnections
        {
            // A null backing field means unset: the first read stores 3 and returns it, so later
            // reads see the stored value.
            get => _maxConnections ?? (_maxConnections = 3).Value;
            set
            {
                // No range check: zero or negative values are kept as given.
                _maxConnections = value;
                OnPropertyChanged(nameof(MaxConnections));
            }
        }

        public int ConnectionTimeoutSeconds
        {
            // Same lazy default as above, here 15.
            get => _connectionTimeoutSeconds ?? (_connectionTimeoutSeconds = 15).Value;
            set
            {
                _connectionTimeoutSeconds = value;
                OnPropertyChanged(nameof(ConnectionTimeoutSeconds));
            }
        }
    }

    public class StorageSettingsPage : SettingsPageDialogViewModel<StorageSettingsPageView, SftpSettings>
    {
        public StorageSettingsPage() { }

        public override string Title => Loc.Get("SFTP_Settings_Category");

        public override object Icon
        {
            get
            {
                // If the image cannot be created, the page gets no icon rather than an exception.
                try
                {
                    return new Image
                    {
                        Width = 16,
                        Height = 16,
                        Source = new BitmapImage(new Uri("pack://application:,,,/SFTP;component/Resources/File.png"))
                    };
                }
                catch
                {
                    return null;
                }
            }
        }

        public int MaxConnections
        {
            get => Settings.MaxConnections;
            set
            {
                // Both this page and SftpSettings raise a change notification for the same value.
                Settings.MaxConnections = value;
                RaisePropertyChanged(() => MaxConnections);
            }
        }

        public int ConnectionTimeoutSeconds
        {
            get => Settings.ConnectionTimeoutSeconds;
            set
            {
                Settings.ConnectionTimeoutSeconds = value;
                RaisePropertyChanged(() => ConnectionTimeoutSeconds);
            }
        }
    }

    public partial class StorageSettingsPageView : UserControl
    {
        public StorageSettingsPageView(StorageSettingsPage viewModel)
        {
            // DataContext is set before InitializeComponent, so bindings resolve against the view
            // model from the start.
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
