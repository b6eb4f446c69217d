namespace Koofr.Models
{
    /// <summary>
    /// An entry of a Koofr folder listing; member names follow the JSON keys. type is "file" or
    /// "dir", modified is in milliseconds since 1970 (UTC).
    /// </summary>
    public class KoofrFile
    {
        public string name { get; set; }

        public string type { get; set; }

        public long size { get; set; }

        public long modified { get; set; }

        public string contentType { get; set; }
    }
}
