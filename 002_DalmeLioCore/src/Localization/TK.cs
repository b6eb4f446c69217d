namespace DalmeLio.Core.Localization
{
    /// <summary>
    /// Localization keys grouped by feature (the key is the dotted path, looked up with Loc.Get).
    /// </summary>
    public static class TK
    {
        public static class Encryption
        {
            public const string CreateEncryptedCopy = "Encryption.CreateEncryptedCopy";
            public const string WarningBeforeEncrypting = "Encryption.WarningBeforeEncrypting";
            public const string NameIsRequired = "Encryption.NameIsRequired";
            public const string RootItemAlreadyExistsWithTheSameNameChoose = "Encryption.RootItemAlreadyExistsWithTheSameNameChoose";
            public const string WarningNameWithoutDalmelioExtension = "Encryption.WarningNameWithoutDalmelioExtension";
            public const string EncryptionFile = "Encryption.EncryptionFile";
            public const string PasswordsDoNotMatch = "Encryption.PasswordsDoNotMatch";
        }

        public static class FileDialogFramework
        {
            public static class ItemButton
            {
                public const string FormatMultipleSelectedItems = "FileDialogFramework.ItemButton.FormatMultipleSelectedItems";
                public const string FormatMultipleSelectedItemsInFolder = "FileDialogFramework.ItemButton.FormatMultipleSelectedItemsInFolder";
            }
        }

        public static class VirtualStorage
        {
            /// <summary>ID of the root of the virtual storage (the list of accounts), which has no folder.</summary>
            public const string Root = "VirtualStorage.Root";
        }
    }
}
