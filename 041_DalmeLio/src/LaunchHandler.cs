using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DalmeLio.Core.Models;
using NeatView.Misc;

/// <summary>
/// 018's name for the start-up handler of a launch verb (041 calls it AppStartup): a plain
/// LaunchHandler starts the browse mode (the main window); the other verbs override Execute. It adds
/// the hand-over of a launch to an instance that is already running.
/// </summary>
public class LaunchHandler : AppStartup
{
    /// <summary>
    /// Sends one message with its file to the running DalmeLio instances; true when one of them took
    /// it, so this process has nothing left to do.
    /// </summary>
    public static bool SendFileToRunningInstance(string messageId, string file)
    {
        return WindowProcUtil.SendWndMessageToAllProcesses(messageId, Process.GetCurrentProcess().ProcessName, file, false);
    }

    /// <summary>
    /// Like SendFileToRunningInstance, with the files one per line. No files means nothing to send.
    /// </summary>
    protected bool SendFilesToRunningInstance(string messageId, List<string> files)
    {
        if (files == null || files.Count == 0)
        {
            return false;
        }

        return SendFileToRunningInstance(messageId, string.Join("\n", files));
    }

    /// <summary>
    /// The files of a "--files a b" / "--files-list list.txt" pair (see AppStartup.LoadStringList).
    /// </summary>
    protected List<string> ResolveFileList(IEnumerable<string> files, string filesList)
    {
        return LoadStringList(files, filesList);
    }

    /// <summary>
    /// Called once the initialization dialog of a dialog-only launch (no main window) is ready: that
    /// dialog becomes the application's main window, so it owns the taskbar entry and the dialogs it
    /// opens.
    /// </summary>
    protected void AdoptDialogAsMainWindow()
    {
        var application = System.Windows.Application.Current;
        var dialogWindow = application?.Windows.OfType<System.Windows.Window>().LastOrDefault(w => w.IsVisible);
        if (dialogWindow != null)
        {
            application.MainWindow = dialogWindow;
        }
    }
}
