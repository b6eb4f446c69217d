/*
 * Adds a Preview entry to the browser's single-file and multiple-file context menus when the
 * selection holds a non-directory item with a supported image extension. Building either menu
 * stores the browser, and Preview later opens a new App on the first qualifying item of that
 * browser's selection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DalmeLio.Core.Localization;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Misc;
using NeatView.Controls;
using NeatView.Misc;

namespace ImageViewer;

public class BrowserExtension : BrowserBaseExtension
{
    BrowserViewModel _browser;

    /// <summary>
    /// Each read builds a new command that relies on _browser from the latest menu build.
    /// </summary>
    ICommand PreviewCommand => new DelegateCommand(OnPreview);

    private void OnPreview()
    {
        // First throws if no selected item still passes the filter the menus use.
        new App { Browser = _browser }.Open(_browser.Selection.Items
                            .Where(x => x.IsDirectory == false && !string.IsNullOrEmpty(x.FileExtension) && BitmapImageCheck.IsExtensionSupported(x.FileExtension))
                            .Select(x => x.Model).First());
    }

    public override List<MenuItem> GetMultipleFilesContextMenuItems(BrowserViewModel browser,
        List<BrowserItemViewModel> items = null)
    {
        _browser = browser;
        var list = new List<MenuItem>();

        if (IsImageFileSelected(browser))
        {
            list.Add(MenuItemFactory.Create(Loc.Get("preview"), PreviewCommand, FlatIcon.Get("preview"), false));
        }
        return list;
    }

    private static bool IsImageFileSelected(BrowserViewModel browser)
    {
        foreach (var x in browser.Selection.Items)
        {
            if (!x.IsDirectory && !string.IsNullOrEmpty(x.FileExtension) && BitmapImageCheck.IsExtensionSupported(x.FileExtension) == true)
                return true;
        }
        return false;
    }

    public override List<MenuItem> GetSingleFileContextMenuItems(BrowserViewModel browser,
        BrowserItemViewModel item = null)
    {
        _browser = browser;
        var list = new List<MenuItem>();

        // A passed item takes precedence over the browser's single selected item, and a null
        // result gives an empty menu.
        var selectedItem = item ?? browser.Selection.Item;
        if (selectedItem != null && !selectedItem.IsDirectory && !string.IsNullOrEmpty(selectedItem.FileExtension) && BitmapImageCheck.IsExtensionSupported(selectedItem.FileExtension) == true)
        {
            list.Add(MenuItemFactory.Create(Loc.Get("preview"), PreviewCommand, FlatIcon.Get("preview"), false));
        }
        return list;
    }
}
