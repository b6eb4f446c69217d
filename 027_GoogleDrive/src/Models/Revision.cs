/*
 * JSON model for a revision, mapping only its modification time.
 */
using Newtonsoft.Json;
using System;

namespace GoogleDrive.Models
{
	public class Revision
	{
		[JsonProperty("modifiedTime")]
		public DateTime ModifiedTime { get; set; }
	}
}
