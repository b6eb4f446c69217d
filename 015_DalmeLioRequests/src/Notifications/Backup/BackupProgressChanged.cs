using MediatR;

namespace DalmeLio.Requests.Notifications.Backup
{
    /// <summary>
    /// Pushed while a backup runs; Progress is the text to show next to it (empty when it ends).
    /// </summary>
    public class BackupProgressChanged : INotification
    {
        public string BackupId { get; set; }

        public string Progress { get; set; }
    }
}
