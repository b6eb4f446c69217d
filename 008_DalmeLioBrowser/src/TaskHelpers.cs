/*
 * Wraps a collection in a task that is already complete, so it can be returned where an awaitable
 * result is expected.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DalmeLio.Browser.Item;

static class TaskHelpers
{
    public static Task<ObservableCollection<BrowserItemViewModel>> ToCompletedTask(ObservableCollection<BrowserItemViewModel> siv)
    {
        var tcs = new TaskCompletionSource<ObservableCollection<BrowserItemViewModel>>();

        tcs.SetResult(siv);

        return tcs.Task;
    }
}
