/*
 * Runs drawing on a screenshot canvas. SelectTool picks a tool, and BeginStroke, ContinueStroke
 * and EndStroke pass mouse points to it; each finished shape goes onto an undo stack. The shared
 * ToolContext gives tools the canvas, the host element and the callbacks, and reads color and
 * thickness from the view model on each call, so changes there reach the next shape. A text tool
 * keeps pending edits that callers commit, cancel or restyle through the text methods.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DalmeLio.Dialogs.ViewModels;

internal sealed class ScreenshotAnnotator
{
    private readonly ToolContext context;

    private IDrawingTool currentTool;
    private bool isDrawing;
    /// <summary>
    /// Undo moves shapes from here to the redo stack, and any new shape empties the redo stack.
    /// </summary>
    private readonly System.Collections.Generic.Stack<UIElement> undoStack = new System.Collections.Generic.Stack<UIElement>();
    private readonly System.Collections.Generic.Stack<UIElement> redoStack = new System.Collections.Generic.Stack<UIElement>();

    public ScreenshotAnnotator(Canvas canvas, FrameworkElement background, ScreenshotPageViewModel vm, Action onImageChanged)
    {
        var tools = new ToolContext();
        tools.SetCanvas(canvas);
        tools.SetHostElement(background);
        tools.SetColorProvider(() => vm.SelectedColor);
        tools.SetSizeProvider(() => vm.SelectedThicknessValue);
        // Elements a tool reports through this callback join the undo history the same way as
        // shapes from EndStroke.
        tools.SetElementCallback(new Action<UIElement>(PushUndo));
        tools.SetCancelCallback(onImageChanged);
        context = tools;
    }

    public void ShowImage(BitmapSource image) => context.Source = image;

    public Cursor GetCursor() => currentTool?.Cursor ?? Cursors.Arrow;

    public bool HasActiveTool() => currentTool != null;

    public bool CanUndo() => undoStack.Count > 0;
    public bool CanRedo() => redoStack.Count > 0;

    public bool HasPendingText() => (currentTool as TextTool)?.HasEditor() ?? false;
    public bool HasTextToCommit() => (currentTool as TextTool)?.IsEditorFocused() ?? false;
    public void CommitPendingChanges() => (currentTool as TextTool)?.CommitText();
    public void CancelPendingChanges() => (currentTool as TextTool)?.Discard();
    public void ResetTextEditing() => (currentTool as TextTool)?.RefreshStyle();
    
    public void SelectTool(DrawingTool tool)
    {
        // Text still being typed is committed before the old tool is replaced.
        CommitPendingChanges();
        // A stroke still in progress when the tool changes is dropped without calling Finish.
        if (isDrawing)
        {
            currentTool = null;
            isDrawing = false;
        }

        // These classes create a shape here, add it to the canvas,
        // and then modify its appearance and size during mouse movement.
        currentTool = tool switch
        {
            DrawingTool.Highlight => new HighlightTool(context),
            DrawingTool.Rectangle => new RectangleTool(context),
            DrawingTool.Arrow => new ArrowTool(context),
            DrawingTool.Freehand => new FreehandTool(context),
            DrawingTool.Blur => new SelectionTool(context),
            DrawingTool.Text => new TextTool(context),
            _ => null,
        };
    }

    public bool BeginStroke(Point p)
    {
        // Without a tool the stroke is refused and isDrawing stays false, so later moves and
        // mouse-ups are ignored.
        if (currentTool == null) return false;
        currentTool.BeginDrag(p);
        isDrawing = true;
        return true;
    }

    public void ContinueStroke(Point p)
    {
        if (!isDrawing) return;
        currentTool?.UpdateDrag(p);
    }
    
    public void EndStroke(Point p)
    {
        if (!isDrawing) return;
        // Cleared before Finish, so a second mouse-up does nothing.
        isDrawing = false;
        var shape = currentTool?.Finish(p);
        if (shape != null) PushUndo(shape);
    }

    private void PushUndo(UIElement s) { undoStack.Push(s); redoStack.Clear(); } 
    /// <summary>
    /// Undo takes the shape off the canvas but keeps the element, so Redo can add the same one
    /// back.
    /// </summary>
    public void Undo() { if (undoStack.Count == 0) return;  var shape = undoStack.Pop(); context.Canvas().Children.Remove(shape); redoStack.Push(shape); }
    public void Redo() { if (redoStack.Count == 0) return;  var shape = redoStack.Pop(); context.Canvas().Children.Add(shape); undoStack.Push(shape); }
}
