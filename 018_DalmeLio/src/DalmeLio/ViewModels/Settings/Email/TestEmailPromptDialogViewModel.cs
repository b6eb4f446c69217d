/*
 * Prompts for the test recipient, prefilled with the address given to the constructor. Validation
 * keeps the base checks and then requires text that MailAddress accepts. OnAction does nothing, so
 * the caller reads DialogResult and Text after the dialog closes.
 */
#nullable disable
using NeatView.ViewModels;
using System;
using System.Net.Mail;
using System.Threading.Tasks;
using DalmeLio.Core.Localization;

namespace DalmeLio.ViewModels.Settings.Email;

public sealed class TestEmailPromptDialogViewModel : PromptDialogViewModel
{
    public TestEmailPromptDialogViewModel(string a)
    {
		Text = a;
    }

    public override string Title => Loc.Get(StringTable.Lookup(-1905626655));
    public override string Header => Loc.Get(StringTable.Lookup(-1905626745));
    public override string Watermark => Loc.Get(StringTable.Lookup(-1905626708));
    

    protected override string GetErrorDescription()
    {
        var res = base.GetErrorDescription();
        // A base validation error takes precedence over the address-format check.
        if (res != null) return res;
        
        if (!IsValidEmail(Text))
        {
            return Loc.Get(StringTable.Lookup(-1905626794));
        }
        
        return null;
    }

    protected override Task OnAction()
    {
        return Task.CompletedTask;
    }

    static bool IsValidEmail(string address)
    {
	    if (string.IsNullOrWhiteSpace(address)) return false;
	    try
	    {
		    // MailAddress throws on malformed input; the catch turns any exception into false.
		    // Trimming first means surrounding spaces are not rejected.
		    var _ = new MailAddress(address.Trim());
		    return true;
	    }
	    catch
	    {
		    return false;
	    }
    }
}
