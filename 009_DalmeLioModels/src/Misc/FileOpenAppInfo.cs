/*
 * Describes an app for opening a file: its name, type and extra parameters.
 */
namespace DalmeLio.Models.Misc
{
    public class FileOpenAppInfo
    {

        public string Name { get; set; }

        public string Type { get; set; }

        public string AdditionalParams { get; set; }
    }
}
