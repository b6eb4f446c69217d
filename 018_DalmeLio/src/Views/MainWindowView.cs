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
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using NeatView.Controls.TabsControl;
using DalmeLio.ViewModels;
using DalmeLio.Views;

namespace Views;

public sealed class MainWindowView : UserControl, IComponentConnector
{
    #region private fields

    private ChromeTabPanel tabPanel;
    private string measuredBadgeText;
    private double measuredBadgeWidth;
    private FrameworkElement visibleBadge;
    internal Button TrialBadge;
    internal Button UpgradeBadge;
    internal Grid TabsGrid;
    internal DalmeLio.Transfers.GUI.Views.TransfersPopupButton TransfersPopup;
    internal DalmeLio.Dialogs.Extras.Views.NotificationButton NotificationButton;
    private bool contentLoaded;

    #endregion

    #region constructor

    public MainWindowView(MainWindowViewModel viewModel)
    {
        DataContext = viewModel;

        InitializeComponent();

        NotificationButton.DataContext = viewModel.Notifications;
        TransfersPopup.DataContext = viewModel.TransfersPopup;

        LayoutUpdated += OnLayoutUpdated;
        viewModel.PropertyChanged += ViewModel_PropertyChanged;
    }

    #endregion

    #region private void UpdateBadgePosition()

    private void UpdateBadgePosition()
    {
        if (this.DataContext is not MainWindowViewModel viewModel)
            return;

        visibleBadge = viewModel.IsTrialBadgeVisible ? TrialBadge :
            viewModel.IsUpgradeBadgeVisible ? UpgradeBadge : null;

        if (visibleBadge != TrialBadge)
            TrialBadge.Visibility = Visibility.Collapsed;

        if (visibleBadge != UpgradeBadge)
            UpgradeBadge.Visibility = Visibility.Collapsed;

        if (visibleBadge == null)
            return;

        var window = Window.GetWindow(this);
        var addButton = GetAddButton(window);

        if (window == null || addButton == null || addButton.IsVisible == false)
        {
            SetBadgeVisibility(show: true);
            return;
        }

        try
        {
            var plusRight = addButton.TransformToVisual(window)
                .Transform(new Point(addButton.ActualWidth, 0))
                .X;
            var titleLeft = TabsGrid.TransformToVisual(window)
                .Transform(new Point(0, 0))
                .X;
            var availableWidth = titleLeft - plusRight - 24;
            var show = availableWidth >= MeasureVisibleBadgeWidth(viewModel.TrialBadgeText + " " + viewModel.UpgradeBadgeText);

            SetBadgeVisibility(show);
        }
        catch (InvalidOperationException)
        {
        }
    }

    #endregion

    #region private double MeasureVisibleBadgeWidth

    private double MeasureVisibleBadgeWidth(string text)
    {
        if (text == measuredBadgeText && measuredBadgeWidth > 0)
        {
            return measuredBadgeWidth;
        }

        var visibility = visibleBadge.Visibility;

        visibleBadge.Visibility = Visibility.Visible;
        visibleBadge.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

        measuredBadgeWidth = visibleBadge.DesiredSize.Width;
        measuredBadgeText = text;

        visibleBadge.Visibility = visibility;

        return measuredBadgeWidth;
    }

    #endregion

    #region private void SetBadgeVisibility

    private void SetBadgeVisibility(bool show)
    {
        if (visibleBadge == null)
            return;

        var visibility = show ? Visibility.Visible : Visibility.Collapsed;

        if (visibleBadge.Visibility != visibility)
            visibleBadge.Visibility = visibility;
    }

    #endregion

    #region private Button GetAddButton

    private Button GetAddButton(Window window)
    {
        if (window == null)
            return null;

        if (tabPanel == null)
            tabPanel = FindVisualChild(window);

        return tabPanel?.AddButton;
    }

    #endregion

    #region private ChromeTabPanel FindVisualChild

    private static ChromeTabPanel FindVisualChild(DependencyObject parent)
    {
        if (parent is ChromeTabPanel tabPanel)
            return tabPanel;

        var childrenCount = VisualTreeHelper.GetChildrenCount(parent);

        for (var i = 0; i < childrenCount; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            var result = FindVisualChild(child);

            if (result != null)
                return result;
        }

        return null;
    }

    #endregion

    #region public void InitializeComponent()

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent() {
        if (contentLoaded) {
            return;
        }
        contentLoaded = true;
        System.Uri uri = new System.Uri(StringTable.Lookup(-1905637868), System.UriKind.Relative);
        System.Windows.Application.LoadComponent(this, uri);
    }
    
    #endregion
    
    #region IComponentConnector.Connect

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
        switch (connectionId)
        {
        case 1:
            this.TrialBadge = ((System.Windows.Controls.Button)(target));
            return;
        case 2:
            this.UpgradeBadge = ((System.Windows.Controls.Button)(target));
            return;
        case 3:
            this.TabsGrid = ((System.Windows.Controls.Grid)(target));
            return;
        case 4:
            this.TransfersPopup = ((DalmeLio.Transfers.GUI.Views.TransfersPopupButton)(target));
            return;
        case 5:
            this.NotificationButton = ((DalmeLio.Dialogs.Extras.Views.NotificationButton)(target));
            return;
        }
        this.contentLoaded = true;
    }

    #endregion
    
    #region private void OnLayoutUpdated

    private void OnLayoutUpdated(object sender, EventArgs e)
    {
        UpdateBadgePosition();
    }

    #endregion

    #region private void ViewModel_PropertyChanged

    private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == StringTable.Lookup(-1905637417) ||
            e.PropertyName == StringTable.Lookup(-1905637398) ||
            e.PropertyName == nameof(MainWindowViewModel.TrialBadgeText) ||
            e.PropertyName == nameof(MainWindowViewModel.UpgradeBadgeText))
        {
            Dispatcher.BeginInvoke(new Action(UpdateBadgePosition));
        }
    }

    #endregion
}
