/*
 * Event data for a navigation notification; it carries no values.
 */
using System.Windows.Controls;

using DalmeLio.Browser.Item;

namespace DalmeLio.Browser.Args
{
    public class NavigatedEventArgs : System.EventArgs
    {
        public NavigatedEventArgs()
        {
        }
    }
}
