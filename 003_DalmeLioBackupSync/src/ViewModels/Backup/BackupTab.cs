using System.Collections.Generic;
using DalmeLio.Models.Backup;
using DalmeLio.Dialogs.Extras.Presentation;
using NeatView.ViewModels;

namespace DalmeLio.BackupSync.ViewModels.Backup;

/// <summary>
/// Host abstraction for showing the backup list as a sub-page when the host
/// provides a factory.
/// </summary>
public static class BackupTab {
    /// <summary>
    /// Returns the sub-page view model for the backup list, or null when no
    /// host factory is set.
    /// </summary>
    public static System.Func<List<BackupItem>, DialogViewModel> HostFactory { get; set; }

    /// <summary>
    /// True once a host has assigned HostFactory, which then decides how the list is shown.
    /// </summary>
    public static bool UseTabHost => HostFactory != null;

    /// <summary>
    /// Create the sub-page content. filterByMissedBackups restricts the list to
    /// backups with missed runs (null = normal unfiltered list).
    /// </summary>
    public static DialogViewModel Create(List<BackupItem> filterByMissedBackups = null) {
        // Returns null when there is no factory, so callers must fall back to their own dialog.
        return HostFactory?.Invoke(filterByMissedBackups);
    }
}
