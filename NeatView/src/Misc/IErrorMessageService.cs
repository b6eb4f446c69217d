using System;
using System.Threading.Tasks;

namespace NeatView.Misc
{
    /// <summary>What the error dialogs ask the application: readable error texts and log reports.</summary>
    public interface IErrorMessageService
    {
        /// <summary>The text to show for the exception (null: none better than its message).</summary>
        string GetFriendlyText(Exception exception);

        /// <summary>Sends the latest log with the summary to the support.</summary>
        Task SendLatestLog(string summary);
    }
}
