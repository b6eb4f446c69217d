/*
 * Builds, once per process, the set of image file extensions the viewer accepts, and answers
 * whether a given extension is in that set. The static constructor chooses the CLSID registry view
 * that matches the process bitness and opens it read-only, then Init merges a fixed list of
 * decoder extensions with extensions read from the registry. GetCodecs lists the subkey names
 * under the codec key's Instance subkey and opens the CLSID entry of the same name for each one.
 * GetCodecInfoEntries reads FriendlyName and FileExtensions from each opened key, and
 * GetSupportedExtensions splits those values and upper-cases them. IsExtensionSupported
 * upper-cases its input and adds a leading dot so it can match the stored entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace ImageViewer;

public static class BitmapImageCheck
{
    static readonly string _ClassesRootLocation;
    private static readonly RegistryKey _ClassesRootKey;
    private static readonly string _CodecKey = @"{7ED96837-96F0-4812-B211-F13C24117ED3}\";
    private static string[] _ManifestExtensions;
    private static string[] _DecoderExtensions;
    private static string[] _AllSupportedExtensions;

    static BitmapImageCheck()
    {
        // A 32-bit process on a 64-bit OS reads the Wow6432Node view, so the codec entries found
        // match the process bitness.
        if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            _ClassesRootLocation = @"Wow6432Node\CLSID\";
        else
            _ClassesRootLocation = @"CLSID\";

        // Opened read-only. If the key is absent this is null, GetCodecs then returns an empty
        // list, and only the fixed decoder list is used.
        _ClassesRootKey = Registry.ClassesRoot.OpenSubKey(_ClassesRootLocation, false);
        // Must run after the key is opened, because Init reaches it through GetCodecs.
        Init();
    }

    public static string[] AllSupportedExtensions => _AllSupportedExtensions;

    private static void Set_AllSupportedExtensions(string[] value)
    {
        _AllSupportedExtensions = value;
    }

    public static bool IsExtensionSupported(string extension)
    {
        // Keeps only the text after the last dot, so "C:\pics\photo.jpg" becomes "jpg" and then
        // ".JPG". A bare "png" becomes ".PNG".
        if (extension.Contains("."))
            extension = extension.Substring(extension.LastIndexOf('.') + 1);
        extension = extension.ToUpper();
        extension = extension.Insert(0, ".");

        // This is an exact, case-sensitive match, which is why the input is upper-cased first.
        if (AllSupportedExtensions.Contains(extension))
            return true;
        return false;
    }

    private static void Init()
    {
        _ManifestExtensions = GetSupportedExtensions().ToArray(); //Windows Catalog

        // https://learn.microsoft.com/en-us/dotnet/desktop/wpf/graphics-multimedia/imaging-overview
        _DecoderExtensions = new[]
            { ".BMP", ".GIF", ".ICO", ".JPEG", ".JPG", ".PNG", ".TIFF", ".WDP", ".BMPF", ".DDS", ".JPGF", ".JXR", ".TIFF", ".TIFFF", ".WEBP" };


        // Fixed decoder entries come first and registry entries after them. Duplicates, within a
        // list or across the two, are kept.
        var arr = new string[_ManifestExtensions.Length + _DecoderExtensions.Length];
        Array.Copy(_DecoderExtensions, arr, _DecoderExtensions.Length);
        Array.Copy(_ManifestExtensions, 0, arr, _DecoderExtensions.Length, _ManifestExtensions.Length);
        Set_AllSupportedExtensions(arr);
    }

    private struct RegistryEntry
    {
        public string ContentType { get; set; }
        public string Extensions { get; set; }
    }
    /// <summary>
    /// Builds one entry per opened codec key. A missing value becomes an empty string.
    /// </summary>
    private static IEnumerable<RegistryEntry> GetCodecInfoEntries()
    {
        var codecInfoEntries = new List<RegistryEntry>();
        foreach (var registryKey in GetCodecs())
        {
            var entry = new RegistryEntry
            {
                ContentType = Convert.ToString(registryKey.GetValue("FriendlyName", string.Empty)),
                Extensions = Convert.ToString(registryKey.GetValue("FileExtensions", string.Empty))
            };
            codecInfoEntries.Add(entry);
        }
        return codecInfoEntries;
    }

    private static List<string> GetSupportedExtensions()
    {
        var codecInfoEntries = GetCodecInfoEntries();
        var result = new List<string>();
        foreach (var entry in codecInfoEntries)
        {
            // A value such as ".jpg,.jpeg" gives ".JPG" and ".JPEG". Parts are not trimmed.
            var extensions = entry.Extensions.Split(',');
            foreach (var extension in extensions)
                result.Add(extension.ToUpper());
        }

        return result;
    }

    private static IEnumerable<RegistryKey> GetCodecs()
    {
        var keys = new List<RegistryKey>();
        if (_ClassesRootKey != null)
        {
            var cKey = _ClassesRootKey.OpenSubKey(_CodecKey + @"Instance", false);
            if (cKey != null)
            {
                var instances = cKey.GetSubKeyNames(); //Beginning of subkeys for loaded codecs
                var instancePaths = GetCodecInstances();
                foreach (var path in instancePaths)
                {
                    // Opens CLSID\<name>, the class entry that shares the instance subkey's name,
                    // not the subkey under Instance.
                    var key = _ClassesRootKey.OpenSubKey(path);
                    if (key != null)
                        keys.Add(key);
                }
            }
        }

        return keys;
    }

    private static string[] GetCodecInstances()
    {
        if (_ClassesRootKey != null)
        {
            var cKey = _ClassesRootKey.OpenSubKey(_CodecKey + @"Instance", false);
            if (cKey != null)
                return cKey.GetSubKeyNames();
        }

        // Returned when either the CLSID key or the Instance subkey is missing.
        return null;
    }
}
