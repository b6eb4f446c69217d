namespace NeatView.ViewModels
{
    /// <summary>
    /// State shared by the pages of one wizard run; subclasses add what their pages fill in.
    /// </summary>
    public class WizardContext
    {
        /// <summary>The wizard that shows the pages.</summary>
        public WizardViewModel WizardDialog { get; set; }
    }
}
