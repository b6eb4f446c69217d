/*
 * A snapshot of storage quota that derives free space from the total and used figures, or reports
 * an unlimited quota.
 */
using System;

namespace DalmeLio.Core.Models
{
    [Serializable]
    public class StorageQuota
    {
        #region Private
        private long _usedSpace;
        #endregion

        public StorageQuota(long totalSpace, long usedSpace)
        {
            UsedSpace = usedSpace;
            TotalSpace = totalSpace;
            IsUnlimited = false;
        }

        public StorageQuota(bool isUnlimited)
        {
            // This constructor leaves UsedSpace and TotalSpace at 0.
            IsUnlimited = isUnlimited;
        }

        /// <summary>
        /// Example: total 100 and used 130 give Math.Max(0, -30), which is 0. An unlimited quota
        /// returns long.MaxValue whatever the totals are.
        /// </summary>
        public long FreeSpace => IsUnlimited ? long.MaxValue : Math.Max(0, TotalSpace - UsedSpace);
        public bool IsUnlimited { get; }
        public long UsedSpace { get => _usedSpace; set => _usedSpace = value; }
        public long TotalSpace { get; set; }
    }
}
