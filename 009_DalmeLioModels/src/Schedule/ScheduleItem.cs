/*
 * Pairs a set of source items under one parent folder with a target folder and its parent, plus an
 * id and the time added; unlike ScheduledTransferItem it has no schedule, status or runs.
 */
using System;
using System.Collections.Generic;
using DalmeLio.Core.Models;

namespace DalmeLio.Models.Schedule
{
    [Serializable]
    public class ScheduleItem
    {
        public string Id { get; set; }

        public DateTime Added { get; set; }

        public FileEntryBase SourceParentFolder { get; set; }

        public List<FileEntryBase> SourceItems { get; set; }

        public FileEntryBase TargetParentFolder { get; set; }

        public FileEntryBase TargetFolder { get; set; }
    }
}
