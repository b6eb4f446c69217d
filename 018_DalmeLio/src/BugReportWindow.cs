/*
 * Shows a window where the user reviews and edits a prepared bug report, optionally adds an email
 * address, chooses whether logs go along, and submits it. The constructor builds the whole layout
 * in code and keeps references to the inputs that the send handler reads and then locks. Sending
 * runs asynchronously through ErrorReportService. A status line stays hidden until the first send
 * and reports progress, success or failure. A failure re-enables sending so the user can retry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

internal sealed class BugReportWindow : Window
{
    /// <summary>
    /// Shared colours: the title and body text, plus the success and failure tints that ShowStatus
    /// applies to the status line.
    /// </summary>
    private static readonly Color TitleColor = Color.FromRgb(32, 32, 32);    // #202020
    private static readonly Color TextColor = Color.FromRgb(85, 85, 85);    // #555555
    private static readonly Color SuccessColor = Color.FromRgb(46, 125, 50);   // #2E7D32
    private static readonly Color ErrorColor = Color.FromRgb(198, 40, 40);   // #C62828

    /// <summary>
    /// Held as fields because SendButton_Click reads their values and disables or locks them after
    /// a successful send.
    /// </summary>
    private readonly TextBox reportTextBox;
    private readonly TextBox emailTextBox;
    private readonly CheckBox sendLogsCheckBox;
    private readonly TextBlock statusTextBlock;
    private readonly Button sendButton;
    private readonly Button closeButton;

    public BugReportWindow(string report)
    {
        Title = StringTable.Lookup(-1905529755);
        Width = 600;
        MinWidth = 480;
        MaxHeight = 720;
        // The window height follows its content, so the fixed 200-pixel report box and the rows
        // around it decide the height, capped at 720.
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        ResizeMode = ResizeMode.CanResize;
        Background = Brushes.White;

        var root = new StackPanel { Margin = new Thickness(20) };

        root.Children.Add(new TextBlock
        {
            Text = StringTable.Lookup(-1905530353),
            FontSize = 18,
            FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(TitleColor),
            Margin = new Thickness(0, 0, 0, 8)
        });

        root.Children.Add(new TextBlock
        {
            Text = StringTable.Lookup(-1905531651),
            TextWrapping = TextWrapping.Wrap,
            Foreground = new SolidColorBrush(TextColor),
            Margin = new Thickness(0, 0, 0, 12)
        });

        // The report arrives prefilled and stays editable, and the user's edits, not the
        // constructor argument, are what gets sent. Turning wrapping off and allowing scroll bars
        // in both directions keeps long lines intact.
        reportTextBox = new TextBox
        {
            Text = report,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.NoWrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            FontFamily = new FontFamily(StringTable.Lookup(-1905531475)),
            FontSize = 12,
            Height = 200,
            Margin = new Thickness(0, 0, 0, 12)
        };
        root.Children.Add(reportTextBox);

        var emailRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 0, 0, 10)
        };
        emailRow.Children.Add(new TextBlock
        {
            Text = StringTable.Lookup(-1905531462),
            Foreground = new SolidColorBrush(TextColor),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        });
        emailTextBox = new TextBox
        {
            Width = 280,
            Height = 24,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        emailRow.Children.Add(emailTextBox);
        root.Children.Add(emailRow);

        // Logs are opted in by default, but the send handler still drops them when no app info
        // provider instance exists.
        sendLogsCheckBox = new CheckBox
        {
            Content = StringTable.Lookup(-1905531566),
            IsChecked = true,
            Foreground = new SolidColorBrush(TextColor),
            Margin = new Thickness(0, 0, 0, 12)
        };
        root.Children.Add(sendLogsCheckBox);

        // Collapsed so it takes no space until ShowStatus first makes it visible.
        statusTextBlock = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 10),
            Visibility = Visibility.Collapsed
        };
        root.Children.Add(statusTextBlock);

        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        // IsDefault lets Enter trigger sending, and IsCancel on the close button lets Escape
        // trigger closing.
        sendButton = new Button
        {
            Content = StringTable.Lookup(-1905531535),
            MinWidth = 100,
            Height = 28,
            Margin = new Thickness(0, 0, 8, 0),
            IsDefault = true
        };
        sendButton.Click += SendButton_Click;
        closeButton = new Button
        {
            Content = StringTable.Lookup(-1905531645),
            MinWidth = 80,
            Height = 28,
            IsCancel = true
        };
        closeButton.Click += CloseButton_Click;
        buttons.Children.Add(sendButton);
        buttons.Children.Add(closeButton);
        root.Children.Add(buttons);

        Content = root;
    }

    private async void SendButton_Click(object sender, RoutedEventArgs e)
    {
        // Disabled before the await so repeated clicks cannot start a second send while one is in
        // flight.
        sendButton.IsEnabled = false;
        ShowStatus(StringTable.Lookup(-1905530045), TextColor);
        try
        {
            // IsChecked is nullable, and comparing with true treats an indeterminate null state as
            // unchecked.
            bool sendLogs = sendLogsCheckBox.IsChecked == true && DalmeLio.Core.Base.AppInfoProvider.Instance != null;
            // The address is passed exactly as typed, including an empty string when the field is
            // left blank.
            string email = emailTextBox.Text;
            await new DalmeLio.Core.Services.Implementation.ErrorReportService().SendBugReport(reportTextBox.Text, sendLogs, email);
            ShowStatus(StringTable.Lookup(-1905530010), SuccessColor);
            // After success the inputs are frozen and the send button stays disabled, so the same
            // report cannot be submitted twice. Focus then moves to Close.
            reportTextBox.IsReadOnly = true;
            emailTextBox.IsEnabled = false;
            sendLogsCheckBox.IsEnabled = false;
            closeButton.Focus();
        }
        catch (Exception)
        {
            ShowStatus(StringTable.Lookup(-1905530063), ErrorColor);
            sendButton.IsEnabled = true;
        }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// A new brush is created on each call, so any colour can be shown. The block becomes visible
    /// on the first call and stays visible afterwards.
    /// </summary>
    private void ShowStatus(string text, Color color)
    {
        statusTextBlock.Text = text;
        statusTextBlock.Foreground = new SolidColorBrush(color);
        statusTextBlock.Visibility = Visibility.Visible;
    }
}
