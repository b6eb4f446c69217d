/*
 * Groups FTP connection and transfer options as plain auto-properties. Values start at zero or
 * false, and nothing here checks ranges or applies them to a connection.
 */
namespace FTP.Models
{
    public class FtpSettingInfo
    {
        public int Throttle { get; set; }
        public int Timeout { get; set; }
        public int KeepAlive { get; set; }
        public bool AsciiTransfer { get; set; }
        public int ProgressUpdateInterval { get; set; }
        public int MaxSimultaneousTransfers { get; set; }
        public bool SendSignals { get; set; }
        public bool SendAbor { get; set; }
        public bool AdvancedTransfer { get; set; }
        public bool ChangeDirBeforeListing { get; set; }
        public bool ChangeDirBeforeTransfer { get; set; }
        public bool Compress { get; set; }
        public bool SmartPath { get; set; }
        public int ServerOs { get; set; }

    }
}
