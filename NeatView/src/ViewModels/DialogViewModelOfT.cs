using System;
using System.Windows;

namespace NeatView.ViewModels
{
    /// <summary>
    /// A dialog whose view is T; <see cref="Dialog"/> is the view once it is created.
    /// </summary>
    public class DialogViewModel<T> : DialogViewModel where T : FrameworkElement
    {
        public override Type DialogControl => typeof(T);

        /// <summary>The view showing this dialog (null until the host created it).</summary>
        public T Dialog => Control as T;
    }
}
