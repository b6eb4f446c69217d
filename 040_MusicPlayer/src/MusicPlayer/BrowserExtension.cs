/*
 * Offers one play entry in the file browser's context menus when the selection holds files that
 * Helper accepts; directories and items without an extension never qualify. Each menu request
 * stores the browser in _browser, and the play command later opens a new App bound to that browser
 * with the chosen file models.
 */
using DalmeLio.Apps;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using NeatView.Controls;
using NeatView.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace MusicPlayer
{
	public class BrowserExtension : BrowserBaseExtension
	{
		/// <summary>
		/// Set by whichever context-menu method ran last; OnPlay reads it, so a menu method must
		/// run before the command fires.
		/// </summary>
		BrowserViewModel _browser;
		/// <summary>
		/// A new command wrapping OnPlay is built each time this property is read.
		/// </summary>
		private ICommand PlayCommand => new DelegateCommand<List<FileEntryBase>>(OnPlay);

		public BrowserExtension()
		{

		}

		private void OnPlay(List<FileEntryBase> items)
		{
			new App() { Browser = _browser }.Open(items);
		}

		public override List<MenuItem> GetMultipleFilesContextMenuItems(BrowserViewModel browser, List<BrowserItemViewModel> items = null)
		{
			// Store browser reference in extension
			_browser = browser;

			List<MenuItem> list = new List<MenuItem>();

			if (IsAnyAudioFileSelected(browser)) // Checks selected files by using "browser.Selection.Items" property list
			{
				// Reads browser.Selection.Items rather than the items argument, then reverses the
				// order: selected supported files A, B, C are handed over as C, B, A.
				var inReverse = browser.Selection.Items.Where(x => !x.IsDirectory && !string.IsNullOrEmpty(x.FileExtension) && Helper.IsExtensionSupported(x.FileExtension)) // Filter only selected audio files
					.Select(x => x.Model).Reverse().ToList();
				list.Add(MenuItemFactory.Create(Loc.Get(ResourceStrings.DecodeString(-427412074)), PlayCommand, FlatIcon.Get(ResourceStrings.DecodeString(-427412064)), inReverse));
			}

			return list;
		}

		private static bool IsAnyAudioFileSelected(BrowserViewModel browser)
		{
			foreach (var item in browser.Selection.Items)
			{
				if (!item.IsDirectory && !string.IsNullOrEmpty(item.FileExtension) && Helper.IsExtensionSupported(item.FileExtension))
				{
					return true; // at least one audio file
				}
			}
			return false;
		}

		public override List<MenuItem> GetSingleFileContextMenuItems(BrowserViewModel browser, BrowserItemViewModel item = null)
		{
			// Store browser reference in extension
			_browser = browser;

			List<MenuItem> list = new List<MenuItem>();

			// An explicitly passed item wins over the browser's current selection; if both are
			// null, no entry is added.
			var selectedItem = item ?? browser.Selection.Item;

			if (selectedItem != null && !selectedItem.IsDirectory && !string.IsNullOrEmpty(selectedItem.FileExtension) && Helper.IsExtensionSupported(selectedItem.FileExtension)) // Checks selected files
			{
				list.Add(MenuItemFactory.Create(Loc.Get(ResourceStrings.DecodeString(-427412074)), PlayCommand, FlatIcon.Get(ResourceStrings.DecodeString(-427412064)), new List<FileEntryBase> { selectedItem.Model })); // Get file model
			}
			return list;
		}
	}
}
