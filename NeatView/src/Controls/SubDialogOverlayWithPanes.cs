using System.Windows.Controls;

namespace NeatView.Controls
{
    /// <summary>
    /// The layer an in-browser dialog is shown on: it fills the browser page and holds the
    /// <see cref="MainOverlay"/> the dialog goes to.
    /// </summary>
    public class SubDialogOverlayWithPanes : Grid
    {
        public SubDialogOverlayWithPanes()
        {
            MainOverlay = new SubDialogOverlay();
            Children.Add(MainOverlay);
        }

        /// <summary>The overlay the dialog is shown on.</summary>
        public SubDialogOverlay MainOverlay { get; }
    }
}
