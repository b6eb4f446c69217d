using System;

/// <summary>
/// Last-chance crash reporting: logs, then shows a report window, falling back to a message box,
/// and never throws.
/// </summary>
public static class ErrorReporter
{
    private static bool _isReentrant = false;

    public static void Report(System.Exception exception, string format)
    {
        bool ownsFlag = false;
        try
        {
            // Guard against recursion when the popup itself throws (e.g. a binding
            // failure inside the report window), which would otherwise either
            // stack-overflow or, worse, surface back to the caller.
            if (_isReentrant)
            {
                TryLogError(format, exception);
                return;
            }

            // The flag is static and not thread-safe; two threads reporting at once can both pass
            // the check.
            _isReentrant = true;
            ownsFlag = true;

            TryLogError(format, exception);

            string body = BuildReportBody(exception, format);

            if (!TryShowExceptionsWindow(body))
            {
                // WPF not available (no Application, headless, shutting down).
                // Last-resort native message box so the crash is never silent.
                TryShowMessageBox(body);
            }
        }
        catch
        {
            // Absolute last line of defence: an exception must never escape this
            // handler and bring the host process down with an unrelated frame.
        }
        finally
        {
            // Cleared even after a failure so the next unrelated crash still shows a window.
            if (ownsFlag)
                _isReentrant = false;
        }
    }

    // Dispatches to the UI thread when necessary and waits for the dialog to close.
    private static bool TryShowExceptionsWindow(string body)
    {
        try
        {
            global::System.Windows.Threading.Dispatcher dispatcher = global::System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null)
                return false;

            // Already on the UI thread: shown directly, because Invoke from there would run inline
            // anyway.
            if (dispatcher.CheckAccess())
            {
                new BugReportWindow(body).ShowDialog();
                return true;
            }

            // Invoke both blocks the calling thread and marshals onto the UI thread, so
            // we never touch window APIs from a background-thread context.
            dispatcher.Invoke(() => new BugReportWindow(body).ShowDialog());
            return true;
        }
        catch
        {
            return false;
        }
    }

    private static void TryShowMessageBox(string body)
    {
        try
        {
            global::System.Windows.MessageBox.Show(
                body,
                "DalmeLio ~ Emergency Maneuver",
                global::System.Windows.MessageBoxButton.OK,
                global::System.Windows.MessageBoxImage.Error);
        }
        catch
        {
            // Nothing more we can do.
        }
    }

    private static string BuildReportBody(System.Exception exception, string format)
    {
        var sb = new System.Text.StringBuilder("Ignition triggered.");
        sb.AppendLine();
        sb.AppendLine();

        // The format argument is shown as a code, not used as a format string.
        sb.Append("Code: ").AppendLine(format);

        try
        {
            if (DalmeLio.Core.Base.AppInfoProvider.Instance != null)
                sb.Append("Version: ").Append(DalmeLio.Core.Base.AppInfoProvider.Instance.Version)
                  .AppendLine(Environment.Is64BitProcess ? "x64" : "x86");
        }
        catch
        {
            // Version info is a nicety; never let it mask the real exception.
        }

        sb.AppendLine();

        // Walks the inner exception chain, outermost first, so the root cause comes last.
        for (System.Exception ex = exception; ex != null; ex = ex.InnerException)
        {
            sb.AppendLine(ex.GetType().FullName);
            sb.Append("Exception: ").AppendLine(ex.Message);
            sb.Append("StackTrace: ").AppendLine(ex.StackTrace);
            sb.AppendLine();
        }

        return sb.ToString();
    }

    private static void TryLogError(string format, System.Exception exception)
    {
        try
        {
            ErrorLogger.WriteErrorLog(format, exception);
        }
        catch
        {
            // Logging must never throw from the crash handler.
        }
    }
}
