/*
 * Wraps a shell command line, which the constructor splits once into quoted or space-separated
 * parts. The first part resolves to an executable path, with bare names searched on PATH. That
 * path feeds the lazily cached display name and icon. GetArgumentsString rebuilds the other parts
 * around a given file name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using DalmeLio.Core.Misc;
using LocalApp.Models;
using Microsoft.WindowsAPICodePack.Shell;
using static LocalApp.Utils.AppInfoUtil;
using ImageSource = System.Windows.Media.ImageSource;
using Int32Rect = System.Windows.Int32Rect;

namespace LocalApp.Utils
{
  public class AppInfo
  {
    private string displayName;
    private string exePath;
    private List<string> parts;
    private ImageSource icon;

    public AppInfo(string command)
    {
      FormatedCommand(command); // eg.: xcopy.exe /d /e /c /h /i
    }

    public string ExePath
    {
      // parts always has an entry because FormatedCommand adds the remainder unconditionally. An
      // unresolved path is cached as an empty string and is not retried.
      get { return exePath ?? (exePath = GetExePath(parts.First())); }
    }

    public string DisplayName
    {
      get { return displayName ?? (displayName = GetDisplayName()); }
    }

    public ImageSource Icon
    {
      // A null result is not cached, so a failed lookup repeats on every read.
      get { return icon ?? (icon = GetIcon()); }
    }

    private ImageSource GetIcon()
    {
      if(String.IsNullOrEmpty(ExePath) || !File.Exists(ExePath))
        return null;
      try
      {
        // Any failure falls through to the catch and yields null. Freeze lets the WPF bitmap be
        // used from other threads.
        using(var icon = System.Drawing.Icon.ExtractAssociatedIcon(ExePath))
        {
          if(icon == null)
            return null;
          var image = Imaging.CreateBitmapSourceFromHIcon(
            icon.Handle, Int32Rect.Empty,
            BitmapSizeOptions.FromEmptyOptions());
          image?.Freeze();
          return image;
        }
      }
      catch
      {
        // ignored
      }
      return null;
    }

    private ImageSource GetDefaultIcon()
    {
      return null;
    }

    private string GetDisplayName()
    {
      var name = String.Empty;
      try
      {
        // With fewer than two parts, GetOpenDisplayName throws on its index, and the catch below
        // leads to the file-name fallback.
        if(ExePath.EndsWith(AppName, StringComparison.OrdinalIgnoreCase)) // open
        {
          name = GetOpenDisplayName();
        }
        else if(ExePath.EndsWith(ExeExt, StringComparison.OrdinalIgnoreCase)) // .exe only
        {
          // System.Diagnostics.FileVersionInfo.GetVersionInfo does not seem to work with some exes
          name = FileVersionInfo.GetVersionInfo(ExePath).FileDescription;
          if(String.IsNullOrEmpty(name))
          {
            // This is slower but based on official docs
            name = ((ShellObject)ShellFile.FromFilePath(ExePath)).Properties.System.FileDescription.Value;
          }
        }
      }
      catch
      {
      }
      if(String.IsNullOrEmpty(name))
      {
        name = CommonHelper.GetName(ExePath).Replace(ExeExt, String.Empty);
      }
      return name;
    }

    public override string ToString()
    {
      return DisplayName + @" " + ExePath;
    }

    private static int FindMatch(string cmd, int start)
    {
      // A part opened by a quote ends at the next quote, and any other part ends at the next
      // space. Returns -1 when no terminator follows start.
      var endChar = cmd[start] == '"' ? '"' : ' ';
      return cmd.IndexOf(endChar.ToString(), start + 1, StringComparison.Ordinal);
    }

    private string GetOpenDisplayName()
    {
      var iconPath = parts[1];
      if(iconPath.Contains(","))
        iconPath = iconPath.Substring(0, iconPath.IndexOf(","));
      iconPath = GetExePath(iconPath);
      return FileVersionInfo.GetVersionInfo(iconPath).FileDescription;
    }

    private string GetExePath(string path)
    {
      path = Environment.ExpandEnvironmentVariables(path.Trim('\"'));
      // A path containing a backslash is returned without an existence check. A bare name is tried
      // in each PATH directory in order, and an empty string means no match.
      if(path.Contains(@"\"))
        return path;
      var pathVariable = Environment.ExpandEnvironmentVariables(@"%PATH%");
      foreach(var dir in pathVariable.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries))
      {
        string candidate = Path.Combine(dir.Trim().Trim('\"'), path);
        if(File.Exists(candidate))
          return candidate;
      }
      return String.Empty;
    }

    #region Command format

    private void FormatedCommand(string command)
    {
      if(command.EndsWith(ExeExt) && command[0] != '\"')
        command = '\"' + command + '\"';
      parts = new List<string>();
      var lastEnd = 0;
      int currentEnd;
      // Example: 'app /d /e' yields 'app' (space at 3), then '/d' (space at 6). No space follows
      // 7, so the loop ends and '/e' is added as the remainder.
      while(lastEnd < command.Length && (currentEnd = FindMatch(command, lastEnd)) != -1)
      {
        parts.Add(command.Substring(lastEnd, currentEnd - lastEnd + 1).Trim());
        lastEnd = currentEnd + 1;
      }

      parts.Add(command.Substring(lastEnd).Trim());
    }

    public string GetArgumentsString(string fileName)
    {
      var args = parts.Skip(1).ToList();
      var originalName = args.FirstOrDefault(s => s.EndsWith(FilePlaceholder) || s.EndsWith(QuotedFilePlaceholder));
      if(originalName != null)
      {
        var i = args.IndexOf(originalName);
        // The whole matched argument, minus its outer quotes, is replaced by fileName, so
        // surrounding quotes survive. With no match, the name is appended in quotes.
        args[i] = args[i].Replace(originalName.Trim('\"'), fileName);
      }
      else
      {
        args.Add('\"'+fileName+'\"');
      }
      return string.Join(@" ", args).Trim().Replace(ExcessiveSpace, SingleSpace);
    }
    #endregion

  } //Class
} //Namesp
