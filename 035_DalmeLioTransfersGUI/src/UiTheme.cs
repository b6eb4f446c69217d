namespace DalmeLio.Transfers.GUI
{
    internal static class UiTheme
    {
        /// <summary>
        /// Flat icon of the transfer dialogs.
        /// </summary>
        public const string IconOutboundTransfer = "transfer";

        /// <summary>
        /// Summary sent with the log when the user reports failed transfer items.
        /// </summary>
        public const string SendReportExtraInfo = "Transfer errors";
    }
}
