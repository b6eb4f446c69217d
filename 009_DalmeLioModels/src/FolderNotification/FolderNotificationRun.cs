/*
 * Records one run of a folder-notification job: start time, an end time that may be null, status,
 * error text, the changes found and a summary.
 */
using System;
using System.Collections.Generic;

namespace DalmeLio.Models.FolderNotification
{
    public class FolderNotificationRun
    {
        public string Id { get; set; }

        public DateTimeOffset StartTime { get; set; }

        public DateTimeOffset? EndTime { get; set; }

        public FolderNotificationRunStatus Status { get; set; }

        public string ErrorMsg { get; set; }

        public List<FolderNotificationChange> Changes { get; set; }

        public string Summary { get; set; }
    }
}
