using System;
using System.Collections.Generic;
using System.Linq;
using DalmeLio.Core.Cache;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Notifications.Cache;

/// <summary>
/// The members of ICacheManager that ConnectionManagerBase calls, over the same store as the rest
/// of FileEntryCache.
/// </summary>
public sealed partial class FileEntryCache
{
    /// <summary>
    /// The cached listing of a folder, or null when its content was never stored.
    /// </summary>
    public List<FileEntryBase> GetFolderContent(FileEntryBase folder)
    {
        if (!HasContent(folder))
        {
            return null;
        }

        return GetContent(folder).ToList();
    }

    /// <summary>
    /// Stores a listing fetched from the server as the folder's content.
    /// </summary>
    public void SetFolderContent(FileEntryBase folder, List<FileEntryBase> content)
    {
        SetCachedContent(folder, content ?? new List<FileEntryBase>());
    }

    /// <summary>
    /// Adds the copy the server made of an item under its new path.
    /// </summary>
    public void Copy(string destinationPath, FileEntryBase item)
    {
        AddAtPath(destinationPath, item);
    }

    /// <summary>
    /// Adds a folder the server created under its path.
    /// </summary>
    public void CreateDirectory(string path, FileEntryBase directory)
    {
        AddAtPath(path, directory);
    }

    private void AddAtPath(string fullName, FileEntryBase entry)
    {
        if (entry == null)
        {
            return;
        }

        lock (m_Lock)
        {
            entry.FullName = fullName;
            entry.Name = CommonHelper.GetName(fullName);
            try
            {
                m_FileCache.Add(entry);
                TriggerService.Push(new ItemAddedNotification(entry));
            }
            catch (Exception)
            {
                // As in Add: a failed add is dropped without a notification.
            }
        }
    }
}
