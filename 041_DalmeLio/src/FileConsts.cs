/// <summary>
/// Content types of the answers the program's local HTTP controllers write.
/// </summary>
public static class FileConsts
{
    public const string MIMETypeText = "text/plain";
}
