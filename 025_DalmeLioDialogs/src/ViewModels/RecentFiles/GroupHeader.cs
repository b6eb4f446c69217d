/*
 * Holds a title string for a group heading, set once at construction.
 */
namespace DalmeLio.Dialogs.ViewModels.RecentFiles
{
    public class GroupHeader
    {
        private readonly string _title;

        public GroupHeader(string title)
        {
            _title = title;
        }

        public string Title => _title;
    }
}
