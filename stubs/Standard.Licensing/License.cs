// Replacement for the Standard.Licensing package (not served here), with only the members DalmeLio's
// LicensingService calls. A licence is the package's XML document:
//   <License><Id/><Type/><Expiration/><Customer><Name/><Email/></Customer>
//   <LicenseAttributes><Attribute name="..">..</Attribute></LicenseAttributes><Signature/></License>
// signed with ECDSA (P-256, SHA-256, DER signature) over the document without its Signature element;
// the public key is the base64 SubjectPublicKeyInfo.
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Standard.Licensing
{
    public enum LicenseType
    {
        Trial = 1,
        Standard = 2
    }

    public class Customer
    {
        private readonly XElement _element;

        internal Customer(XElement element)
        {
            _element = element;
        }

        public string Name => _element?.Element("Name")?.Value;

        public string Email => _element?.Element("Email")?.Value;
    }

    public class LicenseAttributes
    {
        private readonly XElement _element;

        internal LicenseAttributes(XElement element)
        {
            _element = element;
        }

        /// <summary>The value of the named attribute, or null when the licence has none.</summary>
        public string Get(string key)
        {
            return _element?.Elements("Attribute").FirstOrDefault(e => (string)e.Attribute("name") == key)?.Value;
        }

        public bool Contains(string key)
        {
            return _element?.Elements("Attribute").Any(e => (string)e.Attribute("name") == key) == true;
        }
    }

    public class License
    {
        private readonly XElement _xml;

        private License(XElement xml)
        {
            _xml = xml;
        }

        public Guid Id => Guid.TryParse(_xml.Element("Id")?.Value, out var id) ? id : Guid.Empty;

        public LicenseType Type => Enum.TryParse(_xml.Element("Type")?.Value, true, out LicenseType type) ? type : LicenseType.Trial;

        /// <summary>The end of the licence (stored as RFC 1123 UTC); DateTime.MaxValue when it has none.</summary>
        public DateTime Expiration
        {
            get
            {
                var text = _xml.Element("Expiration")?.Value;
                if (string.IsNullOrEmpty(text))
                    return DateTime.MaxValue;
                return DateTime.ParseExact(text, "r", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal).ToLocalTime();
            }
        }

        public Customer Customer => new Customer(_xml.Element("Customer"));

        public LicenseAttributes AdditionalAttributes => new LicenseAttributes(_xml.Element("LicenseAttributes"));

        public string Signature => _xml.Element("Signature")?.Value;

        public static License Load(string xmlString)
        {
            return new License(XElement.Parse(xmlString, LoadOptions.None));
        }

        /// <summary>
        /// Checks the signature against the base64 public key: true only for a licence signed by the
        /// matching private key and unchanged since.
        /// </summary>
        public bool VerifySignature(string publicKey)
        {
            var signature = Signature;
            if (string.IsNullOrEmpty(signature) || string.IsNullOrEmpty(publicKey))
                return false;

            var signed = new XElement(_xml);
            signed.Element("Signature")?.Remove();
            var data = Encoding.UTF8.GetBytes(signed.ToString(SaveOptions.DisableFormatting));

            using var ecdsa = ECDsa.Create();
            ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
            return ecdsa.VerifyData(data, Convert.FromBase64String(signature), HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
        }

        public override string ToString()
        {
            return _xml.ToString();
        }
    }
}
