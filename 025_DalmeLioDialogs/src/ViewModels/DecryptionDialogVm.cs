/*
 * Asks for a password and queues the selected browser items for decryption into a target folder.
 * On load, the password box is filled with the remembered password when one is stored, gets focus,
 * and starts listening for Enter and Escape. DoDecrypt hands the items' models to the transfer
 * service with a callback that restores the typed password on the transfer, then closes the
 * dialog.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Transfers.Services;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.ViewModels
{
  public class DecryptionDialogVm : DialogViewModel<Views.DecryptDialog>
  {
    #region Fields

    private readonly List<BrowserItemViewModel> items;
    private readonly BrowserViewModel browserVm;
    /// <summary>
    /// Optional; when null, DoDecrypt uses the folder currently shown in the browser.
    /// </summary>
    private readonly FileEntryBase destinationFolder;

    #endregion

    #region Constructors
    public DecryptionDialogVm(List<BrowserItemViewModel> items, BrowserViewModel browserVm, FileEntryBase destinationFolder = null)
    {
      this.items = items;
      this.browserVm = browserVm;
      this.destinationFolder = destinationFolder;
    }

    #endregion

    #region Properties
    public ITransferService TransferService { get; set; }
    public ISettingsService SettingsService { get; set; }
    public override string Title => Loc.Get(DialogLocKeys._ENQUEUE_DECRYPTION);
    public override object Icon => FlatIcon.Get("Unlock");
    public ICommand DecryptCommand => new DelegateCommand(DoDecrypt, CanDecrypt);
    public ICommand CancelCommand => new DelegateCommand(DoCancel);
    #endregion

    #region Methods

    protected override Task OnLoaded()
    {
      var encryptionSettings = this.SettingsService.GetSettings<SettingsEncryption>();
      if (encryptionSettings.HasRememberedPassword)
      {
        // Falls back to an empty string when the flag is set but the stored password is null.
        this.Dialog.PasswordInput.Password = encryptionSettings.RememberedPassword ?? string.Empty;
      }

      this.Dialog.PasswordInput.Focus();
      this.Dialog.PreviewKeyDown += this.Dialog_PreviewKeyDown;

      return base.OnLoaded();
    }

    private void Dialog_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      if (e.Key == System.Windows.Input.Key.Enter)
      {
        // Enter goes through CanExecute, so an empty or whitespace-only password does nothing.
        if (this.DecryptCommand.CanExecute(null))
        {
          this.DecryptCommand.Execute(null);
        }
      }
      else if (e.Key == System.Windows.Input.Key.Escape)
      {
        // Marking Escape as handled stops other handlers from acting on it; the dialog closes with
        // false, while Cancel closes with true.
        e.Handled = true;
        this.CloseDialog(false);
      }
    }

    private void DoDecrypt()
    {
      // The password is read once here, and the callback below captures this local, so it still
      // has the value after the dialog closes.
      var password = this.Dialog.PasswordInput.Password;

      FileEntryBase destinationFolder = this.destinationFolder ?? this.browserVm.Content.CurrentFolder.Model;

      var files = this.items.Select(i => i.Model).ToList();

      this.TransferService.StartNew(files, destinationFolder, false, this.browserVm,
              false, transfer => transfer.RestorePassword(password));

      this.CloseDialog(true);
    }

    private bool CanDecrypt()
    {
      // The null-conditionals make this return false before the view exists, since
      // IsNullOrWhiteSpace(null) is true.
      return !string.IsNullOrWhiteSpace(this.Dialog?.PasswordInput?.Password);
    }

    private void DoCancel()
    {
      this.CloseDialog(true);
    }

    #endregion
  }
}
