/*
 * Builds the Select entry for an item's context menu. The entry appears only while the cloud
 * browser is in no selection mode, and it runs the command from CreateAddStorageCommand.
 */
using System.Collections.Generic;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Base;
using DalmeLio.Core.Services;
using NeatView.Controls;
using NeatView.Misc;

public sealed partial class BrowserItemMenuViewModel : BrowserItemViewModel, IBuildUpInitialize
{
	IEnumerable<MenuItem> GetSelectMenuItems()
	{
		// In any selection mode other than None, the sequence ends empty and no Select entry is
		// shown.
		if (cloudBrowser.ItemSelectionMode != DalmeLio.Browser.Browser.ItemSelectionMode.None)
		{
			yield break;
		}

		yield return MenuItemFactory.Create(Loc.Get("IDS_CONTEXT_MENU_ITEM_SELECT"), CreateAddStorageCommand(), FlatIcon.Get("Checkbox-MarkedCirclevariant"));
	}
}
