using System.Windows;
using NeatView.ViewModels;

namespace SFTP.ViewModels
{
    /// <summary>
    /// Asks whether to trust a server whose host key is not yet in the trusted keys file, showing
    /// the key's type and fingerprint; DialogResult is true when the user trusts it.
    /// </summary>
    public class FingerprintValidatorDialogViewModel : TextMessageDialogViewModel
    {
        public FingerprintValidatorDialogViewModel(string hostKeyName, string fingerprint)
            : base(
                "The server's host key is not known yet. Compare its fingerprint with the one the server's administrator gave you before you trust it."
                + "\n\n" + hostKeyName + "\n" + fingerprint
                + "\n\nTrust this key and connect?",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning)
        {
            HostKeyName = hostKeyName;
            Fingerprint = fingerprint;
            Header = "Unknown host key";
            SetTitle("SFTP");
        }

        public string HostKeyName { get; }

        public string Fingerprint { get; }
    }
}
