/*
 * Handles the share launch verb. The file list is first offered to an already running instance,
 * and if it is accepted the method returns without starting anything. Otherwise it initializes the
 * app, shows the quick share dialog modally as the main window, and shuts down once the dialog
 * closes.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Models.CommandLineVerbs;
using NeatView.Views;
using System.Collections.Generic;

public sealed class ShareVerbHandler : LaunchHandler
{
    public ShareVerbHandler()
    {
    }

    public override void Execute(LaunchVerb lv)
    {
        ShareVerb verb = (ShareVerb)lv;

        List<string> files = ResolveFileList(verb.Files, verb.FilesList);
        if (SendFilesToRunningInstance(StringTable.Lookup(-1905616265), files))
            return;

        Global.IsTestMode = verb.TestMode;

        GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();
        InitializeServices();

        Dialog dlg = new(new DalmeLio.ViewModels.InitializationDialogViewModel(() => new DalmeLio.Dialogs.ViewModels.QuickShareDialogViewModel(files))
        {
            InitDialogCallback = _ => AdoptDialogAsMainWindow(),
            StretchSubDialogContent = true,
            CheckQuickShareConfigured = true,
        });
        _ = dlg.ShowDialog();

        ShutdownApplication();
    }
}
