using System;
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
        Focusable = true;
    }

    protected override void OnInitialized(EventArgs e)
    {
        Focus();
        base.OnInitialized(e);
    }

    private void RegisterResources()
    {
        Resources.Add("SizeChangeScrollViewerBehavior", new ScaleToResourceConverter(this));
        Resources.Add("MouseWheelBehavior", new BoolToResourceConverter(this));
    }
}
