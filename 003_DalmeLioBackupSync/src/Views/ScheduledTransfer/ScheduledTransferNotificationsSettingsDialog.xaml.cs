/*
 * User control that takes its view model in an internal constructor and sets it as DataContext
 * before loading markup, so the bindings find it immediately.
 */
using System.Windows.Controls;
using DalmeLio.BackupSync.ViewModels.ScheduledTransfer.Wizard.Settings;

namespace DalmeLio.BackupSync.Views.ScheduledTransfer
{
    internal partial class ScheduledTransferNotificationsSettingsDialog : UserControl
    {
        internal ScheduledTransferNotificationsSettingsDialog(ScheduledTransferNotificationsSettingsDialogVm vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
