using System;
using System.Windows;
using DalmeLio.Core.Localization;
using NeatView.Misc;

internal sealed partial class PlayerViewModel
{
    /// <summary>
    /// Shows a playback error over the player, as a failed open is shown.
    /// </summary>
    private void ShowPlaybackError(Exception ex)
    {
        _playerView?.SettingsOverlay?.ShowDialog(DialogsUtil.ErrorV2(ex, Loc.Get("unable_to_open_this_media_or_weblink"), "Media"), false, null, true, false, default(Thickness));
    }
}
