using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;

namespace DalmeLio.Browser.Services
{
    /// <summary>
    /// Makes the program's browser view model (the cloud browser of the exe), so that parts that
    /// cannot reference the exe can open a browser pane, optionally on <paramref name="item"/>.
    /// </summary>
    public interface IBrowserViewModelService
    {
        BrowserViewModel CreateInstance(BrowserItemViewModel item = null);
    }
}
