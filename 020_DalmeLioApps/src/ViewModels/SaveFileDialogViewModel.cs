using DalmeLio.Browser.Controls;
using DalmeLio.Core.Base;
using DalmeLio.Core.Exceptions;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using DalmeLio.Transfers.EventArgs;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.Transfers;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace DalmeLio.Apps.ViewModels;

/// <summary>
/// Dialog view model used while saving an edited file back to the remote host.
/// </summary>
public class SaveFileDialogViewModel : AppDialogViewModel
{
    /// <summary>
    /// App whose files are being saved.
    /// </summary>
    private readonly AppBase _app;

    /// <summary>
    /// Amount of seconds to wait before trying to save a file (0 or less for instant saving)
    /// </summary>
    private readonly int _secondsToWaitBeforeSave;

    /// <summary>
    /// Transfer used to send the updated file back to the remote host.
    /// </summary>
    private Transfer? _transfer;

    /// <summary>
    /// Initializes a new instance of the <see cref="SaveFileDialogViewModel"/> class.
    /// </summary>
    /// <param name="app">The app whose files are being saved.</param>
    /// <param name="secondsToWaitBeforeSave">Amount of seconds to wait before saving.</param>
    public SaveFileDialogViewModel(AppBase app, int secondsToWaitBeforeSave) : base(app)
    {
        _app = app;
        _secondsToWaitBeforeSave = secondsToWaitBeforeSave;
    }

    /// <summary>
    /// Indicates whether the save operation completed successfully.
    /// </summary>
    public bool IsSuccess { get; private set; }

    /// <summary>
    /// Waits the configured delay if any, then copies the edited files back to the source folder;
    /// throws when the dialog was closed meanwhile or when the transfer produced no results.
    /// </summary>
    protected override async Task OnOpen()
    {
        if (_secondsToWaitBeforeSave > 0)
        {
            Status = Loc.Get("Dialog_SaveFile_PreparingToSave");
            // Delay is given in seconds, so 3 becomes 3000 ms; zero or negative values skip this
            // wait entirely.
            await Task.Delay(_secondsToWaitBeforeSave * 1000);
        }

        // The user may close the dialog during the delay; cancelling here stops the upload from
        // starting after that.
        if (!IsDialogOpen)
        {
            throw new OperationCanceledException();
        }
        
        // When the files were edited in place there is nothing to copy, so the save counts as
        // successful at once.
        if (App.SourceFolder != App.WorkFolder)
        {
            await Task.Run(async () =>
            {
                try
                {
                    foreach (var file in App.Files)
                    {
                        // Property refresh failures are swallowed below, so the transfer still
                        // runs even if this call throws for any file.
                        await ApiProvider.GetApi(App.HostStorage).UpdateItemProperties(file);
                    }
                }
                catch (Exception)
                {
                }
                
                _transfer = new Transfer(App.Files, App.SourceFolder, TransferType.Download);
                // Name conflicts in the source folder are resolved through a sub-dialog on this
                // dialog's overlay.
                _transfer.Resolver = new OverwriteConflictResolver(Dialog.SubDialogOverlay, _transfer);
                _transfer.ProgressUpdated += TransferOnProgressUpdated;
                await _transfer.Start();
                
                // Success requires at least one transferred result; a null or empty result list
                // counts as failure.
                IsSuccess = _transfer.GetResults()?.Any() == true;
                if (!IsSuccess)
                {
                    throw new Exception("Failed to download the file");
                }

                // With no original files recorded the results are announced as newly opened,
                // otherwise as replacements for the originals.
                if (App.OriginalFiles == null)
                {
                    RaiseFileOpened(_transfer.GetResults(), App.SourceFolder);
                }
                else
                {
                    RaiseFileUpdated(App.OriginalFiles, _transfer.GetResults(), App.SourceFolder);
                }
            });
        }
        else
        {
            IsSuccess = true;
        }

        await Task.CompletedTask;
    }

    private void TransferOnProgressUpdated(object? sender, TransferProgressUpdatedEventArgs e)
    {
        // The localized format string receives the transfer's current progress as its first
        // argument.
        Status = string.Format(Loc.Get("Dialog_SaveFile_Progress"), e.Transfer.CurrentProgress);
    }

    /// <summary>
    /// Dialog title derived from the edited file name.
    /// </summary>
    public override string Title => $"{Loc.Get("Dialog_SaveFile_Title")} {_app.Files.First().Name}";

    /// <summary>
    /// Dialog icon created from the edited file.
    /// </summary>
    public override object Icon => new ItemIcon() { File = _app.Files.First(), ShowDefaultFileIcon = true };
}
