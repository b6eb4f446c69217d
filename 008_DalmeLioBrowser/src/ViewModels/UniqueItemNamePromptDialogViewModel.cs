using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalmeLio.Browser.Browser;
using DalmeLio.Browser.Item;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Models;
using NeatView.ViewModels;

namespace DalmeLio.Browser.ViewModels
{
    /// <summary>
    /// Asks for the name of an item in <see cref="Parent"/> (new folder, new file, rename, file
    /// from a web address). Confirming refuses an empty name, characters a file name cannot hold
    /// and, unless the proposed name allowed duplicates, a name already listed in the browser's
    /// folder; then the subclass's OnAction does the work.
    /// </summary>
    public abstract class UniqueItemNamePromptDialogViewModel : PromptDialogViewModel
    {
        private static readonly char[] InvalidNameChars =
            Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }).Distinct().ToArray();

        private string _statusMessage;
        private bool _allowDuplicate;

        protected UniqueItemNamePromptDialogViewModel(BrowserItemViewModel parent, BrowserViewModel browser)
        {
            Parent = parent;
            Browser = browser;
        }

        /// <summary>
        /// The folder the item is (or will be) in.
        /// </summary>
        public BrowserItemViewModel Parent { get; }

        protected BrowserViewModel Browser { get; }

        /// <summary>
        /// Whether the name is a folder's (no extension to keep).
        /// </summary>
        public bool IsFolderName { get; set; }

        /// <summary>
        /// The item's name before renaming; keeping it is not a clash.
        /// </summary>
        public string InitialName { get; set; }

        /// <summary>
        /// What the dialog is doing while OnAction runs.
        /// </summary>
        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                if (_statusMessage == value)
                    return;
                _statusMessage = value;
                RaisePropertyChanged(nameof(StatusMessage));
            }
        }

        /// <summary>
        /// <paramref name="name"/> with the characters a file name cannot hold removed, numbered
        /// ("name (2)", before the extension of a file) until no entry of <paramref name="items"/>
        /// has it.
        /// </summary>
        public string GetValidNameForNewItem(string name, bool isFolder, List<FileEntryBase> items)
        {
            IsFolderName = isFolder;
            _allowDuplicate = false;
            return MakeValidName(name, isFolder, false, items);
        }

        /// <summary>
        /// <paramref name="name"/> with the characters a file name cannot hold removed; with
        /// <paramref name="allowDuplicate"/> a name already in <paramref name="items"/> is kept (the
        /// transfer asks what to do with the existing file), otherwise it is numbered.
        /// </summary>
        public string GetValidNameForNewItem(string name, bool allowDuplicate, IEnumerable<FileEntryBase> items)
        {
            _allowDuplicate = allowDuplicate;
            return MakeValidName(name, IsFolderName, allowDuplicate, items);
        }

        protected override string GetErrorDescription()
        {
            var error = base.GetErrorDescription();
            if (error != null)
                return error;

            var name = Text.Trim();
            if (name.IndexOfAny(InvalidNameChars) >= 0 || name == "." || name == "..")
                return Loc.Get("InvalidItemName");

            if (_allowDuplicate || string.Equals(name, InitialName, StringComparison.Ordinal))
                return null;

            if (ListedNames().Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
                return Loc.Get("ItemWithThisNameExists", name);

            return null;
        }

        /// <summary>
        /// The names in the browser's folder when that is the parent (the only listing at hand).
        /// </summary>
        private IEnumerable<string> ListedNames()
        {
            var content = Browser?.Content;
            if (content?.Items == null || Parent == null || content.CurrentFolder != Parent)
                return Enumerable.Empty<string>();

            return content.Items.Select(i => i.Name).Where(n => n != null).ToList();
        }

        private static string MakeValidName(string name, bool isFolder, bool allowDuplicate, IEnumerable<FileEntryBase> items)
        {
            var clean = new string((name ?? string.Empty).Where(c => Array.IndexOf(InvalidNameChars, c) < 0).ToArray()).Trim();
            if (clean.Length == 0 || clean == "." || clean == "..")
                clean = Loc.Get("NewItemName");

            if (allowDuplicate || items == null)
                return clean;

            var taken = new HashSet<string>(items.Where(i => i?.Name != null).Select(i => i.Name), StringComparer.OrdinalIgnoreCase);
            if (!taken.Contains(clean))
                return clean;

            var extension = isFolder ? string.Empty : Path.GetExtension(clean);
            var stem = extension.Length > 0 ? clean.Substring(0, clean.Length - extension.Length) : clean;
            for (var n = 2; ; n++)
            {
                var candidate = $"{stem} ({n}){extension}";
                if (!taken.Contains(candidate))
                    return candidate;
            }
        }
    }
}
