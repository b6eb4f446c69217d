/*
 * Turns exceptions into text for the user and passes log-sending requests on to an error report
 * service. That service must be assigned through ErrorReportService before SendLatestLog is
 * called.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using NeatView.Misc;
using Polly;

public sealed class ErrorMessageService : IErrorMessageService
{
	private IErrorReportService errorReportService;

	public ErrorMessageService() { }

    public IErrorReportService ErrorReportService { get => errorReportService; set => errorReportService = value; }

    public async Task SendLatestLog(string summary)
    {
        await ErrorReportService.SendLatestLog(summary);
    }

    public string GetFriendlyText(Exception exception)
    {
        if (exception is AggregateException aEx)
        {
            // Only the first inner exception is used, and with no inner exceptions the result is
            // null.
            return aEx.InnerExceptions.FirstOrDefault()?.Message;
        }
        if (exception is UiException)
        {
            return exception.Message;
        }

        string text = null;
        if (exception is RalroRel.HttpRequestExceptionEx ex)
        {
            if (string.IsNullOrEmpty(ex.Content)) return exception.Message;
            try
            {
                // The HTTP error body is read as a JSON error object. If its description is
                // missing or empty, the exception's own message is returned below. If the body is
                // not valid JSON, the raw body is returned instead.
                var error = ex.Content.ParseJsonObject<RequestError>();
                text = error?.Description;
            }
            catch
            {
                text = ex.Content;
            }
        }

        if (!string.IsNullOrEmpty(text))
        {
            return text;
        }

        return exception.Message;
    }
}
