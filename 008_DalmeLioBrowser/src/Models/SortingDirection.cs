/*
 * Direction of the browser listing's sort, stored by SettingsBrowser.SortingDirection.
 */
namespace DalmeLio.Browser.Models
{
    public enum SortingDirection
    {
        Ascending,
        Descending
    }
}
