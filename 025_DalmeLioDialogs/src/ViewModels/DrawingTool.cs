namespace DalmeLio.Dialogs.ViewModels
{
    /// <summary>
    /// Annotation tool chosen on the screenshot page; None lets the left button pan the image.
    /// </summary>
    public enum DrawingTool
    {
        None,
        Highlight,
        Rectangle,
        Arrow,
        Freehand,
        Blur,
        Text
    }
}
