/*
 * Runs real transfers between temp folders with the LocalPC account: a folder-tree copy, an
 * encrypting copy with its decrypting restore, and conflict handling with a pause in the middle.
 * Each test builds the container and then installs a TestAccounts holding only that account, with
 * a NullCache that keeps nothing. A Transfer takes a list of source entries and a target folder
 * entry from the account's connection manager. Its Start returns a task that the tests await for
 * completion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Cache;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.Transfers;
using Xunit;

namespace DalmeLio.Tests
{
    /// <summary>
    /// Test helpers: the accounts list the program's AccountsService (in the exe) would hold,
    /// and a cache that keeps nothing.
    /// </summary>
    public class TestAccounts : IAccountsService
    {
        /// <summary>
        /// The given account becomes both the local account and the only entry, and its type is
        /// registered so GetServiceExportedType can search its assembly.
        /// </summary>
        public TestAccounts(AccountBase local)
        {
            LocalAccount = local;
            Accounts.Add(local);
            AccountTypes.Add(local.GetType());
        }
        public List<AccountBase> Accounts { get; } = new List<AccountBase>();
        public List<Type> AccountTypes { get; } = new List<Type>();
        public AccountBase LocalAccount { get; }
        public AccountBase WebFileAccount => null;
        public AccountBase DynamicFileAccount => null;
        public void Init(string servicesFolder = null) { }
        public void LoadAccounts() { }
        public void LoadServiceType(Type serviceType) { AccountTypes.Add(serviceType); }
        /// <summary>
        /// Matches providerName against the assembly names of registered types and asks each for
        /// Namespace.exportedTypeName, returning the first type found, or null.
        /// </summary>
        public Type GetServiceExportedType(string providerName, string exportedTypeName) =>
            // By its full name (the account's namespace): listing a plug-in's types would load its WPF views.
            AccountTypes.Where(t => t.Assembly.GetName().Name == providerName)
                .Select(t => t.Assembly.GetType(t.Namespace + "." + exportedTypeName)).FirstOrDefault(t => t != null);
        /// <summary>
        /// SingleOrDefault, so two accounts with the same ID would throw.
        /// </summary>
        public AccountBase Get(int id) => Accounts.SingleOrDefault(a => a.ID == id);
        public AccountBase GetCopy(int id) => Get(id);
        public void AddNewAccount(AccountBase account) { Accounts.Add(account); }
        public void Replace(AccountBase oldAccount, AccountBase newAccount) { }
        public void Update(AccountBase account) { }
        public void RemoveAccount(AccountBase account) { Accounts.Remove(account); }
    }

    /// <summary>
    /// Every query reports empty, false or null, and every write is ignored except Rename, which
    /// still updates the entry's name and full name to match the new path.
    /// </summary>
    public class NullCache : ICacheManager
    {
        public void Add(FileEntryBase parent, FileEntryBase source) { }
        public IEnumerable<FileEntryBase> GetContent(FileEntryBase folder) => Enumerable.Empty<FileEntryBase>();
        public List<FileEntryBase> GetFolderContent(FileEntryBase folder) => null;
        public void SetFolderContent(FileEntryBase folder, List<FileEntryBase> content) { }
        public FileEntryBase GetItemByPath(string path, bool loadChildren) => null;
        public IEnumerable<FileEntryBase> GetSubFolders(FileEntryBase parent) => Enumerable.Empty<FileEntryBase>();
        public bool HasContent(FileEntryBase parent) => false;
        public bool HasSubFolders(FileEntryBase parent) => false;
        public bool IsContentRecentlyUpdated(FileEntryBase folder) => false;
        public void Copy(string destinationPath, FileEntryBase item) { }
        public void CreateDirectory(string path, FileEntryBase directory) { }
        public void Remove(string itemId) { }
        public void Rename(FileEntryBase item, string newFullName) { item.Name = DalmeLio.Core.Misc.CommonHelper.GetName(newFullName); item.FullName = newFullName; }
        public void ResetCache() { }
    }

    [Collection("Container")]
    public class LocalPcTransferTests
    {
        [Fact]
        public async Task TransferCopiesAFolderTreeBetweenTwoLocalFolders()
        {
            _ = ContainerFixture.Container;
            var account = new LocalPC.Account { Cache = new NullCache() };
            AccountsProvider.SetProvider(new TestAccounts(account));
            var source = ContainerFixture.TempFolder("source");
            var target = ContainerFixture.TempFolder("target");
            // An empty subfolder is included to check that folders without files are still created
            // in the target.
            Directory.CreateDirectory(Path.Combine(source, "tree", "sub", "empty"));
            File.WriteAllText(Path.Combine(source, "tree", "a.txt"), "alpha");
            // 300000 zero bytes, checked afterwards by length rather than content.
            File.WriteAllBytes(Path.Combine(source, "tree", "sub", "b.bin"), new byte[300000]);

            var manager = account.GetConnectionManager();
            // The source is the tree folder itself, so it is recreated inside target as
            // target/tree.
            var transfer = new Transfer(new List<FileEntryBase> { manager.GetItemByPath(Path.Combine(source, "tree"), true) },
                                        manager.GetItemByPath(target, true));
            await transfer.Start();

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "tree", "a.txt")));
            Assert.Equal(300000, new FileInfo(Path.Combine(target, "tree", "sub", "b.bin")).Length);
            Assert.True(Directory.Exists(Path.Combine(target, "tree", "sub", "empty")));
            // The source file is still there, so the transfer copied rather than moved.
            Assert.True(File.Exists(Path.Combine(source, "tree", "a.txt")));
        }
        [Fact]
        public async Task AnEncryptedCopyIsRestoredWithItsPasswordWhilePlainFilesBesideItAreCopiedAsTheyAre()
        {
            _ = ContainerFixture.Container;
            var account = new LocalPC.Account { Cache = new NullCache() };
            AccountsProvider.SetProvider(new TestAccounts(account));
            var source = ContainerFixture.TempFolder("source");
            var vault = ContainerFixture.TempFolder("vault");
            var target = ContainerFixture.TempFolder("target");
            File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(vault, "plain.txt"), "plain");
            var manager = account.GetConnectionManager();

            var encrypting = new Transfer(new List<FileEntryBase> { manager.GetItemByPath(Path.Combine(source, "a.txt"), false) },
                                          manager.GetItemByPath(vault, true));
            // Encrypts with the password "secret" and 1000 KDF iterations; the file written is
            // a.txt.ftpiex, whose text differs from the plain content.
            encrypting.EnableEncryption(null, new DalmeLio.Core.Models.Encryption.EncryptionSettings { Password = "secret", KdfIterations = 1000 });
            await encrypting.Start();
            Assert.NotEqual("alpha", File.ReadAllText(Path.Combine(vault, "a.txt.ftpiex")));

            // The whole vault folder is copied; RestorePassword lets the transfer turn
            // a.txt.ftpiex back into a.txt, and plain.txt, never encrypted, is copied unchanged.
            var decrypting = new Transfer(new List<FileEntryBase> { manager.GetItemByPath(vault, true) }, manager.GetItemByPath(target, true));
            decrypting.RestorePassword("secret");
            await decrypting.Start();
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, Path.GetFileName(vault), "a.txt")));
            Assert.Equal("plain", File.ReadAllText(Path.Combine(target, Path.GetFileName(vault), "plain.txt")));
        }

        /// <summary>
        /// Gives a fixed answer to every file conflict; the folder-error and free-space questions
        /// are not expected in these tests, so they throw.
        /// </summary>
        private sealed class AnsweringResolver : ITransferConflictResolver
        {
            public FileExistsAction Answer { get; set; }

            public Task<FileExistsAction> ResolveFileExists(FileEntryBase file, FileEntryBase existingFile) => Task.FromResult(Answer);

            public Task<FolderCreationErrorAction> ResolveFolderCreationError(FileEntryBase folder, Exception ex) => throw ex;

            public Task<NotEnoughSpaceAction> ResolveNotEnoughSpace(FreeSpaceChecker checker, long bytesNeeded, FileEntryBase folder) =>
                throw new InvalidOperationException();
        }

        [Fact]
        public async Task AnExistingFileIsSkippedOrReplacedAsAnsweredAndAPausedTransferWaitsForResume()
        {
            _ = ContainerFixture.Container;
            var account = new LocalPC.Account { Cache = new NullCache() };
            AccountsProvider.SetProvider(new TestAccounts(account));
            var source = ContainerFixture.TempFolder("source");
            var target = ContainerFixture.TempFolder("target");
            File.WriteAllText(Path.Combine(source, "a.txt"), "new");
            File.WriteAllText(Path.Combine(target, "a.txt"), "old");
            var manager = account.GetConnectionManager();
            // Builds a fresh Transfer for the same file on each call, since one run skips and
            // another replaces.
            Transfer NewTransfer() => new Transfer(new List<FileEntryBase> { manager.GetItemByPath(Path.Combine(source, "a.txt"), false) },
                                                   manager.GetItemByPath(target, true));

            var skipping = NewTransfer();
            skipping.Resolver = new AnsweringResolver { Answer = FileExistsAction.Skip };
            await skipping.Start();
            Assert.Equal("old", File.ReadAllText(Path.Combine(target, "a.txt")));
            // Skip keeps the old contents and counts the file as skipped once.
            Assert.Equal(1, skipping.SkippedFilesCount);

            var replacing = NewTransfer();
            replacing.Resolver = new AnsweringResolver { Answer = FileExistsAction.Replace };
            // Pauses on the first entry into Transferring; the OldState check stops the handler
            // from pausing again when Resume moves the state from Paused back to Transferring.
            replacing.StateChanged += (sender, e) => { if (e.NewState == TransferState.Transferring && e.OldState != TransferState.Paused) replacing.Pause(); };
            var running = replacing.Start();
            // After up to half a second the task must still be running, showing that Pause holds
            // the transfer instead of ending it.
            await Task.WhenAny(running, Task.Delay(500));
            Assert.False(running.IsCompleted);
            Assert.Equal(TransferState.Paused, replacing.State);
            replacing.Resume();
            // Resume lets the same Start task finish, and the Replace answer overwrites old with
            // new.
            await running;
            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "a.txt")));
        }
    }
}
