namespace MusicPlayer
{
    /// <summary>
    /// Resource keys of the brushes the spectrum visualizer paints with (looked up from the view's
    /// resources, like the "V_SpectrumCircle&lt;n&gt;Brush" keys).
    /// </summary>
    internal static class MusicPlayerConfig
    {
        public const string V_BackgroundCircleBrushName = "V_BackgroundCircleBrush";
        public const string V_InnerCircleBrushName = "V_InnerCircleBrush";
        public const string V_InnerCircleStrokeBrushName = "V_InnerCircleStrokeBrush";
        public const string V_CenterDotBrushName = "V_CenterDotBrush";
    }
}
