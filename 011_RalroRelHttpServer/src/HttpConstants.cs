/*
 * Holds the JSON media type as a shared string constant.
 */
namespace RalroRel
{
    public static class HttpConstants
    {
        public const string ContentTypeJSON = "application/json";
    }
}
