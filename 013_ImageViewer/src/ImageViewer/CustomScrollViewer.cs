/*
 * Scroll viewer that raises RenderSizeChanged with the size details after the base handling of
 * each render size change.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ImageViewer;

public class CustomScrollViewer : ScrollViewer
{
    public event Action<SizeChangedInfo> RenderSizeChanged;
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);
        RenderSizeChanged?.Invoke(sizeInfo);
    }
}
