/*
 * Shows a certificate's issuer, subject, validity dates and a caller-supplied list of issues, and
 * records the user's choice. The constructor stores its inputs before InitializeComponent so that
 * AfterConstruct can fill the labels from them. The caller reads Accepted and AddToTrustedList
 * after the window closes. Closing the window without using the accept or trust buttons leaves
 * both flags false.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using FTP.Logic;
using NeatView.Controls;

namespace FTP.Windows;

/// <summary>
/// Interaction logic for CertificateValidator.xaml
/// </summary>
public partial class CertificateValidator : CustomChromeWindow
{
    bool showAddToTrustedList;
    bool addToTrustedList;
    bool accepted;
    System.Security.Cryptography.X509Certificates.X509Certificate2? certificate;
    string? issues;

    public CertificateValidator(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, string issues,
        bool showAddTrusted)
    {
        Certificate = certificate;
        Issues = issues;
        ShowAddToTrustedList = showAddTrusted;
        InitializeComponent();
        // This must run after InitializeComponent, because the named labels and buttons are only
        // assigned once the XAML is loaded.
        AfterConstruct();
    }

    /// <summary>
    /// This value is read only once, in AfterConstruct, so changing it later does not show or hide
    /// the trust button.
    /// </summary>
    public bool ShowAddToTrustedList
    {
        get => showAddToTrustedList;
        set
        {
            showAddToTrustedList = value;
        }
    }

    public bool AddToTrustedList => addToTrustedList;

    public bool Accepted => accepted;

    public System.Security.Cryptography.X509Certificates.X509Certificate2? Certificate
    {
        get => certificate;
        set => certificate = value;
    }

    public string? Issues
    {
        get => issues;
        set => issues = value;
    }

    void OnTrustAndAcceptClick(object sender, RoutedEventArgs e)
    {
        // Trusting implies accepting, so both flags are set before closing.
        addToTrustedList = true;
        accepted = true;
        Close();
    }

    void OnDeclineClick(object sender, RoutedEventArgs e)
    {
        // Declining leaves accepted and addToTrustedList at their default of false.
        Close();
    }

    void OnAcceptClick(object sender, RoutedEventArgs e)
    {
        accepted = true;
        Close();
    }

    void AfterConstruct()
    {
        // Extract splits the distinguished name into its parts, and the same out variables are
        // reused for the subject below.
        CertTextExtractor.Extract(certificate.Issuer, out string cn, out string o, out string ou, out string c,
            out string st, out string l, out string e);
        IssuerNameLabel.Content = st;
        IssuerOrgLabel.Content = l;
        IssuerDetailsLabel.Content = $"{o} ({ou}) [{c}]";
        IssuerTitleLabel.Content = cn;

        CertTextExtractor.Extract(certificate.Subject, out cn, out o, out ou, out c,
            out st, out l, out e);
        SubjectNameLabel.Content = st;
        SubjectOrgLabel.Content = l;
        SubjectDetailsLabel.Content = $"{o} ({ou}) [{c}]";
        SubjectTitleLabel.Content = cn;
        ValidFromLabel.Content = certificate.NotBefore.ToString();
        ValidToLabel.Content = certificate.NotAfter.ToString();
        // Leading and trailing newlines and spaces are trimmed so the box starts at the first line
        // of text.
        IssuesTextBox.Text = issues.Trim('\n', '\r', ' ');
        // Hidden keeps the button's layout space, so the other buttons do not move.
        TrustButton.Visibility = showAddToTrustedList ? Visibility.Visible : Visibility.Hidden;
    }
}
