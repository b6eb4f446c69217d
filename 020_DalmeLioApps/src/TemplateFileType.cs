namespace DalmeLio.Apps
{
    /// <summary>
    /// How an app makes a new file of an extension: not at all, as an empty file, or as a copy of a
    /// template file (the app's "template.&lt;ext&gt;" or one the app names).
    /// </summary>
    public enum TemplateFileType
    {
        NotSupported,
        EmptyFile,
        TemplateFile,
        Default = EmptyFile,
        local = EmptyFile,
        UseLocalFile = TemplateFile,
        EXTERNAL = TemplateFile,
        WebResource = TemplateFile,
        Data = NotSupported
    }
}
