/*
 * Builds the list of shell New-menu entries on first read of Items and caches it in a static
 * field. It scans HKEY_CLASSES_ROOT keys named '*' or starting with '.' and walks each one
 * depth-first. Any subkey named ShellNew that has values becomes a ShellNewItemInfo with a title,
 * an icon and a type name. The static progId is set from the top-level key's default value and is
 * read throughout that key's recursion, so the walk must stay sequential.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using DalmeLio.Core.Misc;
using LocalApp.Models;
using Microsoft.Win32;

namespace LocalApp.Utils
{
  public static class ShellNewContextMenu
  {
    #region Private statics

    private static List<ShellNewItemInfo> items;
    private static object progId;

    private static readonly RegistryKeyPermissionCheck PermissionCheck = RegistryKeyPermissionCheck.ReadSubTree;
    private static readonly RegistryRights Permissions = RegistryRights.ExecuteKey;

    #endregion

    public static List<ShellNewItemInfo> Items
    {
      get { return items ?? (items = ShellNewContextMenu.GetItems()); }
    }

    private static Icon GetRegisteredIcon(string key, bool isSmall)
    {
      // For 'txt' or '.txt' the shell is asked about '*.txt'. SHGFI_USEFILEATTRIBUTES makes it
      // answer from the extension alone, so no such file has to exist.
      key = !key.StartsWith(@".") ? @"." + key : key;
      var fileName = @"*" + key;
      var shinfo = default(ExtractFileInfoHelper.SHFILEINFO);
      uint sFileInfoFlag = ExtractFileInfoHelper.SHGFI_USEFILEATTRIBUTES | ExtractFileInfoHelper.SHGFI_ICON;
      sFileInfoFlag = sFileInfoFlag | (isSmall ? ExtractFileInfoHelper.SHGFI_SMALLICON : ExtractFileInfoHelper.SHGFI_LARGEICON);
      ExtractFileInfoHelper.SHGetFileInfo(fileName, ExtractFileInfoHelper.FILE_ATTRIBUTE_NORMAL, ref shinfo,
        (uint)Marshal.SizeOf(shinfo),
        sFileInfoFlag);
      return Icon.FromHandle(shinfo.hIcon);
    }

    private static string GetProgId(string key)
    {
      using(var keyRoot = Registry.ClassesRoot.OpenSubKey(key, PermissionCheck, Permissions))
      {
        if(keyRoot == null)
          return null;
        using(var p = keyRoot.OpenSubKey(@"ShellNew") ?? keyRoot.OpenSubKey(@"shellnew"))
        {
          if(p == null)
            return null;
          var obj = p.GetValue(string.Empty);
          // Only a ShellNew default value mentioning .exe in either case counts. Anything else, or
          // a missing key, returns null.
          if(obj != null &&
             (obj.ToString().Contains(".exe") | obj.ToString().Contains(".EXE")))
            return obj.ToString();
        }
      }
      return null;
    }

    private static List<ShellNewItemInfo> GetItems()
    {
      var result = new List<ShellNewItemInfo>();
      var subKeyNames = Registry.ClassesRoot.GetSubKeyNames();
      var count = subKeyNames.Length;
      for(var i = 0; i < count; ++i)
      {
        if(subKeyNames[i].StartsWith(@".") || subKeyNames[i].ToLower() == @"*")
        {
          var keyName = subKeyNames[i];
          ProcessListing(Registry.ClassesRoot, keyName, true, result);
        }
      }
      return result;
    }

    private static void ProcessListing(RegistryKey keyRoot, string keyPath, bool appendIcon, List<ShellNewItemInfo> result)
    {
      var key = keyRoot.OpenSubKey(keyPath, PermissionCheck, Permissions);
      try
      {
        if(key != null)
        {
          if(appendIcon)
            progId = key.GetValue(string.Empty);
          foreach(var sk in key.GetSubKeyNames())
          {
            if(sk.Equals("ShellNew", StringComparison.OrdinalIgnoreCase) ||
               sk.Equals("shellnew", StringComparison.OrdinalIgnoreCase))
            {
              var sk1 = key.OpenSubKey(sk);
              if(sk1 != null && sk1.ValueCount != 0)
              {
                // The key's default value names the class key to read for the title: for example,
                // '.abc' with default 'abcfile' reads HKCR\abcfile. If that value is empty or
                // 'Document', the key's path under keyRoot is used instead. The title stays null
                // when the looked-up key gives nothing but 'Document'.
                var o1 = key.GetValue(null, "Document", RegistryValueOptions.DoNotExpandEnvironmentNames);
                var commandPath = o1 != null && !String.IsNullOrEmpty(o1.ToString()) && o1.ToString()!="Document"
                  ? o1.ToString()
                  : key.Name.Replace(keyRoot.Name + @"\", String.Empty);
                var keyRoot1 = Registry.ClassesRoot.OpenSubKey(commandPath, RegistryKeyPermissionCheck.Default, RegistryRights.ExecuteKey);
                o1 = "Document";
                string title;
                try
                {
                  if(keyRoot1 != null)
                    o1 = keyRoot1.GetValue(null, o1, RegistryValueOptions.DoNotExpandEnvironmentNames);
                  title = !String.IsNullOrEmpty(o1?.ToString()) && o1.ToString()!="Document" ? o1.ToString() : null;
                }
                finally
                {
                  keyRoot1?.Dispose();
                }
                // keyPath is the extension only at the top level; in nested calls it is the subkey
                // name passed down.
                var icon = GetRegisteredIcon(keyPath, false);
                if(progId != null)
                {
                  var typeName = GetProgId(progId.ToString());
                  // Items are added only when the prog id's own ShellNew value names an
                  // executable.
                  if(typeName != null)
                  {
                    var item = new ShellNewItemInfo(key.Name, title, icon, typeName, sk1);
                    result.Add(item);
                  }
                }
              }
            }
            // Every subkey, ShellNew included, is searched again with appendIcon false.
            ProcessListing(key, sk, false, result);
          }
        }
      }
      finally
      {
        key?.Dispose();
      }
    }
  }
}
