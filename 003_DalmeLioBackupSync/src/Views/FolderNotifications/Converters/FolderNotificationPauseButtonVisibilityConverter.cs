/*
 * Markup-extension converter that hides the pause button for manually launched folder
 * notifications and shows it for every other launch type.
 */
using System;
using System.Globalization;
using System.Windows;
using NeatView.Converters;
using NeatView.Native;
using DalmeLio.BackupSync.ViewModels.Backup;
using DalmeLio.Common;
using DalmeLio.Models.FolderNotification;
using DalmeLio.Translations;

namespace DalmeLio.BackupSync.Views.FolderNotifications.Converters
{
	public class FolderNotificationPauseButtonVisibilityConverter : ValueConverterMarkupExtension<FolderNotificationPauseButtonVisibilityConverter>
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A null or non-enum value makes type null, which does not equal Manual, so the button
			// stays visible.
			var type = value as FolderNotificationLaunchType?;
			return type == FolderNotificationLaunchType.Manual ? Visibility.Collapsed : Visibility.Visible;
		}
	}
}
