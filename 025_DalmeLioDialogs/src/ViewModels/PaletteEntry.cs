/*
 * Holds one command-palette item. The group and its header are fixed at construction, and the
 * title, subtitle, icon, ordering, score and activation action are mutable. MatchText gives a
 * lowercase search string.
 */
using System;

namespace DalmeLio.Dialogs.ViewModels
{
    /// <summary>
    /// Accessor for possible action rendered within command palette.
    /// Contains title, subtitle, icon and activation action.
    /// </summary>
    public class PaletteEntry
    {
        private readonly PaletteGroup group;
        private readonly string groupHeader;
        private string title, subtitle;
        private object icon;
        private int baseOrder;
        private Action activate;
        private int score;
        /// <summary>
        /// Starts as true, so a new entry counts as a match until something clears it.
        /// </summary>
        private bool isMatch = true;

        public PaletteEntry(PaletteGroup group, string groupHeader)
        {
            this.group = group;
            this.groupHeader = groupHeader;
        }

        public PaletteGroup Group => group;

        public string GroupHeader => groupHeader;

        public string Title
        {
            get => title;
            set => title = value;
        }

        public string Subtitle
        {
            get => subtitle;
            set => subtitle = value;
        }

        public object Icon
        {
            get => icon;
            set => icon = value;
        }

        public int BaseOrder
        {
            get => baseOrder;
            set => baseOrder = value;
        }

        public Action Activate
        {
            get => activate;
            set => activate = value;
        }

        public int Score
        {
            get => score;
            set => score = value;
        }

        public bool IsMatch
        {
            get => isMatch;
            set => isMatch = value;
        }

        /// <summary>
        /// Joins title and subtitle with a space and lowercases the result with invariant culture.
        /// A null part becomes empty in the concatenation, so a Title of "Open" with a null
        /// Subtitle gives "open ".
        /// </summary>
        public string MatchText => (Title + " " + Subtitle).ToLowerInvariant();
    }
}
