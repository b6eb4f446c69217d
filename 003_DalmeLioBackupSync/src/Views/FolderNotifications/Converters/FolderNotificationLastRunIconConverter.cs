/*
 * Picks the icon for a folder notification's last-run slot from application resources, depending
 * only on whether the bound value is null.
 */
using NeatView.Converters;
using System;
using System.Windows;

namespace DalmeLio.BackupSync.Views.FolderNotifications.Converters
{
    public class FolderNotificationLastRunIconConverter : ValueConverterMarkupExtension<FolderNotificationLastRunIconConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-null value counts as a run, whatever its type; only null selects NoRunsIcon.
            if (value != null)
            {
                return Application.Current.TryFindResource("LastRunIcon");
            }
            else
            {
                return Application.Current.TryFindResource("NoRunsIcon");
            }
        }
    }
}
