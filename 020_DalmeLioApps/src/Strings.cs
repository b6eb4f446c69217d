/*
 * Supplies the apps' string resources as static properties. The first group returns each key
 * itself through nameof, so callers get the key and not a translated text. The second group looks
 * up the current language's text through Loc.Get on every read. The two constants are plain text
 * and are never looked up.
 */
using DalmeLio.Core.Localization;

namespace DalmeLio.Apps
{
    /// <summary>
    /// The apps' string resources: each key and, for the ones shown as they are, its text from the
    /// current language.
    /// </summary>
    public static class Strings
    {
        public const string HostMountPrefix = "HostMount:";
        public const string RootAppendageText = " (Root)";

        /// <summary>
        /// Each of these yields its own name; for example, OpenWithDialogTitle yields the text
        /// "OpenWithDialogTitle".
        /// </summary>
        public static string OpenWithDialogTitle => nameof(OpenWithDialogTitle);
        public static string OpenAsDialogTitle => nameof(OpenAsDialogTitle);
        public static string OpenWithDialogSubmitButton => nameof(OpenWithDialogSubmitButton);
        public static string OpenAsDialogSubmitButton => nameof(OpenAsDialogSubmitButton);
        public static string OpenWithDialogSubTitle => nameof(OpenWithDialogSubTitle);
        public static string OpenAsDialogSubTitle => nameof(OpenAsDialogSubTitle);
        public static string NetMotionAppType => nameof(NetMotionAppType);
        public static string OtherAppType => nameof(OtherAppType);
        public static string PreparingDownloadsStatus => nameof(PreparingDownloadsStatus);
        public static string VerifyingSelectedFilesStatus => nameof(VerifyingSelectedFilesStatus);

        /// <summary>
        /// The lookup runs anew on each read, so the text follows the language in effect at the
        /// moment of the call.
        /// </summary>
        public static string FailedToOpenApps => Loc.Get(nameof(FailedToOpenApps));
        public static string FailedToOpenAppsText => Loc.Get(nameof(FailedToOpenAppsText));
        public static string DownloadErrorTitle => Loc.Get(nameof(DownloadErrorTitle));
        public static string SelectedFilesNotDownloaded => Loc.Get(nameof(SelectedFilesNotDownloaded));
        public static string DownloadRejectedText0 => Loc.Get(nameof(DownloadRejectedText0));
        public static string OpeningFileStatus => Loc.Get(nameof(OpeningFileStatus));
        public static string Downloaded => Loc.Get(nameof(Downloaded));
    }
}
