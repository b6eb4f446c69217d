using System;

namespace DalmeLio.Core.Base
{
    /// <summary>
    /// UI operation could not complete successfully.
    /// </summary>
    public class UiException : Exception
    {
        /// <summary>
        /// The message is shown to the user as is.
        /// </summary>
        public UiException(string msg) : base(msg)
        { }
    }
}
