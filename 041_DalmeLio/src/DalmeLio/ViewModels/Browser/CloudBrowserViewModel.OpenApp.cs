using DalmeLio.Apps;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Browser.Item;
using NeatView.Misc;

namespace DalmeLio.ViewModels.Browser
{
    public partial class CloudBrowserViewModel
    {
        /// <summary>
        /// Opens the item with the given app: the file is fetched and handed to it in this browser's dialog overlay,
        /// as OpenItem does with the viewing app.
        /// </summary>
        public async void OpenAppForItem(AppBase app, BrowserItemViewModel item)
        {
            var openDialog = new OpenFileDialogViewModel(app, item.File, this.Content.CurrentFolder.Model);
            await this.Dialog.SubDialogOverlay.ShowDialog(openDialog.AsTitleDialog());
        }
    }
}
