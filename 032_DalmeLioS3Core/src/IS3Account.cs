namespace DalmeLio.S3Core
{
    /// <summary>
    /// What S3ApiBase reads from its account: the provider's endpoint convention and the bucket
    /// a single-bucket key is bound to.
    /// </summary>
    public interface IS3Account
    {
        S3EndpointProfile GetEndpointProfile();

        /// <summary>Bucket bound to the account; null or blank when the key can list buckets.</summary>
        string DefaultBucket { get; set; }
    }
}
