namespace DalmeLio.Browser.Misc
{
    /// <summary>
    /// Literals of DragSelection (imported with <c>using static</c>): the attached property name and
    /// the colours of the selection rectangle on light and on dark skins.
    /// </summary>
    internal static class LiteralConstants
    {
        internal const string enabledString = "Enabled";

        internal const string adornerBackgroundString = "#330078D7";
        internal const string adornerPenString = "#FF0078D7";

        internal const string adornerBackgroundLightString = "#3399CCFF";
        internal const string adornerPenLightString = "#FF99CCFF";
    }
}
