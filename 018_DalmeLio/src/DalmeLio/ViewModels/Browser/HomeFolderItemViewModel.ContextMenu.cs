/*
 * Supplies item-specific context menu entries for this folder item: one localized "SpaceUsage"
 * entry bound to the add-storage command.
 */
using System.Collections.Generic;
using System.Windows;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Properties;
using NeatView.Controls;
using NeatView.Misc;

namespace DalmeLio.ViewModels.Browser
{
	public sealed partial class HomeFolderItemViewModel : BrowserItemViewModel, IBuildUpInitialize
	{
		public override IEnumerable<MenuItem> GetItemSpecificContextMenuItems()
		{
			// The iterator runs lazily, so the mode is read each time the menu is enumerated, and
			// any mode other than Normal yields no entries.
			if (cloudBrowser.ItemSelectionMode != DalmeLio.Browser.Browser.ItemSelectionMode.Normal)
			{
				yield break;
			}

			yield return MenuItemFactory.Create(Loc.Get("SpaceUsage"), CreateAddStorageCommand(), FlatIcon.Get("ClockInCubeIcon"));
		}
	}
}
