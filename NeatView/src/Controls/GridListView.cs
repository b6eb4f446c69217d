using System.Windows.Controls;

namespace NeatView.Controls
{
    /// <summary>
    /// A list view for tabular dialogs (history, activity, log): a <see cref="ListView"/> that
    /// shows its items through a <see cref="GridView"/> when one is set, and keeps the selected
    /// item in view.
    /// </summary>
    public class GridListView : ListView
    {
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem != null && IsLoaded)
                ScrollIntoView(SelectedItem);
        }
    }
}
