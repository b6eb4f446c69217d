/*
 * Adds an attachable MultiSelectOnClick flag for a ListBox. Turning it on hooks a preview
 * left-click handler that toggles the clicked item's data in SelectedItems and marks the event
 * handled. Turning it off unhooks that handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NeatView.Misc;

namespace DalmeLio.Dialogs.Misc;

/// <summary>
/// Attached behavior for a <c>ListBox</c>: a plain left click toggles the clicked item into/out of
/// the selection (multi-select). A ListBox in single selection mode is switched to multiple selection.
/// </summary>
public static class ListBoxMultiSelect {

    public static readonly DependencyProperty MultiSelectOnClickProperty =
        DependencyProperty.RegisterAttached(
            "MultiSelectOnClick",
            typeof(bool),
            typeof(ListBoxMultiSelect),
            new PropertyMetadata(false, OnMultiSelectOnClickChanged));

    public static bool GetMultiSelectOnClick(DependencyObject obj) => (bool)obj.GetValue(MultiSelectOnClickProperty);
    public static void SetMultiSelectOnClick(DependencyObject obj, bool value) => obj.SetValue(MultiSelectOnClickProperty, value);

    private static void OnMultiSelectOnClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        if (d is not ListBox listBox) {
            return;
        }
        var newValue = (bool)e.NewValue;
        var oldValue = (bool)e.OldValue;
        // The handler is only added when the value changes from false to true, and only removed
        // when it changes from true to false, so repeated sets never subscribe twice.
        if (newValue && !oldValue) {
            AttachHandler(listBox);
        } else if (!newValue && oldValue) {
            DetachHandler(listBox);
        }
    }

    private static void AttachHandler(ListBox listBox) {
        // Only Single mode is switched to Multiple. Extended mode is left as it is.
        if (listBox.SelectionMode == SelectionMode.Single) {
            listBox.SelectionMode = SelectionMode.Multiple;
        }
        listBox.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
    }

    /// <summary>
    /// Detaching leaves SelectionMode as it was changed by AttachHandler.
    /// </summary>
    private static void DetachHandler(ListBox listBox) {
        listBox.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
    }

    private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
        if (sender is not ListBox listBox) {
            return;
        }
        // The handler climbs from the clicked element up to its ListBoxItem. Clicks on empty
        // space, or on a source that is not a FrameworkElement, fall through to the ListBox's
        // normal handling.
        var item = e.OriginalSource is FrameworkElement d
            ? GuiUtils.FindParent<ListBoxItem>(d)
            : null;
        var data = item?.DataContext;
        if (data is null) {
            return;
        }
        if (listBox.SelectedItems.Contains(data)) {
            listBox.SelectedItems.Remove(data);
        } else {
            listBox.SelectedItems.Add(data);
        }
        // Marking the preview event handled stops the ListBox's own click selection from undoing
        // the toggle.
        e.Handled = true;
    }
}
