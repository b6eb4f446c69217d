/*
 * Lets the user pick a certificate from the current user's personal store. Subject names fill a
 * combo box in store order. Choosing an entry shows its issuer, subject and validity, parsed from
 * the distinguished names. Accept stores the certificate at the selected index, or null if none is
 * selected. Cancel closes without changing it, so SelectedCertificate is null unless Accept ran.
 */
using NeatView.Controls;
using NeatView.Misc;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using FTP.Logic;
using DalmeLio.Core.Extensions;

namespace FTP.Windows
{
    public partial class CertProvider : CustomChromeWindow
    {

        /// <summary>
        /// Kept in the same order as the combo items, so the combo's selected index picks the
        /// certificate.
        /// </summary>
        private X509Certificate2Collection certificates;
        private X509Certificate2 selectedCert;

        public CertProvider()
        {
            InitializeComponent();
            Init();
        }

        public X509Certificate2 SelectedCertificate
        {
            get { return this.selectedCert; }
        }

        private void Init()
        {
            // Opens the current user's "My" store read-only.
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certificatesInStore = store.Certificates;
            // An empty store returns early. The certificates field then stays null and the combo
            // stays empty.
            if (certificatesInStore.Count == 0)
            {
                return;
            }
            else
            {
                Init(certificatesInStore);
            }
        }

        private void Init(X509Certificate2Collection certs)
        {
            this.certificates = certs;
            for (int i = 0; i < certs.Count; i++)
            {
                // Each combo item is the subject name of the certificate at the same index.
                certComboBox.Items.Add(certs[i].SubjectName.Name);
            }
            if (certs.Count > 0)
            {
                // The first certificate is preselected and its details are shown right away.
                certComboBox.SelectedIndex = 0;
                Fill(certs[0]);
            }
            else
            {
                issuerOrganization.Content = string.Empty;
                issuerUnit.Content = string.Empty;
                issuerLocation.Content = string.Empty;
                issuerCommonName.Content = string.Empty;
                subjectOrganization.Content = string.Empty;
                subjectUnit.Content = string.Empty;
                subjectLocation.Content = string.Empty;
                subjectCommonName.Content = string.Empty;
                validFrom.Content = string.Empty;
                validTo.Content = string.Empty;                
            }

            
        }

        private void Fill(X509Certificate2 cert)
        {
            // Issuer and subject are each parsed with the same seven out variables; the email
            // value is not displayed.
            string commonName, countryCode, state, city, organization, unit, email;
            
            CertTextExtractor.Extract(cert.Issuer, out commonName, out countryCode, out state, out city, out organization, out unit, out email);
            issuerOrganization.Content = organization;
            issuerUnit.Content = unit;
            // Location is country, state and city joined by "/ ". With no ST part, "C=FR, L=Paris"
            // shows "FR/ / Paris".
            issuerLocation.Content = $"{countryCode}/ {state}/ {city}";
            issuerCommonName.Content = commonName;

            CertTextExtractor.Extract(cert.Subject, out commonName, out countryCode, out state, out city, out organization, out unit, out email);
            subjectOrganization.Content = organization;
            subjectUnit.Content = unit;
            subjectLocation.Content = $"{countryCode}/ {state}/ {city}";
            subjectCommonName.Content = commonName;
            // Validity dates are shown with default DateTime formatting.
            validFrom.Content = cert.NotBefore.ToString();
            validTo.Content = cert.NotAfter.ToString();
        }

        private void CertComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and the details then stay as they
            // were.
            if (certComboBox.SelectedIndex != -1)
            {
                var index = certComboBox.SelectedIndex;
                var cert = certificates[index];
                Fill(cert);
            }
        }

        private void AcceptDialog(object sender, RoutedEventArgs e)
        {
            if (certComboBox.SelectedIndex != -1)
            {
                // The combo index is used directly as the certificate index.
                this.selectedCert = certificates[certComboBox.SelectedIndex];
            }
            else
            {
                this.selectedCert = null;
            }
            this.Close();
        }

        /// <summary>
        /// Closes without setting selectedCert, so a cancelled dialog keeps whatever value it held
        /// before.
        /// </summary>
        private void CancelDialog(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
