/*
 * Base for settings pages shown as dialogs, where K selects which settings object is loaded
 * through SettingsService. Settings loads lazily on first read, so SettingsService must be set
 * before then. RefreshAll drops the cached object so the next read loads it again.
 */
using System.Windows.Controls;
using NeatView.ViewModels;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;

namespace DalmeLio.Dialogs.ViewModels
{
	public class SettingsPageDialogViewModel<T, K> : DialogViewModel<T>, ISettingsPage where T : UserControl where K : SettingsBase
	{
		private bool visible = true;
		private K settings;
		private ISettingsService settingsService;

		public SettingsPageDialogViewModel()
		{
		}

		public ISettingsService SettingsService
		{
			get => settingsService;
			set => settingsService = value;
		}

		public bool IsVisible
		{
			get => visible;
			set
			{
				if (value == visible)
					return;

				visible = value;
				RaisePropertyChanged(nameof(IsVisible));
			}
		}

		/// <summary>
		/// By default the tree label is the dialog title.
		/// </summary>
		public virtual string TreeViewName { get => Title; }

		public K Settings
		{
			get
			{
				if (settings != null)
					return settings;

				settings = SettingsService.GetSettings<K>();
				return settings;
			}
		}

		public virtual void RefreshAll()
		{
			settings = null;
			// An empty property name tells bindings that every property changed, so Settings is
			// read and loaded again.
			RaisePropertyChanged(string.Empty);
		}

		public void RaiseReloaded() => OnReLoaded();
	}
}
