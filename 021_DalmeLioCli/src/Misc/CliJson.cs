/*
 * Holds plain data classes with no behaviour. When they are passed to CliOutput.WriteJson, its
 * settings camel-case the property names, so Id is written as "id" and CliVersion as "cliVersion".
 */
using System;
using System.Collections.Generic;

namespace DalmeLio.Cli.Misc
{
    // The shapes the verbs write with --json.

    public class CliAccountJson
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }

    public class CliAccountSummaryJson
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }

    public class CliStatusJson
    {
        public string CliVersion { get; set; }
        public string Binary { get; set; }
        public string CoreVersion { get; set; }
        public string DataDir { get; set; }
        /// <summary>
        /// Any IEnumerable is serialized as a JSON array, and a lazy sequence is enumerated only
        /// when it is serialized.
        /// </summary>
        public IEnumerable<CliAccountSummaryJson> Accounts { get; set; }
    }

    public class CliInfoJson
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public bool IsDirectory { get; set; }
        /// <summary>
        /// A null size is still written, as JSON null, because the serializer settings do not skip
        /// null values.
        /// </summary>
        public long? Size { get; set; }
        /// <summary>
        /// Newtonsoft's default date handling writes these in ISO 8601 form.
        /// </summary>
        public DateTime? Modified { get; set; }
        public DateTime? Created { get; set; }
        public string Mime { get; set; }
        public string Extension { get; set; }
        /// <summary>
        /// Written as a nested object with camel-cased "name" and "type" properties.
        /// </summary>
        public CliAccountSummaryJson Account { get; set; }
    }

    public class CliEntryJson
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public bool IsDirectory { get; set; }
        public long? Size { get; set; }
        public DateTime? Modified { get; set; }
    }

    public class CliSizeJson
    {
        public string Path { get; set; }
        /// <summary>
        /// The total is a long, so byte counts beyond int's limit of 2,147,483,647 fit; the file
        /// and folder counts stay int.
        /// </summary>
        public long Bytes { get; set; }
        public int Files { get; set; }
        public int Folders { get; set; }
    }

    public class CliCreatedJson
    {
        public string Created { get; set; }
    }

    public class CliDeletedJson
    {
        public string Deleted { get; set; }
    }

    public class CliTransferResultJson
    {
        public int Uploaded { get; set; }
        public int Failed { get; set; }
        public long Bytes { get; set; }
    }
}
