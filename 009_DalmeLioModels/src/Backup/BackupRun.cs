using System;

namespace DalmeLio.Models.Backup
{
    /// <summary>
    /// One execution of a backup job.
    /// </summary>
    public class BackupRun
    {
        public string Id { get; set; }

        public DateTimeOffset StartTime { get; set; }

        // Null until the run finishes.
        public DateTimeOffset? EndTime { get; set; }

        public BackupRunStatus Status { get; set; }

        public string ErrorMsg { get; set; }

        /// <summary>
        /// Null when no size was recorded for the run.
        /// </summary>
        public long? TransferSize { get; set; }


        // Name of the backup folder this run wrote to inside the target folder.
        public string FolderName { get; set; }
    }
}
