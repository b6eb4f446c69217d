using System;
using System.IO;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;

namespace DalmeLio.Cli.Misc
{
    /// <summary>
    /// A place the CLI works on: <c>remote:&lt;slug&gt;:&lt;account id&gt;/&lt;path&gt;</c>,
    /// <c>remote:&lt;slug&gt;:&lt;account id&gt;:id:&lt;item id&gt;</c> (as the GUI's "copy CLI
    /// reference" writes them; the account id decides, the slug is for people), or a local path,
    /// which is on the local account.
    /// </summary>
    public class StorageUrl
    {
        private const string RemotePrefix = "remote:";
        private const string IdMarker = ":id:";
        private readonly string _text;

        private StorageUrl(string text, AccountBase account, string path, string itemId)
        {
            _text = text;
            Account = account;
            Path = path;
            ItemId = itemId;
        }

        public AccountBase Account { get; }

        /// <summary>
        /// The item's path on the account ("/" is its root); for a local URL the local path.
        /// Null for an item-id reference.
        /// </summary>
        public string Path { get; }

        public string ItemId { get; }

        public bool IsLocal => Account.ID == AccountsProvider.Instance.LocalAccount?.ID;

        public static StorageUrl Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                throw new CliException(2, "empty path");

            if (!IsRemoteText(text))
            {
                var local = AccountsProvider.Instance.LocalAccount
                            ?? throw new CliException(2, "the local storage is not loaded");
                return new StorageUrl(text, local, System.IO.Path.GetFullPath(text), null);
            }

            var rest = text.Substring(RemotePrefix.Length);
            var slugEnd = rest.IndexOf(':');
            if (slugEnd <= 0)
                throw new CliException(2, $"bad storage URL (expected remote:<slug>:<id>/<path>): {text}");
            rest = rest.Substring(slugEnd + 1);

            var idEnd = rest.IndexOfAny(new[] { '/', ':' });
            var idText = idEnd < 0 ? rest : rest.Substring(0, idEnd);
            if (!int.TryParse(idText, out var accountId))
                throw new CliException(2, $"bad account id '{idText}' in: {text}");
            var account = AccountsProvider.Instance.Get(accountId)
                          ?? throw new CliException(3, $"no account with id {accountId}: {text}");

            var remainder = rest.Substring(idText.Length);
            if (remainder.StartsWith(IdMarker, StringComparison.Ordinal))
            {
                var itemId = remainder.Substring(IdMarker.Length);
                if (itemId.Length == 0)
                    throw new CliException(2, $"missing item id in: {text}");
                return new StorageUrl(text, account, null, itemId);
            }
            if (remainder.Length > 0 && remainder[0] != '/')
                throw new CliException(2, $"bad storage URL (expected remote:<slug>:<id>/<path>): {text}");
            return new StorageUrl(text, account, remainder.Length == 0 ? "/" : remainder, null);
        }

        /// <summary>
        /// The URL of an item inside this folder.
        /// </summary>
        public string Child(string name)
        {
            return Combine(IsLocal && !IsRemoteText(_text) ? Path : _text, name);
        }

        /// <summary>
        /// The URL of an item inside the folder of the given URL (a storage URL or a local path).
        /// </summary>
        public static string Combine(string folderUrl, string name)
        {
            return IsRemoteText(folderUrl) ? folderUrl.TrimEnd('/') + "/" + name : System.IO.Path.Combine(folderUrl, name);
        }

        private static bool IsRemoteText(string text) => text.StartsWith(RemotePrefix, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Splits off the last name: the parent's URL and the name.
        /// </summary>
        public (StorageUrl Parent, string Name) Split()
        {
            if (ItemId != null)
                throw new CliException(2, $"an item-id reference has no parent path: {_text}");
            var trimmed = _text.TrimEnd('/', '\\');
            var name = CommonHelper.GetName(trimmed.Replace('\\', '/'));
            var parentText = trimmed.Substring(0, trimmed.Length - name.Length);
            if (string.IsNullOrEmpty(name) || parentText.Length == 0 || parentText.EndsWith(":", StringComparison.Ordinal))
                throw new CliException(2, $"no folder name in: {_text}");
            return (Parse(parentText), name);
        }

        public override string ToString() => _text;
    }
}
