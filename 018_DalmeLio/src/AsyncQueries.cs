/*
 * Resolves a file entry's account through the shared provider and builds a JSON file-entry object
 * from it, yielding null at any failed step.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using Newtonsoft.Json.Linq;

internal static partial class AsyncQueries
{
    private static AccountBase GetAccount(int accountId)
    {
        if (AccountsProvider.Instance == null)
            return null;

        return AccountsProvider.Instance.Get(accountId);
    }

    private static JObject BuildOpenFileSnippet(FileEntryBase fileEntry)
    {
        AccountBase account = GetAccount(fileEntry.AccountId);
        if (account == null)
            return null;

        // Entries whose account id fails IsForeignAccount produce null even when the account
        // exists.
        if (!FileEntryOperations.IsForeignAccount(fileEntry.AccountId))
            return null;

        return FileToolHandlers.BuildFileEntry(account, fileEntry, true);
    }
}
