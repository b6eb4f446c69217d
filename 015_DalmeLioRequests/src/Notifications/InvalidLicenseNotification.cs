using MediatR;

namespace DalmeLio.Requests.Notifications
{
    /// <summary>
    /// Pushed when the licence server refused the stored licence; Code and Msg are its answer.
    /// </summary>
    public class InvalidLicenseNotification : INotification
    {
        public int Code { get; set; }

        public string Msg { get; set; }
    }
}
