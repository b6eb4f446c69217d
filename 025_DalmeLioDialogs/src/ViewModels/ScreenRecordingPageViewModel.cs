/*
 * Shows a finished screen recording stored at a file path. On load it plays the recording inside
 * the dialog. Its commands copy the file, reveal it in Explorer, upload it, quick-share it or
 * start another recording, and the context menu reuses the same commands. Copy and Explorer
 * failures are reported in the dialog's sub-dialog overlay.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using DalmeLio.Apps;
using DalmeLio.Browser.Services;
using Microsoft.Extensions.Logging;
using NeatView.Misc;
using DalmeLio.Core.Models;
using System.Windows.Controls;
using System.Windows.Input;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.Misc;
using DalmeLio.Dialogs.Views;
using DalmeLio.Transfers.Services;
using NeatView.Controls;
using NeatView.Extent;
using NeatView.ViewModels;
using Microsoft.Extensions.Logging;
using Serilog;

namespace DalmeLio.Dialogs.ViewModels;

public partial class ScreenRecordingPageViewModel : DialogViewModel<ScreenRecordingPageDialog>
{
    private readonly string _filePath;
    private BitmapSource? _bitmapSource;
    private ISettingsService _settingService;
    private ILogger<ScreenRecordingPageViewModel> _logger;
    private IBrowserViewModelService _browserViewModelService;

    public ScreenRecordingPageViewModel(string filePath)
    {
        _filePath = filePath;
    }

    public override string Title => Loc.Get("screen_recording");
    public override object Icon => FlatIcon.Get("fi-br-screenshot");

    public ISettingsService SettingService
    {
        get => _settingService;
        set => _settingService = value;
    }

    public ILogger<ScreenRecordingPageViewModel> Logger
    {
        get => _logger;
        set => _logger = value;
    }

    public IBrowserViewModelService BrowserViewModel
    {
        get => _browserViewModelService;
        set => _browserViewModelService = value;
    }

    public ITransferService TransferService { get; set; }

    public BitmapSource? BitmapSource
    {
        get => _bitmapSource;
        private set
        {
            // Skips the change notification when the same or an equal image is assigned again.
            if (Equals(value, _bitmapSource))
            {
                return;
            }

            _bitmapSource = value;
            RaisePropertyChanged(nameof(BitmapSource));
        }
    }

    /// <summary>
    /// Each read builds a new command, and ContextMenuItems reads this property too.
    /// </summary>
    public ICommand CopyCommand => new DelegateCommand<Button>(CopyCommandAsync);

    /// <summary>
    /// Because this is async void, the try block has to catch failures here. The clicked button
    /// arrives as the command parameter and briefly shows a check icon.
    /// </summary>
    private async void CopyCommandAsync(Button button)
    {
        try
        {
            // Puts the file itself on the clipboard as a file-drop list, so it pastes as a file
            // rather than as text.
            Clipboard.SetFileDropList([_filePath]);
            Dialog?.RefreshFocusBorder();
            await button.TemporarilyChangeIconAsync("fi-rr-check");
        }
        catch (Exception e)
        {
            Logger?.LogWarning(e, "Error while copying file");
            Dialog.subDialogOverlay.ShowDialog(DialogsUtil.Error(null, "error", "error_copying_file"));
        }
    }

    public ICommand OpenInExplorerCommand => new DelegateCommand(OpenInExplorerCommandExecute);

    private void OpenInExplorerCommandExecute()
    {
        try
        {
            // The "/select," switch makes Explorer open the containing folder with the file
            // highlighted. The path is quoted so that spaces survive.
            Process.Start("explorer.exe", $"/select,\"{_filePath}\"");
        }
        catch (Exception)
        {
            Dialog.subDialogOverlay.ShowDialog(DialogsUtil.Error(null, "error",
                "error_opening_file_in_explorer"));
        }
    }

    public ICommand UploadCommand => new DelegateCommand(() => UploadCommandAsync());

    private async void UploadCommandAsync()
    {
        // One folder is picked as the upload target, and the recording is copied into it.
        await LocalFileUpload.UploadAsync(_filePath, BrowserViewModel, TransferService, Dialog.subDialogOverlay);
    }

    public ICommand QuickShareCommand => new DelegateCommand(QuickShareCommandAsync);

    private async void QuickShareCommandAsync()
    {
        // The share dialog receives a one-element list that holds only this recording's path.
        var page = new QuickShareDialogViewModel([_filePath]).BuildUp();
        await Dialog.subDialogOverlay.ShowDialog(page.AsTitleDialog());
    }


    public ICommand RecordAgainCommand => new DelegateCommand(RecordAgain);

    private void RecordAgain()
    {
        // PrepareRecordAgain is dispatched through GuiUtils.Invoke before the new process is
        // launched.
        GuiUtils.Invoke(PrepareRecordAgain, true);
        // Starts an executable from the entry assembly's folder, or the executing assembly's
        // folder if there is no entry assembly. It passes the current skin name, or an empty
        // string, as the argument.
        Process.Start(
            Path.Combine(
                Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location),
                StringResolver.Lookup(-121461863)),
            AppSkin.Current.Skin ?? string.Empty);
    }

    /// <summary>
    /// The list is rebuilt on each read. The letters in parentheses are only text in the labels,
    /// and the copy item is also linked to the dialog's copy button.
    /// </summary>
    public List<NeatView.Misc.MenuItem> ContextMenuItems =>
    [
        MenuItemFactory.Create(Loc.Get("copy") + " (c)", CopyCommand, FlatIcon.Get("fi-br-clone"),
            Dialog?.copyButton),
        MenuItemFactory.Create(Loc.Get("open_in") + " Explorer (e)", OpenInExplorerCommand,
            FlatIcon.Get("fi-br-arrow-right")),
        MenuItemFactory.Create(Loc.Get("quick_share") + " (s)", QuickShareCommand,
            FlatIcon.Get("fi-br-share")),
        MenuItemFactory.Create(Loc.Get("upload"), UploadCommand, FlatIcon.Get("fi-br-upload"))
    ];

    protected override async Task OnLoaded()
    {
        // Looks the file up through the local account's connection manager, passing the path in
        // Unix-style form. The Directory.Exists flag marks whether the path is a folder.
        var connectionManager = ConnectionManagerProvider.GetConnectionManager(AccountsProvider.Instance.LocalAccount);
        var fileEntryBase = connectionManager.GetItemByPath(CommonHelper.ConvertWindowsPathToUnixPath(_filePath),
            Directory.Exists(_filePath));

        // Picks the first in-browser app that opens the recording (a video) to play it inside the
        // dialog.
        var appToOpen = AppsManager.Instance.GetAppsToOpenFile(fileEntryBase, OpenType.OpenInBrowser).FirstOrDefault();
        // The app's own dialogs open in the sub-dialog overlay, and an in-browser app also draws
        // into the content host.
        appToOpen.Dialog = Dialog.subDialogOverlay;
        if(appToOpen is InBrowserApp inBrowserApp)
        {
            inBrowserApp.Overlay = Dialog.contentHost;
        }
        await appToOpen.Open(fileEntryBase);
    }
}
