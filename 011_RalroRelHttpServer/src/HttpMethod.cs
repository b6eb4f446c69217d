namespace RalroRel
{
    /// <summary>
    /// Method names for the method argument of RalroRel.HttpClient.
    /// </summary>
    public static class HttpMethod
    {
        public const string POST = "POST";

        public const string PUT = "PUT";

        public const string DELETE = "DELETE";
    }
}
