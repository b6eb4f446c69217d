/*
 * Plain request body for an error report: free text, a contact email and an attached log, all
 * optional strings.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;

namespace DalmeLio.Core.Models.InternalService
{
    public class ErrorReportRequestModel
    {
        public ErrorReportRequestModel()
        {
        }

        public string Text { get; set; }

        public string Email { get; set; }

        public string Log { get; set; }
    }
}
