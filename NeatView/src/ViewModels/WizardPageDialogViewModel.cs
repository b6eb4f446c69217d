using System;
using System.Collections.Generic;
using System.Windows;
using NeatView.Misc;

namespace NeatView.ViewModels
{
    /// <summary>
    /// Base of a wizard page: a dialog shown inside the wizard. Going on is CloseDialog(true)
    /// after setting NextPage; CloseDialog(false) cancels the wizard.
    /// </summary>
    public class WizardPageDialogViewModel : DialogViewModel, IWizardPage
    {
        public virtual IWizardPage NextPage { get; set; }

        /// <summary>The page's buttons; none by default.</summary>
        public virtual List<MenuItem> Buttons => new List<MenuItem>();

        public virtual bool IsValid => true;
    }

    /// <summary>A wizard page whose view is T.</summary>
    public class WizardPageDialogViewModel<T> : WizardPageDialogViewModel where T : FrameworkElement
    {
        public override Type DialogControl => typeof(T);

        public T Dialog => Control as T;
    }
}
