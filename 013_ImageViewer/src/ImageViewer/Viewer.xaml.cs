using System;
using System.Windows;
using System.Windows.Controls;
using DalmeLio.Core.Misc;
namespace ImageViewer;

public partial class Viewer : UserControl
{
    public Viewer(App app)
    {
        DataContext = new ImageViewerViewModel(app, this).BuildUp();
        RegisterResources();
        InitializeComponent();
        // Nothing else runs the view model's LoadedCommand; it wires the named parts and loads the
        // first image, once (Loaded comes again each time the view re-enters the tree).
        RoutedEventHandler onLoaded = null;
        onLoaded = (sender, e) => { Loaded -= onLoaded; ((ImageViewerViewModel)DataContext).LoadedCommand.Execute(e); };
        Loaded += onLoaded;
        Focusable = true;
    }

    protected override void OnInitialized(EventArgs e)
    {
        Focus();
        base.OnInitialized(e);
    }

    /// <summary>
    /// Added before InitializeComponent so these keys exist while the markup loads. Each converter
    /// gets this view.
    /// </summary>
    private void RegisterResources()
    {
        Resources.Add("SizeChangeScrollViewerBehavior", new ScaleToResourceConverter(this));
        Resources.Add("MouseWheelBehavior", new BoolToResourceConverter(this));
    }
}
