/*
 * Builds the text references for a storage account that go to the clipboard, in a path form and a
 * native-id form. Both forms start with a readable slug made from the account's title or, failing
 * that, its provider name, followed by the account ID. The slug is ASCII-only: accents are
 * dropped, and every other character is treated as a separator.
 */
using System;
using System.Globalization;
using System.Text;
using DalmeLio.Core.Base;

namespace DalmeLio.Dialogs.Misc;

/// <summary>
/// Builds storage references for clipboard output:
/// <c>remote:&lt;slug&gt;:&lt;storageId&gt;/&lt;full/path/with/dashes&gt;</c> and <c>remote:&lt;slug&gt;:&lt;storageId&gt;:id:&lt;native-id&gt;</c>.
/// </summary>
public static class CliReferenceSlug {

    public static string BuildReference(AccountBase account, string fullName) {
        var slug = BuildSlug(account.Title, account.ProviderDisplayName);
        return $"remote:{slug}:{account.ID}/{fullName}";
    }

    public static string BuildIdReference(AccountBase account, string nativeId) {
        var slug = BuildSlug(account.Title, account.ProviderDisplayName);
        return $"remote:{slug}:{account.ID}:id:{nativeId}";
    }

    /// <summary>
    /// Lowercase, diacritics stripped, runs of non-alphanumerics collapsed to single dashes.
    /// </summary>
    public static string BuildSlug(string title, string providerFallback) {
        // If the title gives nothing usable, for example it is blank or written only in Cyrillic
        // letters, the provider name is tried next, and the literal "remote" is the last fallback,
        // so the slug is never empty.
        var slug = NormalizeSlug(title);
        if (slug.Length == 0) {
            slug = NormalizeSlug(providerFallback);
        }
        return slug.Length > 0 ? slug : "remote";
    }

    private static string NormalizeSlug(string value) {
        if (string.IsNullOrWhiteSpace(value)) {
            return string.Empty;
        }
        // FormD splits an accented letter into its base letter plus a combining mark, and the mark
        // is then skipped. For example, "é" becomes "e".
        var normalized = value.Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder(normalized.Length);
        var separatorPending = false;
        foreach (var ch in normalized) {
            var cat = CharUnicodeInfo.GetUnicodeCategory(ch);
            if (cat == UnicodeCategory.NonSpacingMark) {
                continue;
            }
            char mapped;
            if (ch is >= 'a' and <= 'z' or >= '0' and <= '9') {
                mapped = ch;
            } else if (ch is >= 'A' and <= 'Z') {
                mapped = char.ToLowerInvariant(ch);
            } else {
                // A separator is only armed once a character has been written, so leading junk
                // never produces a leading dash. A dash is only emitted before the next kept
                // character, so trailing junk leaves none. Example: "  Crème Brûlée!" gives
                // "creme-brulee".
                if (sb.Length > 0) {
                    separatorPending = true;
                }
                continue;
            }
            if (separatorPending) {
                sb.Append('-');
                separatorPending = false;
            }
            sb.Append(mapped);
        }
        return sb.ToString();
    }
}
