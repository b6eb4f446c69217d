/*
 * Reports an unexpected exception to the user. It logs the exception, builds a readable report
 * with the context, the app version and the whole inner-exception chain, and shows that report in
 * a bug-report window on the UI thread, falling back to a message box. A static flag marks a
 * report in progress, so an exception raised during reporting is only logged and opens no second
 * dialog. Every step swallows its own exceptions, so reporting never throws to the caller.
 */
using System;
using System.Text;
using System.Windows;
using DalmeLio.Core.Base;

public static class ErrorReporter
{
  private static bool isReporting;

  public static void Report(Exception ex, string contextMessage)
  {
    bool ownsFlag = false;
    try
    {
      if (ErrorReporter.isReporting)
      {
        ErrorReporter.Log(contextMessage, ex);
      }
      else
      {
        ErrorReporter.isReporting = true;
        // ownsFlag lets finally clear the flag only when this call set it, so a nested report
        // cannot clear the outer report's flag, and a failure after this point still resets it.
        ownsFlag = true;
        ErrorReporter.Log(contextMessage, ex);
        string report = ErrorReporter.BuildReport(ex, contextMessage);
        if (!ErrorReporter.TryShowDialog(report))
          ErrorReporter.ShowMessageBox(report);
        ErrorReporter.isReporting = false;
      }
    }
    catch
    {
    }
    finally
    {
      if (ownsFlag)
        ErrorReporter.isReporting = false;
    }
  }

  private static void Log(string contextMessage, Exception ex)
  {
    try
    {
      ErrorLogger.LogError(contextMessage, ex);
    }
    catch
    {
    }
  }

  private static bool TryShowDialog(string fullReport)
  {
    try
    {
      System.Windows.Threading.Dispatcher dispatcher = Application.Current?.Dispatcher;
      // Without a current application dispatcher this returns false, so Report falls back to the
      // message box.
      if (dispatcher == null)
        return false;
      // ShowDialog must run on the dispatcher's thread; from any other thread Invoke blocks until
      // the window closes.
      if (dispatcher.CheckAccess())
        new BugReportWindow(fullReport).ShowDialog();
      else
        dispatcher.Invoke<bool?>(() => new BugReportWindow(fullReport).ShowDialog());
      return true;
    }
    catch
    {
      return false;
    }
  }

  private static void ShowMessageBox(string fullReport)
  {
    try
    {
      MessageBox.Show(fullReport, StringTable.GetString(807475855), MessageBoxButton.OK, MessageBoxImage.Hand);
    }
    catch
    {
    }
  }

  private static string BuildReport(Exception ex, string contextMessage)
  {
    StringBuilder stringBuilder = new StringBuilder(StringTable.GetString(807475954));
    stringBuilder.AppendLine();
    stringBuilder.AppendLine();
    stringBuilder.Append(StringTable.GetString(807475497)).AppendLine(contextMessage);
    try
    {
      // The version line is optional; if the provider is missing or throws, it is left out and the
      // rest of the report is kept.
      if (AppInfoProvider.Instance != null)
        stringBuilder.Append(StringTable.GetString(807475512)).Append(AppInfoProvider.Instance.Version)
                     .AppendLine(Environment.Is64BitProcess ? StringTable.GetString(807475480) : StringTable.GetString(807475464));
    }
    catch
    {
    }
    stringBuilder.AppendLine();
    Exception exception = ex;
    // Walks from the outer exception inward: an exception wrapping one inner exception yields two
    // blocks, outer first.
    while (exception != null)
    {
      stringBuilder.AppendLine(exception.GetType().FullName);
      stringBuilder.Append(StringTable.GetString(807475560)).AppendLine(exception.Message);
      stringBuilder.Append(StringTable.GetString(807475576)).AppendLine(exception.StackTrace);
      stringBuilder.AppendLine();
      exception = exception.InnerException;
    }
    return stringBuilder.ToString();
  }
}
