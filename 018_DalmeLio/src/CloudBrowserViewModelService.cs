/*
 * Builds cloud browser view models for callers of the browser view model service, passing each
 * through the container extension before returning it.
 */
using DalmeLio.Browser;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Services;
using DalmeLio.Core.Misc;
using DalmeLio.ViewModels.Browser;

public sealed class CloudBrowserViewModelService : IBrowserViewModelService
{
    /// <summary>
    /// A null or omitted browserItem is handed unchanged to the new view model.
    /// </summary>
    public BrowserViewModel CreateInstance(BrowserItemViewModel? browserItem = null)
    {
        return ContainerExtensions.BuildUp(new CloudBrowserViewModel(browserItem, null), false);
    }
}
