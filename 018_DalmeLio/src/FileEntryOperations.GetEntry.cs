using System.Threading.Tasks;

using DalmeLio.Core.Base;
using DalmeLio.Core.Models;

internal static partial class FileEntryOperations
{
    /// <summary>
    /// The entry an AccountPath names, through the account's provider API: by its file id when it has one
    /// (a missing id always throws), otherwise by its path (a missing path gives null unless
    /// <paramref name="throwIfMissing"/>).
    /// </summary>
    public static async Task<FileEntryBase> GetEntryAsync(AccountPath itemId, bool throwIfMissing)
    {
        ValidateLocalFilesAccess(itemId);

        ApiBase api = itemId.GetAccount().GetApi();

        return itemId.HasFileId()
            ? await GetItemByIdAsync(itemId, api)
            : await ResolvePathAsync(itemId, api, throwIfMissing);
    }
}
