namespace NeatView.Misc
{
    /// <summary>The colour of a status badge.</summary>
    public enum BadgeColor
    {
        Primary,
        Success,
        Caution,
        Danger,
    }
}
