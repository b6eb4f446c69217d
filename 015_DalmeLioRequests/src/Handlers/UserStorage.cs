using DalmeLio.Core.Services.Storage;

namespace DalmeLio.Requests.Handlers
{
    /// <summary>
    /// The request handlers keep their records in the same "user" database as the BackupSync
    /// module, one collection per record type.
    /// </summary>
    internal static class UserStorage
    {
        public const string DatabaseName = "user";

        public static IDatabase GetUserDatabase(this IStorageService storageService)
        {
            return storageService.GetDatabase(DatabaseName);
        }

        public static IDatabaseCollection<T> GetUserCollection<T>(this IStorageService storageService)
        {
            return storageService.GetUserDatabase().GetCollection<T>();
        }
    }
}
