using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace NeatView.Controls
{
    /// <summary>
    /// The main window's menu button: a click opens a menu with <see cref="ItemsSource"/> (menu
    /// items) and, below a separator, the footer made from <see cref="FooterDataTemplate"/> with
    /// the button's DataContext.
    /// </summary>
    public class MainMenu : Button
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(MainMenu), new PropertyMetadata(null));

        public static readonly DependencyProperty FooterDataTemplateProperty =
            DependencyProperty.Register(nameof(FooterDataTemplate), typeof(DataTemplate), typeof(MainMenu), new PropertyMetadata(null));

        public MainMenu()
        {
            Content = "\u2630";
            Padding = new Thickness(10, 0, 10, 0);
            Focusable = false;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>Template of the footer shown under the items (bound to the DataContext).</summary>
        public DataTemplate FooterDataTemplate
        {
            get => (DataTemplate)GetValue(FooterDataTemplateProperty);
            set => SetValue(FooterDataTemplateProperty, value);
        }

        protected override void OnClick()
        {
            base.OnClick();

            var items = new CompositeCollection();
            if (ItemsSource != null)
                items.Add(new CollectionContainer { Collection = ItemsSource });
            if (FooterDataTemplate != null)
            {
                items.Add(new Separator());
                items.Add(new ContentControl { Content = DataContext, ContentTemplate = FooterDataTemplate });
            }

            var menu = new ContextMenu
            {
                ItemsSource = items,
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                DataContext = DataContext,
            };
            menu.IsOpen = true;
        }
    }
}
