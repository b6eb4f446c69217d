/*
 * Binds the KDF iteration count to the view, passing reads and writes straight through to
 * SettingsEncryption.
 */
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models.Settings;
using NeatView.Controls;
using Views;

namespace DalmeLio.ViewModels.Settings;

/// <summary>
/// Settings page: the encryption defaults (read by EncryptionDialogVm and DecryptionDialogVm).
/// </summary>
public class EncryptionSettingsVm : DalmeLio.Dialogs.ViewModels.SettingsPageDialogViewModel<EncryptionSettingsView, SettingsEncryption>
{
    public override object Icon => FlatIcon.Get("Lock");

    public override string Title => Loc.Get("Settings_Encryption_Title");

    /// <summary>
    /// The count is written through before the notification, so the view re-reads the stored value
    /// and this page keeps no copy.
    /// </summary>
    public int KdfIterations
    {
        get => Settings.KdfIterations;
        set
        {
            Settings.KdfIterations = value;
            RaisePropertyChanged(() => KdfIterations);
        }
    }
}
