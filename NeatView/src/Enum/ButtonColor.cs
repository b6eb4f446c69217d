namespace NeatView.Enum
{
    /// <summary>The colour style of a button (ButtonExtensions.ButtonColor).</summary>
    public enum ButtonColor
    {
        Default,
        Primary,
        Accent,
        Success,
        Blue,
        Green,
        Red,
    }
}
