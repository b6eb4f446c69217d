using System;
using System.Collections.Generic;
using DalmeLio.Core.Models;

namespace DalmeLio.Core.Search
{
    /// <summary>
    /// Filter set applied to file entries.
    /// All criteria are AND-combined. Empty criteria (IsEmpty == true) match everything.
    /// </summary>
    public sealed class SearchCriteria
    {
        #region Private
        private string _nameContains;
        /// <summary>
        /// The set uses ordinal comparison, so stored values must already be lower-cased for
        /// lookups to match.
        /// </summary>
        private readonly HashSet<string> _extensions = new HashSet<string>(StringComparer.Ordinal);
        private EntryKind _kind;
        private SizeComparison _sizeComparison;
        private long _sizeBytes;
        private DateComparison _dateComparison;
        private DateTime? _date;
        #endregion

        public SearchCriteria()
        {
        }

        /// <summary>
        /// Substring to look for in entry names. Null or empty disables this criterion.
        /// </summary>
        public string NameContains
        {
            get => _nameContains;
            set => _nameContains = value;
        }

        /// <summary>
        /// Set of extensions to accept, each including the leading dot and lower-cased
        /// (e.g. ".pdf", ".mkv"). Empty disables this criterion. Entries with a different
        /// case are normalised when added via <see cref="AddExtension"/>.
        /// </summary>
        public HashSet<string> Extensions => _extensions;

        /// <summary>
        /// Match only files or only directories. <see cref="EntryKind.Any"/> disables this criterion.
        /// </summary>
        public EntryKind Kind
        {
            get => _kind;
            set => _kind = value;
        }

        /// <summary>
        /// Size comparison direction. <see cref="SizeComparison.Any"/> disables size matching.
        /// </summary>
        public SizeComparison SizeComparison
        {
            get => _sizeComparison;
            set => _sizeComparison = value;
        }

        /// <summary>
        /// Size threshold in bytes, used only when <see cref="SizeComparison"/> != Any.
        /// </summary>
        public long SizeBytes
        {
            get => _sizeBytes;
            set => _sizeBytes = value;
        }

        /// <summary>
        /// Date comparison direction. <see cref="DateComparison.Any"/> disables date matching.
        /// </summary>
        public DateComparison DateComparison
        {
            get => _dateComparison;
            set => _dateComparison = value;
        }

        /// <summary>
        /// Date threshold, used only when <see cref="DateComparison"/> != Any.
        /// </summary>
        public DateTime? Date
        {
            get => _date;
            set => _date = value;
        }

        /// <summary>
        /// True when no criterion is active — i.e. Matches() returns true for every entry.
        /// </summary>
        public bool IsEmpty =>
            string.IsNullOrWhiteSpace(NameContains) &&
            Extensions.Count == 0 &&
            Kind == EntryKind.Any &&
            SizeComparison == SizeComparison.Any &&
            DateComparison == DateComparison.Any;

        /// <summary>
        /// Blank input is ignored, and duplicates collapse into the set.
        /// </summary>
        public void AddExtension(string ext)
        {
            string normalized = NormalizeExtension(ext);
            if (normalized != null)
                Extensions.Add(normalized);
        }

        /// <summary>
        /// Each enabled criterion can reject the entry, so returning true means every one of them
        /// passed.
        /// </summary>
        public bool Matches(FileEntryBase entry)
        {
            if (entry == null) return false;

            switch (Kind)
            {
                case EntryKind.FilesOnly:
                    if (entry.IsDirectory) return false;
                    break;
                case EntryKind.FoldersOnly:
                    if (!entry.IsDirectory) return false;
                    break;
            }

            if (!string.IsNullOrEmpty(NameContains))
            {
                // The name search ignores case, so "Doc" matches "mydocs.txt".
                if (entry.Name == null || entry.Name.IndexOf(NameContains, StringComparison.InvariantCultureIgnoreCase) < 0)
                    return false;
            }

            if (Extensions.Count > 0)
            {
                // Directories never pass when an extension, size or kind filter excludes them.
                if (entry.IsDirectory) return false;
                string norm = NormalizeExtension(entry.Extension);
                // This normalizes the entry's extension the same way, so "PDF" matches ".pdf".
                if (norm == null || !Extensions.Contains(norm))
                    return false;
            }

            if (SizeComparison != SizeComparison.Any)
            {
                if (entry.IsDirectory) return false;
                // The bounds are strict, so with SizeBytes 100 a 100-byte file fails both
                // GreaterThan and LessThan.
                if (SizeComparison == SizeComparison.GreaterThan && entry.Size <= SizeBytes) return false;
                if (SizeComparison == SizeComparison.LessThan && entry.Size >= SizeBytes) return false;
            }

            if (DateComparison != DateComparison.Any)
            {
                // A date mode with a null Date filters nothing, even though IsEmpty reports false.
                if (Date != null)
                {
                    DateTime? mod = entry.LastModification;
                    if (mod == null) return false;
                    // After includes the exact threshold moment, and Before excludes it.
                    if (DateComparison == DateComparison.After && mod.Value < Date.Value) return false;
                    // Entries without a modification time are rejected by any active date filter.
                    if (DateComparison == DateComparison.Before && mod.Value >= Date.Value) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Parses a free-form extension list (e.g. "pdf, mp4 ; MKV") into normalised extensions
        /// (each trimmed, dot-prefixed, lower-cased).
        /// </summary>
        public static IEnumerable<string> ParseExtensions(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) yield break;
            // Spaces are not separators, so "pdf mp4" becomes the single extension ".pdf mp4".
            char[] separators = new[] { ',', ';', '\n', '\r', '\t' };
            string[] tokens = text.Split(separators);
            foreach (string token in tokens)
            {
                string normalized = NormalizeExtension(token);
                if (normalized != null) yield return normalized;
            }
        }

        #region Private helpers
        private static string NormalizeExtension(string value)
        {
            // Returns null for blank input so callers can skip it.
            if (string.IsNullOrWhiteSpace(value)) return null;
            value = value.Trim().ToLowerInvariant();
            if (value.Length == 0) return null;
            // With this, "PDF", " .pdf" and ".pdf" all give ".pdf".
            return value[0] == '.' ? value : "." + value;
        }
        #endregion
    }
}
