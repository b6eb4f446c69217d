/*
 * Exposes a COM-visible subclass that only forwards construction to its base.
 */
namespace DalmeLio.ShellExtension
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DalmeLioShellExtension : DalmelioShellExtension
    {
        public DalmeLioShellExtension()
            : base()
        {
        }
    }
}
