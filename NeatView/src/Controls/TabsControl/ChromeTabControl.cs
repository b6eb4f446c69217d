using System;
using System.Windows;
using System.Windows.Controls;

namespace NeatView.Controls.TabsControl
{
    /// <summary>
    /// The tab strip of the main window. Its items are <see cref="ChromeTabItem"/>s (one per open
    /// dialog view model) laid out by a <see cref="ChromeTabPanel"/>; the panel's "+" button
    /// raises <see cref="NewTabClicked"/>.
    /// </summary>
    public class ChromeTabControl : TabControl
    {
        static ChromeTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChromeTabControl), new FrameworkPropertyMetadata(typeof(ChromeTabControl)));
        }

        /// <summary>The manager that opens and closes this control's tabs (set by SetControl).</summary>
        public TabsControlManager TabsControlManager { get; internal set; }

        /// <summary>Raised when the "+" button after the tabs is clicked.</summary>
        public event EventHandler NewTabClicked;

        internal void RaiseNewTabClicked() => NewTabClicked?.Invoke(this, EventArgs.Empty);

        protected override DependencyObject GetContainerForItemOverride() => new ChromeTabItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is ChromeTabItem;
    }
}
