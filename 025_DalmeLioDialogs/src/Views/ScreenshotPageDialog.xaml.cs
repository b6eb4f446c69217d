/*
 * Shows a captured screenshot for annotation and routes mouse and keyboard input to a
 * ScreenshotAnnotator created on first load. With a drawing tool active, left-button presses on
 * drawingCanvas become strokes. Otherwise a left drag, or a middle drag at any time, pans
 * canvasScrollViewer using the start point and offsets recorded on press. The preview key handler
 * gives waiting text first claim, then Ctrl shortcuts, then single-key tool toggles. Internal
 * methods let callers swap the bitmap, change the tool and commit or reset edits, and all of them
 * do nothing until the annotator exists.
 */
using DalmeLio.Dialogs.ViewModels;
using NeatView.Misc;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace DalmeLio.Dialogs.Views
{
    public partial class ScreenshotPageDialog
    {
        private readonly ScreenshotPageViewModel viewModel;
        /// <summary>
        /// Stays null until the first Loaded event. Every use is null-checked, so calls made before
        /// loading are silently ignored.
        /// </summary>
        private ScreenshotAnnotator annotationController;
        /// <summary>
        /// The pointer position at pan start, in canvasScrollViewer coordinates. Together with the
        /// two offsets below, it is written by OnStartPanning_ and read by the mouse-move handler
        /// while the viewer holds capture.
        /// </summary>
        private Point middlePanStart;
        private double middlePanStartOffsetX = 1.0;
        private double middlePanStartOffsetY = 1.0;

        public ScreenshotPageDialog(ScreenshotPageViewModel dx)
        {
            DataContext = viewModel = dx;
            InitializeComponent();
            Loaded += OnLoaded_;
        }

        /// <summary>
        /// Loaded can fire more than once, so the annotator is built only once, but the view
        /// model's current bitmap is shown again on every load. The callback hands focus back to
        /// this dialog. Focusable is set before Focus, otherwise the Focus call would fail.
        /// </summary>
        private void OnLoaded_(object sender, RoutedEventArgs e)
        {
            if (annotationController == null)
            {
                annotationController = new ScreenshotAnnotator(
                    drawingCanvas,
                    canvasGrid,
                    viewModel,
                    () =>
                    {
                        Focus();
                    });
            }

            annotationController.ShowImage(viewModel.BitmapSource);
            ApplyDrawingCursor_();

            Focusable = true;
            Focus();
        }

        /// <summary>
        /// Has no effect before the first load. At that point the image comes from
        /// viewModel.BitmapSource instead.
        /// </summary>
        internal void SetBitmap(BitmapSource image)
        {
            annotationController?.ShowImage(image);
        }

        /// <summary>
        /// The cursor is updated after the tool changes, so it always matches the tool now
        /// selected.
        /// </summary>
        internal void SetDrawingTool(DrawingTool tool)
        {
            annotationController?.SelectTool(tool);
            ApplyDrawingCursor_();
        }

        internal void FinishEditing()
        {
            annotationController?.ResetTextEditing();
        }

        /// <summary>
        /// Pending edits are committed first, and then UpdateLayout makes canvasGrid measure and
        /// arrange at once, not on a later layout pass.
        /// </summary>
        internal void RefreshEditor()
        {
            annotationController?.CommitPendingChanges();
            canvasGrid.UpdateLayout();
        }

        private void ApplyDrawingCursor_()
        {
            // Comparing with true also covers a null annotator, so the cursor falls back to Arrow
            // before loading or when no tool is active.
            canvasGrid.Cursor = annotationController?.HasActiveTool() == true
                ? annotationController.GetCursor()
                : Cursors.Arrow;
        }

        /// <summary>
        /// With a tool active, a press on a scroll bar is left alone so the bar still works. A
        /// press while text waits to be committed does not start a stroke. The event is marked
        /// handled only when BeginStroke accepts the point. Without a tool, a left press starts
        /// panning unless it lands on a scroll bar.
        /// </summary>
        private void OnImagePreviewMouseLeftButtonDown_(object sender, MouseButtonEventArgs e)
        {
            if (annotationController?.HasActiveTool() == true)
            {
                if (IsOnScrollBar_(e.OriginalSource))
                    return;

                if (annotationController.HasTextToCommit())
                    return;

                var pos = e.GetPosition(drawingCanvas);
                if (annotationController.BeginStroke(pos))
                {
                    try
                    {
                        // Capture keeps move and up events on the canvas while the pointer leaves
                        // it. If capture fails, the error is swallowed, and the move and up
                        // handlers then skip the stroke because IsMouseCaptured is false.
                        drawingCanvas.CaptureMouse();
                    }
                    catch
                    {
                        // Ignore
                    }
                    e.Handled = true;
                }
                return;
            }

            if (IsOnScrollBar_(e.OriginalSource))
                return;

            OnStartPanning_(e);
        }

        /// <summary>
        /// The middle button pans whether or not a drawing tool is active, and handling the event
        /// keeps it from going any further.
        /// </summary>
        private void OnImagePreviewMouseMiddleButtonDown_(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Middle) return;
            OnStartPanning_(e);
            e.Handled = true;
        }

        /// <summary>
        /// Releasing capture ends the pan, since the move handler only scrolls while
        /// canvasScrollViewer holds capture.
        /// </summary>
        private void OnImagePreviewMouseMiddleButtonUp_(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Middle) return;
            canvasScrollViewer.ReleaseMouseCapture();
            e.Handled = true;
        }

        /// <summary>
        /// Each move works out the scroll offset from these saved values, not from the previous
        /// move, so the pan stays tied to the press point. A capture failure is ignored, and then
        /// the pan simply never starts.
        /// </summary>
        private void OnStartPanning_(MouseEventArgs e)
        {
            try
            {
                middlePanStart = e.GetPosition(canvasScrollViewer);
                middlePanStartOffsetX = canvasScrollViewer.HorizontalOffset;
                middlePanStartOffsetY = canvasScrollViewer.VerticalOffset;

                canvasScrollViewer.CaptureMouse();
            }
            catch
            {
                // Ignore
            }
        }

        /// <summary>
        /// Walks up from the event source looking for a ScrollBar ancestor. A source that is not a
        /// UIElement, or any exception on the way, counts as not on a scroll bar.
        /// </summary>
        private static bool IsOnScrollBar_(object originalSource)
        {
            try
            {
                return originalSource is UIElement element &&
                       NeatView.Misc.GuiUtils.FindParent<ScrollBar>(element) != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// An active stroke takes priority, but only while the canvas holds capture. Otherwise,
        /// while panning, the offset is the start offset plus how far the pointer has moved back.
        /// For example, a press at X=100 with HorizontalOffset 200, then a move to X=80, scrolls to
        /// 220, so the content follows the pointer.
        /// </summary>
        private void OnImagePreviewMouseMove_(object sender, MouseEventArgs e)
        {
            if (annotationController?.HasActiveTool() == true && drawingCanvas.IsMouseCaptured)
            {
                annotationController.ContinueStroke(e.GetPosition(drawingCanvas));
                return;
            }

            if (canvasScrollViewer.IsMouseCaptured)
            {
                var middleScalePosition = e.GetPosition(canvasScrollViewer);
                canvasScrollViewer.ScrollToHorizontalOffset(middlePanStartOffsetX + (middlePanStart.X - middleScalePosition.X));
                canvasScrollViewer.ScrollToVerticalOffset(middlePanStartOffsetY + (middlePanStart.Y - middleScalePosition.Y));
            }
        }

        /// <summary>
        /// Finishes the stroke at the release point and then frees the canvas. Without an active
        /// stroke, it ends a left-button pan by releasing the scroll viewer. Middle-button release
        /// is handled separately.
        /// </summary>
        private void OnImagePreviewMouseLeftButtonUp_(object sender, MouseButtonEventArgs e)
        {
            if (annotationController?.HasActiveTool() == true && drawingCanvas.IsMouseCaptured)
            {
                annotationController.EndStroke(e.GetPosition(drawingCanvas));
                drawingCanvas.ReleaseMouseCapture();
                return;
            }

            canvasScrollViewer.ReleaseMouseCapture();
        }

        internal void RefreshFocusBorder()
        {
            ToastAnimator.AnimateIn(focusBorder);
        }

        public void Undo()
        {
            annotationController?.Undo();
        }

        public void Redo()
        {
            annotationController?.Redo();
        }

        /// <summary>
        /// Both return false while the annotator does not exist yet.
        /// </summary>
        public bool CanUndo() => annotationController?.CanUndo() ?? false;
        public bool CanRedo() => annotationController?.CanRedo() ?? false;

        private static void ExecuteIfPossible_(ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        private void OnPreviewKeyDown_(object sender, KeyEventArgs e)
        {
            HandlePreviewKeyDown_(e);
        }

        /// <summary>
        /// The order matters. While text is pending, only Escape, which cancels, and Enter without
        /// Shift, which commits, are handled. Every other key, Shift+Enter included, returns
        /// unhandled so it reaches the text being typed. Any Ctrl combination then returns after
        /// its switch, so keys like Ctrl+A never reach the plain tool toggles.
        /// </summary>
        private void HandlePreviewKeyDown_(KeyEventArgs e)
        {
            var ctrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            var shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

            if (annotationController?.HasPendingText() == true)
            {
                if (e.Key == Key.Escape)
                {
                    annotationController.CancelPendingChanges();
                    e.Handled = true;
                }
                else if (e.Key == Key.Return && !shift)
                {
                    annotationController.CommitPendingChanges();
                    e.Handled = true;
                }
                return;
            }

            if (ctrl)
            {
                switch (e.Key)
                {
                    // Shift chooses between quick-share and save, and the key is handled either
                    // way, even if the command cannot run.
                    case Key.S:
                        if (shift)
                        {
                            ExecuteIfPossible_(viewModel.QuickShareCommand, null);
                        }
                        else
                        {
                            ExecuteIfPossible_(viewModel.SaveCommand, null);
                        }
                        e.Handled = true;
                        break;

                    case Key.C:
                        ExecuteIfPossible_(viewModel.CopyCommand, copyButton);
                        e.Handled = true;
                        break;

                    // Undo and redo call the annotator directly instead of going through a
                    // command. Ctrl+Shift+Z and Ctrl+Y both redo, and both do nothing before load.
                    case Key.Z:
                        if (shift)
                            annotationController?.Redo();
                        else
                            annotationController?.Undo();
                        e.Handled = true;
                        break;

                    case Key.Y:
                        annotationController?.Redo();
                        e.Handled = true;
                        break;
                }

                return;
            }

            // Plain keys toggle the view model's tool flags, so pressing the same letter twice
            // switches that tool off again. Escape clears the tool. Shift is not checked here, so
            // Shift+A toggles the arrow too.
            switch (e.Key)
            {
                case Key.Escape:
                    viewModel.SelectedTool = DrawingTool.None;
                    e.Handled = true;
                    break;
                case Key.A:
                    viewModel.IsArrowSelected = !viewModel.IsArrowSelected;
                    e.Handled = true;
                    break;

                case Key.R:
                    viewModel.IsRectangleSelected = !viewModel.IsRectangleSelected;
                    e.Handled = true;
                    break;

                case Key.H:
                    viewModel.IsHighlightSelected = !viewModel.IsHighlightSelected;
                    e.Handled = true;
                    break;

                case Key.D:
                    viewModel.IsFreehandSelected = !viewModel.IsFreehandSelected;
                    e.Handled = true;
                    break;

                case Key.B:
                    viewModel.IsBlurSelected = !viewModel.IsBlurSelected;
                    e.Handled = true;
                    break;

                case Key.T:
                    viewModel.IsTextSelected = !viewModel.IsTextSelected;
                    e.Handled = true;
                    break;

                // The brackets step the thickness down or up by one, and comma and period step the
                // colour. What happens past either end is up to the view model's Cycle methods.
                case Key.OemOpenBrackets:
                    viewModel.CycleThickness(-1);
                    e.Handled = true;
                    break;

                case Key.OemCloseBrackets:
                    viewModel.CycleThickness(1);
                    e.Handled = true;
                    break;

                case Key.OemComma:
                    viewModel.CycleColor(-1);
                    e.Handled = true;
                    break;

                case Key.OemPeriod:
                    viewModel.CycleColor(1);
                    e.Handled = true;
                    break;
            }
        }
    }
}
