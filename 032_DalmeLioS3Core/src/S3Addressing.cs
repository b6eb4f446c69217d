namespace DalmeLio.S3Core
{
    /// <summary>
    /// How a bucket is addressed: in the path ("host/bucket/key") or in the host name
    /// ("bucket.host/key").
    /// </summary>
    public enum S3Addressing
    {
        VirtualHost,
        Path
    }
}
