using System.Collections.Generic;
using NeatView.Misc;

namespace NeatView.ViewModels
{
    /// <summary>
    /// A page of a wizard. The page closes itself with true to go on (to NextPage, or to finish
    /// when NextPage is null) and with false to cancel the wizard.
    /// </summary>
    public interface IWizardPage
    {
        string Title { get; }

        object Icon { get; }

        /// <summary>The page shown after this one; null makes this the last page.</summary>
        IWizardPage NextPage { get; set; }

        /// <summary>The buttons the wizard shows under this page.</summary>
        List<MenuItem> Buttons { get; }

        /// <summary>Whether the page's input allows going on.</summary>
        bool IsValid { get; }
    }
}
