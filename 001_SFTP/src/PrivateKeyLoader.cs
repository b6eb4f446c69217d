/*
 * Turns a private key file path and passphrase into an SSH.NET PrivateKeyFile. It first reads the
 * file's opening characters and rejects any file that starts with one of the six markers checked
 * in IsPpk, then maps loader failures to localized UiExceptions. The file is opened twice: once by
 * ReadPrefix, then again by the PrivateKeyFile constructor.
 */
using System;
using System.IO;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using Renci.SshNet;
using Renci.SshNet.Common;

/// <summary>
///     Creates <see cref="PrivateKeyFile" /> instances from local key file content.
/// </summary>
internal static class PrivateKeyLoader {
    /// <summary>
    ///     Creates a <see cref="PrivateKeyFile" /> from the specified private key file and passphrase.
    /// </summary>
    public static PrivateKeyFile LoadPrivateKey(string privateKeyFilePath, string privateKeyFilePassphrase) {
        // The prefix is read outside the try, so a missing or unreadable file throws its IO
        // exception here untranslated.
        if (IsPpk(ReadPrefix(privateKeyFilePath))) {
            throw new UiException(Loc.Get(LocKeys.PpkKeysNotSupported));
        }

        try {
            return new PrivateKeyFile(privateKeyFilePath, privateKeyFilePassphrase);
        } catch (SshPassPhraseNullOrEmptyException) {
            // Raised when the key is encrypted but the passphrase is null or empty.
            throw new UiException(Loc.Get(LocKeys.PrivateKeyFileIsProtectedButPassphraseIsNotSpecified));
        } catch (Exception ex) when (ex is not IOException and not UnauthorizedAccessException) {
            // IOException and UnauthorizedAccessException skip this filter and propagate
            // unchanged; every other loader failure becomes this message.
            throw new UiException(Loc.Get(LocKeys.PrivateKeyFileIsInvalidOrPassphraseIsWrong));
        }
    }

    private static string ReadPrefix(string privateKeyFilePath) {
        using StreamReader reader = new StreamReader(privateKeyFilePath);
        char[] buffer = new char[64];
        int read = reader.Read(buffer, 0, buffer.Length);
        // A leading byte-order mark and whitespace are stripped, so a marker after blank lines
        // still matches; an empty file yields an empty string.
        return new string(buffer, 0, read).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
    }

    private static bool IsPpk(string prefix) {
        // The comparisons are ordinal, so they are case-sensitive.
        return prefix.StartsWith(LocKeys.AlgorithmPpkVersion1, StringComparison.Ordinal) ||
               prefix.StartsWith(LocKeys.AlgorithmPpkVersion2, StringComparison.Ordinal) ||
               prefix.StartsWith(LocKeys.AlgorithmPpkVersion3, StringComparison.Ordinal) ||
               prefix.StartsWith(LocKeys.AlgorithmEcsPpkVersion1, StringComparison.Ordinal) ||
               prefix.StartsWith(LocKeys.AlgorithmRsaOpenSshVersion, StringComparison.Ordinal) ||
               prefix.StartsWith(LocKeys.AlgorithmDssOpenSshVersion, StringComparison.Ordinal);
    }
}
