namespace DalmeLio.Requests.Handlers.Notifications
{
    /// <summary>
    /// Where the Telegram Bot API is reached. A run or a test points it at a local server.
    /// </summary>
    public static class TelegramEndpoint
    {
        private static string _baseUrl = "https://api.telegram.org";

        public static string BaseUrl
        {
            get => _baseUrl;
            set => _baseUrl = string.IsNullOrWhiteSpace(value) ? "https://api.telegram.org" : value.TrimEnd('/');
        }
    }
}
