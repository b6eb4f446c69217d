using System.Reflection;

using DalmeLio.Core.Base;
using DalmeLio.Core.Security;

namespace DalmeLio.S3Core
{
    /// <summary>
    /// Account type for S3-compatible object storage, connected with an
    /// access key + secret key pair.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "renaming")]
    public abstract class S3AccountBase: PasswordAuthAccountBase, IS3Account
    {
		/// <summary>
        /// Endpoint convention for the provider (AWS, R2, B2, MinIO, ...).
        /// </summary>
        public abstract S3EndpointProfile GetEndpointProfile();

        /// <summary>
        /// The access key identifier, shown to the user.
        /// </summary>
        public string AccessKey
        {
            // The access key is stored in the inherited Username, so the signer reads it back as
            // Cred.Username.
            get { return this.Username; }
            set { this.Username = value; }
        }

        /// <summary>
        /// The secret access key. Used to sign requests.
        /// </summary>
        [SensitiveData]
        public string SecretKey
        {
            // The secret is stored in the inherited Password, so it is kept and handled the way
            // the base account keeps passwords.
            get { return this.Password; }
            set { this.Password = value; }
        }

		/// <summary>
        /// Optional bucket for keys scoped to a single bucket (Cloudflare R2
        /// account-level tokens, Backblaze B2 scoped application keys). Where the
        /// key cannot list buckets, DalmeLio opens here directly.
        /// </summary>
        public string DefaultBucket { get; set; }
    }
}
