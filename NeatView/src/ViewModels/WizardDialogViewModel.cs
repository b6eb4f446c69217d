using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace NeatView.ViewModels
{
    /// <summary>
    /// The dialog that hosts a wizard (context.WizardDialog): it closes with the wizard's
    /// result, so its awaiting caller learns whether the wizard finished.
    /// </summary>
    public class WizardDialogViewModel : DialogViewModel
    {
        public WizardDialogViewModel(WizardContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
            if (context.WizardDialog == null)
                throw new ArgumentException("The context has no wizard.", nameof(context));
        }

        public WizardContext Context { get; }

        /// <summary>The wizard the view shows.</summary>
        public WizardViewModel Wizard => Context.WizardDialog;

        public override string Title => Wizard.Title;

        public override object Icon => Wizard.Icon;

        protected override async Task OnLoaded()
        {
            Wizard.PropertyChanged += OnWizardPropertyChanged;
            var result = await Wizard.WaitForClose();
            Wizard.PropertyChanged -= OnWizardPropertyChanged;
            ForceClose(result);
        }

        protected override async Task OnClosing(CancelEventArgs args)
        {
            // Closing the host cancels the wizard, unless the wizard refuses to be cancelled.
            if (!Wizard.IsClosed && !await Wizard.Cancel())
                args.Cancel = true;
        }

        private void OnWizardPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Title) || e.PropertyName == nameof(Icon))
                RaisePropertyChanged(e.PropertyName);
        }
    }
}
