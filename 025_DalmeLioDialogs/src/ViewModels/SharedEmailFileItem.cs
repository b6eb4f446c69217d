using DalmeLio.Browser.Item;
using DalmeLio.Core.Misc;

namespace DalmeLio.Dialogs.ViewModels
{
    /// <summary>
    /// Wraps the underlying <see cref="BrowserItemViewModel"/> for display purposes only
    /// (read-only display strings plus the link the entry is shared under).
    /// </summary>
    public class SharedEmailFileItem
    {
        private readonly string            _name;
        private readonly string            _sizeText;
        private          string            _link;

        /// <summary>
        /// Name and size text are captured once here, so later changes to the source item are not
        /// reflected.
        /// </summary>
        public SharedEmailFileItem(BrowserItemViewModel source)
        {
            Source    = source;
            _name     = source.Name;
            // Directories and negative sizes get an empty size text, so only files with a
            // non-negative size show a formatted value.
            _sizeText = source.IsDirectory || source.Size < 0
                ? string.Empty
                : CommonHelper.FormatSize(source.Size);
        }

        public BrowserItemViewModel Source   { get; }
        public string               Name     => _name;
        public string               SizeText => _sizeText;

        /// <summary>
        /// Size in bytes of a file; directories count as 0.
        /// </summary>
        public long                 Size     => Source.IsDirectory ? 0 : Source.Size;

        /// <summary>
        /// The link this entry will be shared under.
        /// </summary>
        public string Link
        {
            get => _link;
            set => _link = value;
        }
    }
}
