/*
 * Maps native Google Apps MIME types to the format each is exported as, and derives a file
 * extension from that export type. Both methods return an empty string for a type not in the
 * table, so callers can test for an empty result instead of handling an exception.
 */
using System.Collections.Generic;

namespace GoogleDrive.Utils
{
    public static class GoogleAppsMimeTypeHelper
    {
        /// <summary>
        /// Keys are native types and values are export targets: a drawing, for example, exports as
        /// application/pdf. The script entry maps to itself.
        /// </summary>
        private static readonly Dictionary<string, string> GoogleAppsFiles =
            new Dictionary<string, string>
            {
                {"application/vnd.google-apps.document",
                    "application/vnd.openxmlformats-officedocument.wordprocessingml.document"}, // Google Doc
                {"application/vnd.google-apps.drawing", "application/pdf"}, // Google Drawing
                {"application/vnd.google-apps.form", "application/zip"}, // Google Forms
                {"application/vnd.google-apps.presentation",
                    "application/vnd.openxmlformats-officedocument.presentationml.presentation"}, // Google Slides
                {"application/vnd.google-apps.script","application/vnd.google-apps.script" }, // Google Apps Script
                {"application/vnd.google-apps.spreadsheet", "application/x-vnd.oasis.opendocument.spreadsheet" }, // Google Sheets
                {"application/vnd.google-apps.jam", "application/pdf" }, // Google Jamboard
            };

        public static string GetExportMimeType(string mimeType)
        {
            if (GoogleAppsFiles.TryGetValue(mimeType, out var exportMimeType))
            {
                return exportMimeType;
            }
            return "";
        }

        public static string GetExtensionForGoogleAppsFile(string mimeType)
        {
            // Unknown types return here, so the indexer below never throws KeyNotFoundException.
            if (!GoogleAppsFiles.ContainsKey(mimeType))
                return string.Empty;

            return DalmeLio.Core.Misc.MimeTypeMap.GetExtension(GoogleAppsFiles[mimeType]);
        }
    }
}
