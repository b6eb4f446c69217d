/*
 * Adds an "unzip" entry to the single-file context menu when the target is a zip file, and opens
 * the unzip dialog over the browser when it is chosen. The menu builder saves the browser and item
 * in fields that the command handler reads later, so the handler always works on the latest menu
 * request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Misc;

using NeatView.Controls;
using NeatView.Misc;

using ZipViewer.ViewModels;

namespace ZipViewer
{
    public class BrowserExtension : BrowserBaseExtension
    {
        /// <summary>
        /// Set by each GetSingleFileContextMenuItems call and read later by OnUnzip.
        /// </summary>
        private BrowserViewModel _browser;
        private BrowserItemViewModel _item;
        /// <summary>
        /// Built once for the type; freezing makes the brush read-only so one instance can colour
        /// every menu icon.
        /// </summary>
        private static readonly Brush AmberBrush = CreateFrozenBrush(ResourceStrings.Lookup(2056854449));

        private ICommand UnzipCommand => new DelegateCommand(OnUnzip);

        public override List<MenuItem> GetSingleFileContextMenuItems(BrowserViewModel browser, BrowserItemViewModel item = null)
        {
            _browser = browser;
            _item = item;
            var menuItems = new List<MenuItem>();

            // With no item passed, the check falls back to the current selection's single item.
            if (IsZip(item ?? browser.Selection.Item)) {
                menuItems.Add(MenuItemFactory.Create(Loc.Get(ResourceStrings.Lookup(2056854407)), UnzipCommand, CompressIcon()));
            }

            return menuItems;
        }

        private static FlatIcon CompressIcon()
        {
            var icon = FlatIcon.Get(ResourceStrings.Lookup(2056854369));

            // Color is set only when an icon was found; a null icon still goes to the menu item as
            // is.
            if (icon is not null) {
                icon.Color = AmberBrush;
            }

            return icon;
        }

        private static Brush CreateFrozenBrush(string hex)
        {
            var brush = (Brush)new BrushConverter().ConvertFromString(hex);
            brush.Freeze();
            return brush;
        }

        private async void OnUnzip()
        {
            // Fallback order: the item from the menu request, then the selected item, then the
            // first zip in a multi-selection.
            var item = _item ?? _browser.Selection.Item ?? _browser.Selection.Items.FirstOrDefault(IsZip);

            if (!IsZip(item)) {
                return;
            }

            var dialog = new UnzipDialogViewModel(item.Model).BuildUp();
            await _browser.DialogOverlay.ShowDialog(dialog.AsTitleDialog());
        }

        /// <summary>
        /// True only for a non-null item that is not a directory and whose extension matches,
        /// ignoring case.
        /// </summary>
        private static bool IsZip(BrowserItemViewModel item) =>
            item is { IsDirectory: false } &&
            string.Equals(item.FileExtension, ResourceStrings.Lookup(2056854396), StringComparison.OrdinalIgnoreCase);
    }
}
