/*
 * Prompt dialog that asks for an email address and accepts only text that parses as one. Its
 * validation rule reports the base class's error first. After that it rejects blank text or text
 * that MailAddress cannot parse, and returns null when the input is valid.
 */
using System;
using System.Net.Mail;
using System.Threading.Tasks;
using DalmeLio.Core.Localization;
using NeatView.ViewModels;

public sealed class EmailPromptViewModel :
    PromptDialogViewModel
{
    public EmailPromptViewModel(string text)
    {
        base.Text = text;
    }

    public override string Title => Loc.Get("sync_subscribe_prompt_title");

    public override string Header => Loc.Get("sync_subscribe_prompt_header");
    
    public override string Watermark => Loc.Get("sync_subscribe_prompt_watermark");

    protected override string GetErrorDescription()
    {
        // Base validation runs first, and its message takes precedence.
        var error = base.GetErrorDescription();

        if (error != null)
        {
            return error;
        }

        if (!EmailPromptViewModel.IsValidEmail(base.Text))
        {
            return Loc.Get("Invalid email ID");
        }

        return null;
    }

    /// <summary>
    /// Confirming the prompt starts no further work here.
    /// </summary>
    protected override Task OnAction()
    {
        return Task.CompletedTask;
    }

    private static bool IsValidEmail(string email)
    {
        // Null or whitespace fails here. Other text is trimmed, so surrounding spaces alone do not
        // make it invalid, and it must then parse as a MailAddress; a parse exception means the
        // text is invalid.
        if (string.IsNullOrWhiteSpace(email))
        {
            return false;
        }

        try
        {
            _ = new MailAddress(email.Trim());
            return true;
        }
        catch
        {
            return false;
        }
    }
}
