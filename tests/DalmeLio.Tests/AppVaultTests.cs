/*
 * Runs the app vault end to end. A SensitiveData property is written through a BsonMapper that
 * VaultMapping has configured, then read back raw to see its sealed form, read while the vault is
 * locked and read again after unlocking. The order of calls matters: the vault is initialized
 * before the mapper is used, and each Initialize after a lock-password change acts as a restart.
 */
using System.IO;
using DalmeLio.Core.Base;
using DalmeLio.Core.Security;
using DalmeLio.Core.Services.Storage;
using LiteDB;
using Xunit;

namespace DalmeLio.Tests
{
    [Collection("Container")]
    public class AppVaultTests
    {
        public class Secretive
        {
            public int Id { get; set; }

            [SensitiveData]
            public string Password { get; set; }
        }

        /// <summary>
        /// Its data folder is a fresh temp folder, so the database file stays apart from other
        /// tests, and every directory property points at that same folder.
        /// </summary>
        internal sealed class TestAppInfo : IAppInfoService
        {
            public bool IsFirstLaunch => false;
            public string DataDir { get; } = ContainerFixture.TempFolder("data");
            public string InstallationDir => DataDir;
            public string UserDatabasePath => Path.Combine(DataDir, "user.db");
            public string TempDir => DataDir;
            public string Version => "1.0";
        }

        [Fact]
        public void Secrets_are_sealed_at_rest_and_the_app_lock_guards_them()
        {
            // Installed first because the database path below is built from this provider's data
            // folder.
            AppInfoProvider.Set(new TestAppInfo());
            AppVault.Initialize();
            var mapper = new BsonMapper();
            VaultMapping.Install(mapper);
            var file = Path.Combine(AppInfoProvider.Instance.DataDir, "user.dll");
            using (var db = new LiteDatabase(file, mapper))
                db.GetCollection<Secretive>().Insert(new Secretive { Id = 1, Password = "hunter2" });

            // Opened without the vault mapping, the document shows the field as stored: a string
            // with the vault: prefix, not the plain password.
            using (var raw = new LiteDatabase(file))
                Assert.StartsWith("vault:", raw.GetCollection("Secretive").FindById(1)["Password"].AsString);

            AppVault.SetLockPassword("correct horse");
            AppVault.Initialize();                       // a restart: a vault with a password starts locked
            Assert.True(AppVault.IsLocked);
            Assert.False(AppVault.TryUnlock("wrong"));
            // While the vault is locked, the mapped read gives null for the sealed property rather
            // than the stored text or an error.
            using (var db = new LiteDatabase(file, mapper))
                Assert.Null(db.GetCollection<Secretive>().FindById(1).Password);
            Assert.True(AppVault.TryUnlock("correct horse"));
            using (var db = new LiteDatabase(file, mapper))
                Assert.Equal("hunter2", db.GetCollection<Secretive>().FindById(1).Password);

            // Removing the lock needs the current password, and after the next Initialize the
            // vault starts unlocked.
            Assert.True(AppVault.TryRemoveLockPassword("correct horse"));
            AppVault.Initialize();
            Assert.False(AppVault.IsLocked);
        }
    }
}
