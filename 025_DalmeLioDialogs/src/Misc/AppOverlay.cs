using System;
using System.Threading.Tasks;
using System.Windows;
using NeatView.Controls;
using NeatView.Misc;
using NeatView.ViewModels;

namespace DalmeLio.Dialogs.Misc;

/// <summary>
/// Helpers for showing in-app overlay dialogs.
/// </summary>
public static class AppOverlay {
    /// <summary>
    /// Creates an overlay from the app-wide dialogs overlay, or null when there is none.
    /// </summary>
    public static SubDialogOverlay Create()
        => SubDialogOverlay.GetDialogsOverlay()?.Create();

    /// <summary>
    /// Shows any <see cref="DialogViewModel"/> on a new app overlay, or on the root dialog when no overlay is available.
    /// </summary>
    public static async Task ShowDialog(DialogViewModel dialog) {
        // A null overlay means no app-wide dialogs overlay exists, so the dialog falls back to the
        // root dialog; with neither, nothing is shown.
        var overlay = Create();
        if (overlay is null) {
            var root = Application.Current?.GetRootDialog();
            if (root is not null) {
                await root.ShowDialog(dialog);
            }
            return;
        }
        // The overlay is disposed only after the awaited dialog completes, so it stays alive while
        // the dialog is open.
        using (overlay) {
            await overlay.ShowDialog(dialog);
        }
    }
}
