using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using NeatView.Enum;
using NeatView.Extent;

namespace NeatView.Misc
{
    /// <summary>
    /// A menu item (context menus, toolbars, dialog buttons) with the library's extras: the badge
    /// naming the licence tier a gated command needs.
    /// </summary>
    public class MenuItem : System.Windows.Controls.MenuItem
    {
        public static readonly DependencyProperty RequiredTierBadgeProperty = DependencyProperty.Register(
            nameof(RequiredTierBadge), typeof(string), typeof(MenuItem), new PropertyMetadata(null));

        public static readonly DependencyProperty IsSeparatorProperty = DependencyProperty.Register(
            nameof(IsSeparator), typeof(bool), typeof(MenuItem), new PropertyMetadata(false));

        /// <summary>Set on the items MenuItemFactory.CreateSeparator makes: drawn as a separator line.</summary>
        public bool IsSeparator
        {
            get => (bool)GetValue(IsSeparatorProperty);
            set => SetValue(IsSeparatorProperty, value);
        }

        public static readonly DependencyProperty IsCombinedProperty = DependencyProperty.Register(
            nameof(IsCombined), typeof(bool), typeof(MenuItem), new PropertyMetadata(false));

        /// <summary>Set when the item is one row showing CombinedItems side by side.</summary>
        public bool IsCombined
        {
            get => (bool)GetValue(IsCombinedProperty);
            set => SetValue(IsCombinedProperty, value);
        }

        public static readonly DependencyProperty CombinedItemsProperty = DependencyProperty.Register(
            nameof(CombinedItems), typeof(List<MenuItem>), typeof(MenuItem), new PropertyMetadata(null));

        /// <summary>The items shown together in a combined row.</summary>
        public List<MenuItem> CombinedItems
        {
            get => (List<MenuItem>)GetValue(CombinedItemsProperty);
            set => SetValue(CombinedItemsProperty, value);
        }

        public static readonly DependencyProperty ExtraItemsProperty = DependencyProperty.Register(
            nameof(ExtraItems), typeof(ObservableCollection<MenuItem>), typeof(MenuItem), new PropertyMetadata(null));

        /// <summary>Further actions offered beside the item (a split button's drop-down).</summary>
        public ObservableCollection<MenuItem> ExtraItems
        {
            get => (ObservableCollection<MenuItem>)GetValue(ExtraItemsProperty);
            set => SetValue(ExtraItemsProperty, value);
        }

        public static readonly DependencyProperty IsHighlightedItemProperty = DependencyProperty.Register(
            nameof(IsHighlightedItem), typeof(bool), typeof(MenuItem), new PropertyMetadata(false));

        /// <summary>Set on an item drawn emphasised.</summary>
        public bool IsHighlightedItem
        {
            get => (bool)GetValue(IsHighlightedItemProperty);
            set => SetValue(IsHighlightedItemProperty, value);
        }

        /// <summary>The colour of the item shown as a button (ButtonExtensions.ButtonColor).</summary>
        public ButtonColor ButtonColor
        {
            get => ButtonExtensions.GetButtonColor(this);
            set => ButtonExtensions.SetButtonColor(this, value);
        }

        /// <summary>Text of the tier badge; null shows none.</summary>
        public string RequiredTierBadge
        {
            get => (string)GetValue(RequiredTierBadgeProperty);
            set => SetValue(RequiredTierBadgeProperty, value);
        }
    }
}
