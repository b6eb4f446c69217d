/*
 * Creates cloud browser view models for an optional item, passing null as the second constructor
 * argument and returning ContainerExtensions.BuildUp's result.
 */
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Browser.Services;
using DalmeLio.Core.Misc;
using DalmeLio.ViewModels.Browser;

public sealed class CloudBrowserService : IBrowserViewModelService
{
    public BrowserViewModel CreateInstance(BrowserItemViewModel item = null)
    {
        return ContainerExtensions.BuildUp<CloudBrowserViewModel>(new CloudBrowserViewModel(item, null), false);
    }
}
