/*
 * Builds an error report dialog entirely in code: a monospace box seeded with the exception text,
 * an email field, a checkbox for including app information, a hidden status line, and Send and
 * Close buttons. Send disables its button and shows a pending status. It then hands the box's
 * current text, the checkbox choice and the email text to ErrorReportService. On success the form
 * is locked so the same report cannot be edited or sent again; on failure the status switches to
 * the error color and Send is re-enabled for a retry. Only the width is fixed, so showing the
 * status line makes the window taller, up to 720 pixels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Services.Implementation;

/// <summary>
/// Window that shows error details and lets the user send them as a report to support.
/// </summary>
internal sealed class BugReportWindow : Window
{
    /// <summary>
    /// Kept as fields because Send reads and locks these controls after construction; each is
    /// created once in the constructor.
    /// </summary>
    private readonly TextBox detailsTextBox;
    private readonly TextBox emailTextBox;
    private readonly CheckBox includeInfoCheckBox;
    private readonly TextBlock statusTextBlock;
    private readonly Button sendButton;
    private readonly Button closeButton;

    /// <summary>
    /// exceptionDetails is only the starting text of an editable box; Send submits whatever the
    /// user leaves in that box, not this argument.
    /// </summary>
    public BugReportWindow( string exceptionDetails )
    {
        Title = StringTable.Lookup( 807476076 );
        Width = 600;
        MinWidth = 480;
        MaxHeight = 720;
        // Height follows the content and is capped by MaxHeight, so the collapsed status line adds
        // no space until ShowStatus reveals it.
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        ResizeMode = ResizeMode.CanResize;
        Background = Brushes.White;

        StackPanel root = new StackPanel { Margin = new Thickness( 20 ) };

        // Static fields are initialized before any instance constructor runs, so the colors
        // declared below the constructor are already set here.
        root.Children.Add( new TextBlock
        {
            Text = StringTable.Lookup( 807475855 ),
            FontSize = 18,
            FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush( titleColor ),
            Margin = new Thickness( 0, 0, 0, 8 )
        } );

        root.Children.Add( new TextBlock
        {
            Text = StringTable.Lookup( 807475205 ),
            TextWrapping = TextWrapping.Wrap,
            Foreground = new SolidColorBrush( subtitleColor ),
            Margin = new Thickness( 0, 0, 0, 12 )
        } );

        // NoWrap with both scrollbars keeps long stack-trace lines intact, and the fixed Height of
        // 200 stops long details from pushing the buttons off-screen.
        detailsTextBox = new TextBox
        {
            Text = exceptionDetails,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.NoWrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            FontFamily = new FontFamily( "Consolas" ),
            FontSize = 12,
            Height = 200,
            Margin = new Thickness( 0, 0, 0, 12 )
        };
        root.Children.Add( detailsTextBox );

        StackPanel emailRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness( 0, 0, 0, 10 ) };
        emailRow.Children.Add( new TextBlock
        {
            Text = StringTable.Lookup( 807477060 ),
            Foreground = new SolidColorBrush( subtitleColor ),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness( 0, 0, 8, 0 )
        } );
        emailTextBox = new TextBox { Width = 280, Height = 24, VerticalContentAlignment = VerticalAlignment.Center };
        emailRow.Children.Add( emailTextBox );
        root.Children.Add( emailRow );

        // Checked by default, but Send still leaves the info out when AppInfoProvider.Instance is
        // null.
        includeInfoCheckBox = new CheckBox
        {
            Content = StringTable.Lookup( 807477084 ),
            IsChecked = true,
            Foreground = new SolidColorBrush( subtitleColor ),
            Margin = new Thickness( 0, 0, 0, 12 )
        };
        root.Children.Add( includeInfoCheckBox );

        // Collapsed rather than Hidden, so it takes no layout space until the first status is
        // shown.
        statusTextBlock = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness( 0, 0, 0, 10 ),
            Visibility = Visibility.Collapsed
        };
        root.Children.Add( statusTextBlock );

        StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        // IsDefault makes Enter trigger Send, and IsCancel on the Close button makes Escape close
        // the window.
        sendButton = new Button { Content = StringTable.Lookup( 807477177 ), MinWidth = 100, Height = 28, Margin = new Thickness( 0, 0, 8, 0 ), IsDefault = true };
        // The handler awaits Send, so the window stays responsive while the report is uploading;
        // Send catches failures of the service call itself.
        sendButton.Click += async ( s, e ) => await Send( );
        closeButton = new Button { Content = StringTable.Lookup( 807477131 ), MinWidth = 80, Height = 28, IsCancel = true };
        closeButton.Click += ( s, e ) => Close( );
        buttons.Children.Add( sendButton );
        buttons.Children.Add( closeButton );
        root.Children.Add( buttons );

        Content = root;
    }

    /// <summary>
    /// Brush colors for the title, the secondary text and pending status, success, and failure.
    /// </summary>
    private static readonly Color titleColor = Color.FromRgb( 32, 32, 32 );
    private static readonly Color subtitleColor = Color.FromRgb( 85, 85, 85 );
    private static readonly Color successColor = Color.FromRgb( 46, 125, 50 );
    private static readonly Color errorColor = Color.FromRgb( 198, 40, 40 );

    /// <summary>
    /// Disables Send before the first await, so repeated clicks cannot start overlapping
    /// submissions while one is pending.
    /// </summary>
    private async System.Threading.Tasks.Task Send( )
    {
        sendButton.IsEnabled = false;
        ShowStatus( StringTable.Lookup( 807475531 ), subtitleColor );

        try
        {
            // IsChecked is a nullable bool, so an indeterminate or null state counts as unchecked.
            bool includeInfo = includeInfoCheckBox.IsChecked == true && AppInfoProvider.Instance != null;
            ErrorReportService reportService = new ErrorReportService();
            // The email text is passed exactly as typed, including when it is empty.
            await reportService.SendBugReport( detailsTextBox.Text, includeInfo, emailTextBox.Text );

            ShowStatus( StringTable.Lookup( 807475632 ), successColor );
            // After success the inputs are locked and Send stays disabled, so the report cannot go
            // out twice; focus moves to Close.
            detailsTextBox.IsReadOnly = true;
            emailTextBox.IsEnabled = false;
            includeInfoCheckBox.IsEnabled = false;
            closeButton.Focus( );
        }
        catch ( Exception )
        {
            // Any exception leaves the entered data editable and re-enables Send so the user can
            // try again.
            ShowStatus( StringTable.Lookup( 807475705 ), errorColor );
            sendButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Replaces the text and brush and makes the line visible; nothing hides it again once it has
    /// been shown.
    /// </summary>
    private void ShowStatus( string text, Color color )
    {
        statusTextBlock.Text = text;
        statusTextBlock.Foreground = new SolidColorBrush( color );
        statusTextBlock.Visibility = Visibility.Visible;
    }
};
