namespace DalmeLio.Dialogs
{
    /// <summary>
    /// Stroke width steps offered on the screenshot page, in ascending order.
    /// </summary>
    public enum DrawingThicknessLevel
    {
        Small,
        Medium,
        Large
    }
}
