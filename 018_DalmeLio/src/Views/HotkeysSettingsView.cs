using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using DalmeLio.ViewModels.Settings;
using NeatView.Controls;
using NeatView.Misc;

namespace Views;

public sealed class HotkeysSettingsView : UserControl, IComponentConnector, IStyleConnector
{
    internal NeatView.Controls.SubDialogOverlay Overlay;
    private bool contentLoaded;

    private void Row_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement element || element.DataContext is not HotkeyItemVm item)
            return;

        item.IsEditing = true;

        if (VisualTreeHelper.GetParent(element) is Panel panel)
        {
            foreach (var child in panel.Children)
            {
                if (child is not HotkeyBox hotkeyBox)
                    continue;

                hotkeyBox.Dispatcher.BeginInvoke(new Action(() => hotkeyBox.Focus()));
                break;
            }
        }

        e.Handled = true;
    }

    private static bool FocusParentTab(DependencyObject source)
    {
        var parent = GuiUtils.FindParent<TabControl>(source);

        if (parent?.SelectedItem != null &&
            parent.ItemContainerGenerator.ContainerFromItem(parent.SelectedItem) is UIElement tabButton)
        {
            return tabButton.Focus();
        }

        return false;
    }

    private static HotkeyBox FindHotkeyBox(DependencyObject obj)
    {
        while(obj != null && obj is not HotkeyBox)
        {
            obj = VisualTreeHelper.GetParent(obj);
        }
        return obj as HotkeyBox;
    }

    private void HotkeyBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        if (sender is not FrameworkElement element || element.DataContext is not HotkeyItemVm item)
            return;

        item.IsEditing = false;
    }

    private void HotkeyBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        var hotkeyBox = e.OriginalSource as HotkeyBox ??
                        FindHotkeyBox(e.OriginalSource as DependencyObject);

        if (hotkeyBox == null)
            return;

        switch (e.Key)
        {
        case Key.Tab:
            hotkeyBox.MoveFocus(new TraversalRequest(Keyboard.Modifiers == ModifierKeys.Shift
                ? FocusNavigationDirection.Previous
                : FocusNavigationDirection.Next));
            e.Handled = true;
            break;
        case Key.Escape:
            if (!FocusParentTab(hotkeyBox))
                Keyboard.ClearFocus();

            e.Handled = true;
            break;
        }
    }

    public HotkeysSettingsView(HotkeysSettingsVm viewModel)
    {
        DataContext = viewModel;

        InitializeComponent();
    }

    #region public void InitializeComponent()

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent() {
        if (contentLoaded) {
            return;
        }
        contentLoaded = true;
        System.Uri resourceLocater = new System.Uri(StringTable.Lookup(-1905631633), System.UriKind.Relative);
        System.Windows.Application.LoadComponent(this, resourceLocater);
    }
    
    #endregion
    
    #region IComponentConnector.Connect

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
        if (connectionId == 4)
        {
            this.Overlay = ((NeatView.Controls.SubDialogOverlay)(target));
            return;
        }
        this.contentLoaded = true;
    }

    #endregion
    
    #region IStyleConnector.Connect

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
        switch (connectionId)
        {
        case 1:
            ((System.Windows.Controls.Grid)(target)).PreviewKeyDown += this.HotkeyBox_PreviewKeyDown;
            break;
        case 2:
            ((NeatView.Controls.HotkeyBox)(target)).LostKeyboardFocus += this.HotkeyBox_LostKeyboardFocus;
            break;
        case 3:
            ((System.Windows.Controls.TextBlock)(target)).MouseLeftButtonDown += this.Row_MouseLeftButtonDown;
            break;
        }
    }

    #endregion
}
