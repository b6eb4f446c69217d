using System;
using System.Reflection;

using DalmeLio.Core.Base;

namespace DalmeLio.S3Core
{
    /// <summary>
    /// Endpoint convention for a provider, used by the API to build requests.
    ///
    /// Templates placeholders:
    ///   {bucket}      bucket name
    ///   {region}      storage region
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true, Feature = "renaming")]
    public class S3EndpointProfile
    {
        /// <summary>
        /// Template for the host of the storage service.
        /// </summary>
        public string ServiceHostTemplate { get; set; }

        /// <summary>
        /// Template for the host of a single bucket, used when <see cref="Addressing"/> is not path style.
        /// </summary>
        public string BucketHostTemplate { get; set; }

        public S3Addressing Addressing { get; set; }

        /// <summary>
        /// URL scheme, https by default.
        /// </summary>
        public string Scheme { get; set; } = "https";

        /// <summary>
        /// Region used for SigV4 signing. Independent from the endpoint host so that
        /// providers can share the same host template yet use different regions.
        /// </summary>
        public string SigningRegion { get; set; } = "us-east-1";

        /// <summary>
        /// Custom endpoint override (one host, path style).
        /// </summary>
        public string CustomEndpointHost { get; set; }

        /// <summary>
        /// A custom host always forces path style, whatever Addressing says.
        /// </summary>
        bool UsePathStyle => Addressing == S3Addressing.Path
                             || !string.IsNullOrEmpty(CustomEndpointHost);

        string ServiceHost()
        {
            if (!string.IsNullOrEmpty(CustomEndpointHost))
                return CustomEndpointHost;
            return (ServiceHostTemplate ?? "")
                .Replace("{region}", SigningRegion ?? "");
        }

        /// <summary>
        /// Both placeholders are replaced; null values turn into empty strings.
        /// </summary>
        string BucketHost(string bucket) =>
            (BucketHostTemplate ?? "")
                .Replace("{bucket}", bucket ?? "")
                .Replace("{region}", SigningRegion ?? "");

        public string BucketBaseUrl(string bucket)
        {
            if (!UsePathStyle)
            {
                return Scheme + "://" + BucketHost(bucket);
            }

            return Scheme + "://" + ServiceHost() + "/" + bucket;
        }

        public string ServiceBaseUrl()
        {
            // The trailing "/" is the path for the bucket listing request.
            return Scheme + "://" + ServiceHost() + "/";
        }
    }
}
