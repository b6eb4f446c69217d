using System;
using System.Collections;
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
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using DalmeLio.ViewModels.Dashboard;

namespace Views;

public sealed partial class ReorderStoragesDialogView : UserControl, IComponentConnector
{
    #region private fields

    /// <summary>The start point for mouse dragging.</summary>
    private Point dragStartPoint;
    /// <summary>A value indicating whether we're dragging now.</summary>
    private bool isDragging;
    /// <summary>The item we're dragging.</summary>
    private object draggedItem;
    /// <summary>The adorner that shows the dragged item.</summary>
    private DragAdorner dragAdorner;
    internal ListBox StorageList;
    private bool contentLoaded;

    #endregion

    #region constructor

    public ReorderStoragesDialogView(ReorderStoragesDialogViewModel viewModel)
    {
        DataContext = viewModel;

        InitializeComponent();

        StorageList.PreviewMouseLeftButtonDown += StorageList_PreviewMouseLeftButtonDown;
        StorageList.MouseMove += StorageList_MouseMove;
        StorageList.PreviewMouseLeftButtonUp += StorageList_PreviewMouseLeftButtonUp;
        StorageList.MouseLeave += StorageList_MouseLeave;
    }
    #endregion
    #region private void StorageList_PreviewMouseLeftButtonDown

    /// <summary>
    /// Records the start of any potential drag operation
    /// </summary>
    private void StorageList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        dragStartPoint = e.GetPosition(StorageList);

        var item = GetItemAtPosition(e.GetPosition(StorageList));

        if (item != null)
        {
            draggedItem = item.Content;
        }
    }

    #endregion
    #region private void StorageList_MouseMove

    /// <summary>
    /// Detect a drag gesture
    /// </summary>
    private void StorageList_MouseMove(object sender, MouseEventArgs e)
    {
        // If the mouse button isn't pressed, or there's no item, then nothing
        if (e.LeftButton != MouseButtonState.Pressed || draggedItem == null)
        {
            return;
        }

        if (!isDragging)
        {
            var currentPosition = e.GetPosition(StorageList);

            if (Math.Abs(currentPosition.X - dragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(currentPosition.Y - dragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                this.StartDrag();
            }
        }

        if (isDragging)
        {
            var currentPosition = e.GetPosition(StorageList);
            dragAdorner?.UpdatePosition(currentPosition);

            var item = GetItemAtPosition(currentPosition);

            if (item != null && item.Content != draggedItem)
            {
                object targedItemContent = item.Content;
                this.MoveDraggedItem(targedItemContent);
            }
        }
    }

    #endregion
    #region private void StorageList_PreviewMouseLeftButtonUp

    private void StorageList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        EndDrag();
    }

    #endregion
    #region private void StorageList_MouseLeave

    private void StorageList_MouseLeave(object sender, MouseEventArgs e)
    {
        if (isDragging == true)
        {
            EndDrag();
        }
    }

    #endregion

    #region Move items and manage adorner

    #region private void StartDrag

    private void StartDrag()
    {
        isDragging = true;
        StorageList.CaptureMouse();

        var listBoxItem = GetListBoxItem(draggedItem);

        if (listBoxItem != null)
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(StorageList);
            if (adornerLayer != null)
            {
                dragAdorner = new DragAdorner(StorageList, listBoxItem);
                adornerLayer.Add(dragAdorner);
            }
        }
    }

    #endregion
    #region private void EndDrag

    private void EndDrag()
    {
        if (isDragging == true)
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(StorageList);
            if (adornerLayer != null && dragAdorner != null)
            {
                adornerLayer.Remove(dragAdorner);
                dragAdorner = null;
            }

            StorageList?.ReleaseMouseCapture();
            isDragging = false;
        }

        draggedItem = null;
        dragStartPoint = default;
    }

    #endregion

    /// <summary>
    /// Moves the currently dragged item to position of target item
    /// </summary>
    private void MoveDraggedItem(object targetItem)
    {
        if (StorageList.ItemsSource != null)
        {
            var items = StorageList.ItemsSource as IList;

            if (items == null || items.IsReadOnly || items.IsFixedSize)
            {
                return;
            }

            int oldIndex = items.IndexOf(draggedItem);
            int newIndex = items.IndexOf(targetItem);

            if (oldIndex < 0 || newIndex < 0 || oldIndex == newIndex)
            {
                return;
            }

            items.RemoveAt(oldIndex);
            items.Insert(newIndex, draggedItem);
        }
        else
        {
            var items = StorageList.Items;

            int oldIndex = items.IndexOf(draggedItem);
            int newIndex = items.IndexOf(targetItem);
            if (oldIndex < 0 || newIndex < 0 || oldIndex == newIndex)
            {
                return;
            }
            items.RemoveAt(oldIndex);
            items.Insert(newIndex, draggedItem);
        }
    }

    #endregion

    #region Visual layout utilities

    private ListBoxItem GetListBoxItem(object item)
    {
        return StorageList?.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
    }
    private static T FindAncestor<T>(DependencyObject source) where T : DependencyObject
    {
        while (source != null)
        {
            var ret = source as T;
            if (ret != null)
            {
                return ret;
            }
            source = VisualTreeHelper.GetParent(source);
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
        System.Uri resourceLocater = new System.Uri(StringTable.Lookup(-1905638722), System.UriKind.Relative);
        System.Windows.Application.LoadComponent(this, resourceLocater);
    }
    
    #endregion
    
    #region IComponentConnector.Connect

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
        if (connectionId == 1)
        {
            this.StorageList = ((System.Windows.Controls.ListBox)(target));
            return;
        }
        this.contentLoaded = true;
    }

    #endregion
    
    /// <summary>
    /// Implements a simple adorner for dragging
    /// </summary>
    private sealed partial class DragAdorner : Adorner
    {
        /// <summary>The drag content.</summary>
        private readonly VisualBrush contentBrush;

        /// <summary>The rectangle background behind the drag content.</summary>
        private readonly Brush backgroundBrush;

        /// <summary>A point for the content to follow.</summary>
        private Point position;

        /// <summary>The content's size.</summary>
        private readonly Size contentSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="DragAdorner"/> class .
        /// </summary>
        public DragAdorner(UIElement adornedElement, UIElement visualBrush)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
            contentBrush = new VisualBrush(visualBrush)
            {
                Opacity = 1.0,
                Stretch = Stretch.None,
            };
            contentSize = visualBrush.RenderSize;

            // Find selection brush,
            object resource = Application.Current.Resources["ListBoxSelectedBrush"];
            backgroundBrush = resource as Brush;
        }

        protected override void OnRender(DrawingContext dc)
        {
            var rc = new Rect(position.X - contentSize.Width / 2, position.Y - contentSize.Height / 2, contentSize.Width, contentSize.Height);

            if (backgroundBrush != null)
            {
                dc.DrawRoundedRectangle(backgroundBrush, null, rc, 10, 10);
            }

            dc.DrawRoundedRectangle(contentBrush, null, rc, 10, 10);
        }
    }
}
