using System;

namespace DalmeLio.Apps.Views
{
    public partial class BrowserContainer : IDisposable
    {
        /// <summary>
        /// Closes the browser this control made (if any); the pages holding one call it when they close.
        /// </summary>
        public void Dispose()
        {
            if (_browser == null)
                return;

            Content = null;
            _browser.Dispose();
            _browser = null;
        }
    }
}
