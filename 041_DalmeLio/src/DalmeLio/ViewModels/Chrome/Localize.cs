using DalmeLio.Core.Localization;

namespace DalmeLio.ViewModels.Chrome
{
    /// <summary>
    /// Localized words of the settings popup header (version line, trial badge).
    /// </summary>
    internal static class Localize
    {
        public static string Version => Loc.Get(nameof(Version)) + " ";

        public static string Trial => Loc.Get(nameof(Trial));
    }
}
