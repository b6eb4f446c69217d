/*
 * Describes one ShellNew entry for the "New" menu: extension, description, icon, program path, and
 * how the new file's content is made. The constructor normalises the extension, then reads the
 * ShellNew key to set TemplateFileType and either a template path or raw template data. App reads
 * TemplateFileType and TemplateFilePath to create files.
 */
using System;
using System.Text;
using Microsoft.Win32;
using DalmeLio.Apps;

namespace LocalApp.Models
{
    [Serializable]
    public class ShellNewItemInfo
    {
        private byte[] _templateData;

        public ShellNewItemInfo(string ext, string desc, object icon, string tPath, RegistryKey sKey)
        {
            Extension = ConvertToNormalExtension(ext);
            Description = desc;
            AppExePath = tPath;
            Icon = icon;
            ParseShellNewKey(sKey);
        }

        public string Extension { get; }

        public object Icon { get; }

        public string Description { get; }

        public string AppExePath { get; }

        public TemplateFileType TemplateFileType { get; private set; }


        public string TemplateFilePath { get; private set; }

        public override string ToString()
        {
            return Description + " (" + Extension + ")";
        }

        private static string ConvertToNormalExtension(string ext)
        {
            // The text is split on backslashes with empty parts dropped, and the second part is
            // kept when there is more than one. So "a\.txt" gives ".txt", and ".txt" stays as it
            // is.
            string[] ex = ext.Split("\\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries); //.* or .*\;]
            if (ex.Length > 1)
                ext = ex[1];
            return ext;
        }

        private static byte[] SerializeIcon(object customIcon)
        {
            // A byte array is returned unchanged and null stays null. Anything else becomes the
            // UTF-8 bytes of its text, so the string "ab" gives 2 bytes.
            if (customIcon is byte[] bytes)
                return bytes;
            if (customIcon == null)
                return null;
            return Encoding.UTF8.GetBytes(customIcon.ToString());
        }

        private void ParseShellNewKey(RegistryKey key)
        {
            // Value names are matched with Contains, and each match overwrites TemplateFileType,
            // so the last matching value in the key's order decides the type.
            foreach (string valueName in key.GetValueNames())
            {
                if (valueName.Contains("FileName"))
                {
                    // The value is read by the exact name "FileName", whatever name matched.
                    string tPath = key.GetValue("FileName").ToString();
                    if (!tPath.Contains(":"))
                        //the path is not real.
                        tPath = @"$CLSID\Documents\" + tPath;
                    TemplateFilePath = tPath;
                    TemplateFileType = TemplateFileType.UseLocalFile;
                }
                else if (valueName.Contains("Data"))
                {
                    object customIcon = key.GetValue("Data");
                    _templateData = SerializeIcon(customIcon);
                    TemplateFileType = TemplateFileType.Data;
                }
                else if (valueName.Contains("NullFile")) //Empty file
                {
                    // NullFile maps to Default, which is also what App uses when no ShellNew entry
                    // matches.
                    TemplateFileType = TemplateFileType.Default;
                }
            }
        }
    }
}
