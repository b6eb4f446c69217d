/*
 * Lists three document kinds: Docs, Sheets and Slides.
 */
namespace GoogleDrive.Enums
{
    public enum GoogleAppFileType
    {
        Docs,
        Sheets,
        Slides
    }
}
