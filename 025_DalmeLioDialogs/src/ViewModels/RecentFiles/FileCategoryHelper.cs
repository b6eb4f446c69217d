/*
 * Maps a file category to a fixed set of file extensions and tests a given extension against that
 * set. Every set compares without regard to case, so ".PDF" matches ".pdf". MatchesCategory and
 * GetExtensions switch on the same five categories. Any other category value, such as All, matches
 * every extension in MatchesCategory but yields an empty collection from GetExtensions.
 */
using System;
using System.Collections.Generic;

namespace DalmeLio.Dialogs.ViewModels.RecentFiles
{
    /// <summary>
    /// Centralized file extension sets per category.
    /// Edit this file to add or remove extensions per category.
    /// </summary>
    public static class FileCategoryHelper
    {
        /// <summary>
        /// These static sets are filled once, when the class is first used, and are held unchanged
        /// from then on.
        /// </summary>
        private static readonly HashSet<string> DocExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            StringResolver.Lookup(-121461477), StringResolver.Lookup(-121461460), StringResolver.Lookup(-121461450),
            StringResolver.Lookup(-121461445), StringResolver.Lookup(-121461297), StringResolver.Lookup(-121461296),
            StringResolver.Lookup(-121461275), StringResolver.Lookup(-121461266), StringResolver.Lookup(-121461262),
            StringResolver.Lookup(-121461369), StringResolver.Lookup(-121461365)
        };

        /// <summary>
        /// This entry includes the leading dot, so an extension passed without it, such as "pdf",
        /// does not match here.
        /// </summary>
        private static readonly HashSet<string> PDFExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".pdf"
        };

        private static readonly HashSet<string> ImageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            StringResolver.Lookup(-121461343), StringResolver.Lookup(-121461334), StringResolver.Lookup(-121460216),
            StringResolver.Lookup(-121461314), StringResolver.Lookup(-121461693), StringResolver.Lookup(-121461676),
            StringResolver.Lookup(-121461672)
        };

        private static readonly HashSet<string> VideoExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            StringResolver.Lookup(-121461652), StringResolver.Lookup(-121461647), StringResolver.Lookup(-121461638),
            StringResolver.Lookup(-121461745), StringResolver.Lookup(-121461744), StringResolver.Lookup(-121461724)
        };

        private static readonly HashSet<string> AudioExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            StringResolver.Lookup(-121461719), StringResolver.Lookup(-121461710)
        };

        /// <summary>
        /// Looks the extension up in the set for the category, so (".Pdf", PDF) gives true. For any
        /// category outside the five, it returns true without looking at the extension.
        /// </summary>
        public static bool MatchesCategory(string extension, FileCategory category)
        {
            switch (category)
            {
                case FileCategory.Docs:
                    return DocExtensions.Contains(extension);
                case FileCategory.PDF:
                    return PDFExtensions.Contains(extension);
                case FileCategory.Images:
                    return ImageExtensions.Contains(extension);
                case FileCategory.Videos:
                    return VideoExtensions.Contains(extension);
                case FileCategory.Audio:
                    return AudioExtensions.Contains(extension);
                default:
                    return true; // All
            }
        }

        /// <summary>
        /// Returns the stored set itself, typed as read-only, rather than a copy. Categories
        /// outside the five get an empty array.
        /// </summary>
        public static IReadOnlyCollection<string> GetExtensions(FileCategory category)
        {
            switch (category)
            {
                case FileCategory.Docs:
                    return DocExtensions;
                case FileCategory.PDF:
                    return PDFExtensions;
                case FileCategory.Images:
                    return ImageExtensions;
                case FileCategory.Videos:
                    return VideoExtensions;
                case FileCategory.Audio:
                    return AudioExtensions;
                default:
                    return Array.Empty<string>();
            }
        }
    }
}
