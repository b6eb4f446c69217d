using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace DalmeLio.S3Core.Models
{
    /// <summary>
    /// XML documents of the S3 API the API base reads and writes (namespace
    /// http://s3.amazonaws.com/doc/2006-03-01/).
    /// </summary>
    internal static class S3Xml
    {
        public const string Namespace = "http://s3.amazonaws.com/doc/2006-03-01/";
    }

    /// <summary>Answer of ListBuckets (GET on the service).</summary>
    [XmlRoot("ListAllMyBucketsResult", Namespace = S3Xml.Namespace)]
    public class ListAllMyBucketsResult
    {
        [XmlElement("Buckets")]
        public BucketList Buckets { get; set; }
    }

    public class BucketList
    {
        [XmlElement("Bucket")]
        public ObservableCollection<Bucket> List { get; set; }
    }

    public class Bucket
    {
        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("CreationDate")]
        public string CreationDate { get; set; }
    }

    /// <summary>Answer of ListObjectsV2 (GET on a bucket with list-type=2).</summary>
    [XmlRoot("ListBucketResult", Namespace = S3Xml.Namespace)]
    public class ListBucketResult
    {
        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("Prefix")]
        public string Prefix { get; set; }

        /// <summary>"true" when more keys follow under NextContinuationToken.</summary>
        [XmlElement("IsTruncated")]
        public string IsTruncated { get; set; }

        [XmlElement("NextContinuationToken")]
        public string NextContinuationToken { get; set; }

        [XmlElement("Contents")]
        public List<BucketItem> Contents { get; set; }

        [XmlElement("CommonPrefixes")]
        public List<CommonPrefixes> CommonPrefixes { get; set; }
    }

    /// <summary>An object of a listing; Size is the byte count as text.</summary>
    public class BucketItem
    {
        [XmlElement("Key")]
        public string Key { get; set; }

        [XmlElement("LastModified")]
        public string LastModified { get; set; }

        [XmlElement("ETag")]
        public string ETag { get; set; }

        [XmlElement("Size")]
        public string Size { get; set; }
    }

    /// <summary>A "folder" of a delimited listing: the key prefix up to the next "/".</summary>
    public class CommonPrefixes
    {
        [XmlElement("Prefix")]
        public string Prefix { get; set; }
    }

    /// <summary>Body of a multi-object delete (POST ?delete).</summary>
    [XmlRoot("Delete", Namespace = S3Xml.Namespace)]
    public class DeleteObjects
    {
        [XmlElement("Quiet")]
        public bool Quiet { get; set; } = true;

        [XmlElement("Object")]
        public List<DeleteObject> Object { get; set; } = new List<DeleteObject>();
    }

    public class DeleteObject
    {
        [XmlElement("Key")]
        public string Key { get; set; }
    }
}
