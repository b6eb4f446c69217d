using System.Windows.Input;

namespace NeatView.Misc
{
    /// <summary>Builds the library's menu items.</summary>
    public static class MenuItemFactory
    {
        /// <summary>A menu item showing header and icon that runs command with paramx.</summary>
        public static MenuItem Create(string header, ICommand command = null, object icon = null, object paramx = null)
        {
            var item = new MenuItem
            {
                Header = header,
                Command = command,
                Icon = icon,
            };

            if (paramx != null)
                item.CommandParameter = paramx;

            return item;
        }

        /// <summary>A separator line between menu items (an inert item marked IsSeparator).</summary>
        public static MenuItem CreateSeparator() => new MenuItem
        {
            IsSeparator = true,
            IsEnabled = false,
            Focusable = false,
        };
    }
}
