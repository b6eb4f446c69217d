/*
 * Adds four wizard keys to the partial LocKeys class; each constant's value equals its own name,
 * so identifier and lookup key match.
 */
namespace DalmeLio.Core.Localization
{
    /// <summary>
    /// Keys of the add-account wizard (DalmeLio.Dialogs).
    /// </summary>
    public static partial class LocKeys
    {
        public const string AccAdd_Provider_Local_Head = "AccAdd_Provider_Local_Head";
        public const string AccAdd_Provider_MiscellaneousSystems_Head = "AccAdd_Provider_MiscellaneousSystems_Head";
        public const string SignUp = "SignUp";
        public const string Other = "Other";
    }
}
