namespace AceC9
{
    /// <summary>
    /// Names the Ace editor app shares with its page: its display name, the route its files are
    /// served under (AppBase's "/file/*") and the name of the object the page reports edits to.
    /// </summary>
    internal static class Constants
    {
        public const string CodeEditorName = "Ace Code Editor";

        public const string HttpFileUrl = "/file/";

        public const string JsObjectName = "aceHost";
    }
}
