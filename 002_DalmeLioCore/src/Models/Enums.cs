using System;

namespace DalmeLio.Core.Models
{
    public enum StorageEntryType
    {
        File,
        Directory,
        RootDirectory,
        ParentDirectory,
        Account,
        Bookmark,
        CloudRoot,
        DeleteMarker,
        Dialog,
        Drive,
        DriveRoot,
        EncryptedFolder,
        FavoritesFolder,
        GoogleDrive,
        NonIndexedFile,
        Repository,
        SFTP,
        Share,
        SpecialFolder,
        StorageRoot,
        UpLink,
        Virtual,
        VirtualFolder,
        /// <summary>
        /// Aliases share the value of the member they name, so Dir == Folder == Directory. ToString
        /// of such a value may return any of the names.
        /// </summary>
        Dir = Directory,
        Folder = Directory,
        Parent = ParentDirectory,
        ParentFolder = ParentDirectory,
        Root = RootDirectory,
        RootFolder = RootDirectory,
        // An account's root folder, as ApiBase.GetRootFolder types it.
        AccountRoot = RootDirectory
    }

    /// <summary>
    /// What a provider can copy or move on the server side, without downloading and uploading.
    /// </summary>
    [Flags]
    public enum TransferSupport
    {
        None = 0,
        SameAccount = 1,
        DifferentAccount = 2,
        SameProvider = 4,
        Files = 8,
        Folder = 16,
        SameLevelFolders = 32,
        Rename = 64,
        Server = 128,
        Download = 256,
        /// <summary>
        /// Full is 127: every flag except Server and Download.
        /// </summary>
        Both = SameAccount | DifferentAccount,
        Full = SameAccount | DifferentAccount | SameProvider | Files | Folder | SameLevelFolders | Rename,
        SameAccounts = SameAccount,
        SameProviders = SameProvider,
        File = Files,
        CopyEverywhere = Full,
        /// <summary>
        /// NoDirectTransferBetweenAccounts is SameAccount alone, without DifferentAccount.
        /// </summary>
        NoDirectTransferBetweenAccounts = SameAccount
    }
}
