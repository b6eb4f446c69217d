using DalmeLio.Apps;
using DalmeLio.Apps.ViewModels;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Misc;
using DalmeLio.Dialogs.ViewModels.License;
using NeatView.Misc;

namespace DalmeLio.ViewModels.Browser
{
    public partial class CloudBrowserViewModel
    {
        /// <summary>
        /// Opens the item with the given app, as 018's browser does: an app above the current plan
        /// shows the plan it needs; otherwise the app gets the window's root dialog and this browser
        /// as its origin, and the file is fetched and handed to it in this browser's dialog overlay.
        /// </summary>
        public async void OpenAppForItem(AppBase app, BrowserItemViewModel item)
        {
            if (!LicensingService.MeetsTier(app.MinTier))
            {
                await this.Dialog.SubDialogOverlay.ShowDialog(new AppNotAvailableDialogViewModel(app.DisplayName, app.GetImage(), app.MinTier).BuildUp().AsTitleDialog(false));
                return;
            }

            app.Dialog = GuiUtils.GetRootDialog(System.Windows.Application.Current);
            if (app is InBrowserApp inBrowserApp) inBrowserApp.Browser = this;
            app.Origin = this;

            var openDialog = new OpenFileDialogViewModel(app, item.File, this.Content.CurrentFolder.Model).BuildUp();
            await this.Dialog.SubDialogOverlay.ShowDialog(openDialog.AsTitleDialog());
        }
    }
}
