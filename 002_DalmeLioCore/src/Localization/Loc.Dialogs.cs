using System;

namespace DalmeLio.Core.Localization
{
    // Texts the dialogs (DalmeLio.Dialogs) build their labels from.
    public static partial class Loc
    {
        /// <summary>Display name of a licence plan (a LicenseTier value).</summary>
        public static string Plan(Enum tier) => Get("Plan_" + tier);

        /// <summary>Suffixes of menu entries: where the result goes, and the shortcut keys.</summary>
        public static string Clipboard => Get("Menu_ToClipboard");

        public static string DotAndSave => Get("Menu_DotAndSave");

        public static string CtrlZ => Get("Menu_CtrlZ");

        public static string CtrlY => Get("Menu_CtrlY");
    }
}
