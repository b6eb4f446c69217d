namespace GoogleDrive
{
    /// <summary>
    /// Resource keys of the icons shown for the drive's special folders (FlatIcon.Get).
    /// </summary>
    internal static class Symbols
    {
        public const string Home = nameof(Home);
        public const string CameraPic_1 = nameof(CameraPic_1);
    }
}
