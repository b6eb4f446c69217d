using DalmeLio.Core.Base;
using Newtonsoft.Json.Linq;

internal static partial class McpTools {
    /// <summary>
    /// The status counts the accounts the tools may reach (FileEntryOperations.IsForeignAccount: the local PC only
    /// while local files are allowed).
    /// </summary>
    private static bool IsCountedAccount(AccountBase account) {
        return account != null && FileEntryOperations.IsForeignAccount(account.ID);
    }

    /// <summary>
    /// One item of a paths array as text (a string as it is, anything else as its JSON text).
    /// </summary>
    private static string ToPathString(JToken item) {
        if (item == null || item.Type == JTokenType.Null) {
            return null;
        }
        return item.Type == JTokenType.String ? (string)item : item.ToString();
    }
}
