/*
 * Caches one account's file tree and its notifications in an on-disk or in-memory repository. The
 * repository is picked by account ID and created in OnBuiltUp, so that must run before any other
 * member. Writes take one lock, change the passed entries' names and paths in place, update the
 * repository and then push a notification through TriggerService. Content load times are kept in
 * CacheService under an account-specific key prefix. Lookups that throw reset the whole cache
 * instead of failing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalmeLio.Core.Base;
using DalmeLio.Core.Cache;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Notifications.Cache;
using DalmeLio.Core.Services;

public sealed partial class FileEntryCache : ICacheManager, IBuildUpInitialize
{
    private readonly AccountBase m_Account;
    /// <summary>
    /// Null until OnBuiltUp assigns it, so every other member needs OnBuiltUp to have run first.
    /// </summary>
    private IFileBrowser m_FileCache;
    /// <summary>
    /// Taken by Add, Remove, Rename, SetCachedContent and ResetCache; the read methods run without
    /// it.
    /// </summary>
    private readonly object m_Lock = new object();
    /// <summary>
    /// Starts every content-load-time key in CacheService, so ResetCache can drop all of them with
    /// one prefix removal.
    /// </summary>
    private readonly string qualifiedCachePrefix;
    private readonly bool m_IsInMemoryCache;

    public FileEntryCache(AccountBase account)
    {
        m_Account = account;
        // Only the account whose ID is 1000 uses the in-memory repository; every other ID gets the
        // on-disk one.
        m_IsInMemoryCache = m_Account.ID == 1000;
        qualifiedCachePrefix = string.Format(StringTable.Lookup(807474630), m_Account.ID);
    }

    private bool IsInMemoryCache()
    {
        return m_IsInMemoryCache;
    }

    public ITriggerService TriggerService { get; set; }

    public ICacheService CacheService { get; set; }

    /// <summary>
    /// The in-memory branch passes CacheService to the repository, so that property must be set
    /// before this is called.
    /// </summary>
    public void OnBuiltUp()
    {
        if (IsInMemoryCache())
        {
            m_FileCache = new InMemoryFileEntryRepository(m_Account.ID, CacheService);
        }
        else
        {
            m_FileCache = new FileEntryRepository(m_Account.ID);
        }
    }

    public void Add(FileEntryBase parent, FileEntryBase source)
    {
        lock (m_Lock)
        {
            // The full path is written onto the caller's entry before insertion, so that object is
            // changed even if the add then fails.
            source.FullName = CommonHelper.PathCombine(parent.FullName, source.Name);
            try
            {
                m_FileCache.Add(source);
                TriggerService.Push(new ItemAddedNotification(source));
            }
            catch (Exception)
            {
                return;
            }
        }
    }

    public IEnumerable<FileEntryBase> GetContent(FileEntryBase folder)
    {
        // Sorting descending on a bool puts directories first; the sort is stable, so each group
        // keeps the repository's order.
        return m_FileCache.GetChildren(folder.ItemId).OrderByDescending(entry => entry.IsDirectory);
    }

    /// <summary>
    /// Loads specific item by its full path.
    /// </summary>
    public FileEntryBase GetItemByPath(string path, bool loadChildren)
    {
        try
        {
            // The root comes from the account's API rather than from the cache.
            if (path == "/")
            {
                return ApiProvider.GetApi(m_Account).GetRootFolder();
            }
            // Any other path is looked up by the MD5 hash of its text.
            var id = CommonHelper.CalculateMd5Hash(path);
            return m_FileCache.Find(id, loadChildren);
        }
        catch (Exception)
        {
            // On any failure the whole cache is reset, with errors from the reset ignored, and
            // null is returned as if the item were missing.
            CommonHelper.IgnoreExceptions(ResetCache);
            return null;
        }
    }

    /// <summary>
    /// Loads ONLY sub-folders by its full path.
    /// </summary>
    public IEnumerable<FileEntryBase> GetSubFolders(FileEntryBase parent)
    {
        return m_FileCache.GetSubFolders(parent.ItemId);
    }

    public bool HasContent(FileEntryBase parent)
    {
        try
        {
            return m_FileCache.HasChildren(parent.ItemId);
        }
        catch (Exception)
        {
            // Same recovery as GetItemByPath: reset the cache and report no children.
            CommonHelper.IgnoreExceptions(ResetCache);
            return false;
        }
    }

    public bool IsContentRecentlyUpdated(FileEntryBase folder)
    {
        DateTime? lastUpdatedTime = GetContentLoadTime(folder.FullName);
        if (!lastUpdatedTime.HasValue)
        {
            return false;
        }
        // A load 15 seconds ago gives true and one 25 seconds ago gives false, both on the local
        // clock. A folder never loaded, or whose time was removed, also gives false.
        return (DateTime.Now - lastUpdatedTime.Value).TotalSeconds < 20;
    }

    public bool HasSubFolders(FileEntryBase parent)
    {
        return m_FileCache.HasSubFolders(parent.ItemId);
    }

    public void Remove(string itemId)
    {
        lock (m_Lock)
        {
            var existingEntry = m_FileCache.Get(itemId);
            // An id not in the repository is a no-op and pushes no notification.
            if (existingEntry == null)
            {
                return;
            }
            m_FileCache.DeleteById(existingEntry.ID);
            m_FileCache.Rename(existingEntry.FullName + "/");
            TriggerService.Push(new ItemRemovedNotification(existingEntry));
        }
    }

    public void ResetCache()
    {
        lock (m_Lock)
        {
            if (IsInMemoryCache())
            {
                m_FileCache.Refresh();
            }
            else
            {
                DatabaseRegistry.DeleteDatabaseFiles(m_Account.ID);
                // This instance keeps its old repository; later work should go through the
                // account's new Cache, which BuildUp has prepared.
                m_Account.Cache = new FileEntryCache(m_Account).BuildUp(false);
            }
            // Both branches then drop every content load time, so no folder reads as recently
            // updated.
            CacheService.RemoveByPrefix(qualifiedCachePrefix);
        }
    }

    public void Rename(FileEntryBase item, string newFullName)
    {
        lock (m_Lock)
        {
            // Captured before the entry changes, so the notification carries both the old and the
            // new path.
            string oldFullName = item.FullName;
            m_FileCache.DeleteMatchingItem(item.ItemId);
            m_FileCache.Rename(item.FullName + "/");
            if (item.IsDirectory)
            {
                // Runs before FullName changes, so the load times removed are those under the old
                // path.
                RemoveContentLoadTime(item.FullName);
            }
            item.Name = CommonHelper.GetName(newFullName);
            item.FullName = newFullName;
            // The same object is re-added under its new name and path; its ItemId is not touched
            // here.
            m_FileCache.Add(item);
            TriggerService.Push(new ItemUpdatedNotification(oldFullName, item));
        }
    }

    public void SetCachedContent(FileEntryBase parent, List<FileEntryBase> content)
    {
        // Full names are set outside the lock, changing the entries of content in place.
        foreach (FileEntryBase entryBase in content)
        {
            entryBase.FullName = CommonHelper.PathCombine(parent.FullName, entryBase.Name);
        }
        lock (m_Lock)
        {
            m_FileCache.Navigate(parent.ItemId);
            // Duplicate names are renamed before the batch is stored.
            FixDuplicates(content);
            m_FileCache.Add(content);
            // Stamping the parent makes IsContentRecentlyUpdated true for it for the next 20
            // seconds.
            UpdateContentLoadTime(parent);
            TriggerService.Push(new ContentUpdatedNotification(parent, content));
        }
    }

    private DateTime? GetContentLoadTime(string parentFullName)
    {
        string key = qualifiedCachePrefix + parentFullName;
        return CacheService.Get<DateTime?>(key);
    }

    public void UpdateContentLoadTime(FileEntryBase folder)
    {
        string key = qualifiedCachePrefix + folder.FullName;
        CacheService.Set(key, DateTime.Now);
    }

    private void RemoveContentLoadTime(string parentFullName)
    {
        string key = qualifiedCachePrefix + parentFullName;
        // Removal is by prefix, so keys of every path that begins with this one go as well.
        CacheService.RemoveByPrefix(key);
    }

    /// <summary>
    /// Fixes duplicates in primary key field.
    /// Please note, that the order of search must match the order the files are presented in File Manager view.
    /// </summary>
    /// <param name="content"></param>
    private static void FixDuplicates(List<FileEntryBase> content)
    {
        // Grouping by FullName, skipping the first of each group and regrouping leaves only the
        // extra copies; the first occurrence keeps its name.
        foreach (IGrouping<string, FileEntryBase> group in content.GroupBy(i => i.FullName).SelectMany(grp => grp.Skip(1)).GroupBy(i => i.FullName))
        {
            // Three folders named docs become docs, docs_1 and docs_2. For files the suffix goes
            // before Extension, so two a.txt entries with Extension ".txt" give a.txt and a_1.txt.
            for (int i = 0; i < group.Count(); i++)
            {
                FileEntryBase current = group.ElementAt(i);
                if (current.IsDirectory)
                {
                    current.Name = string.Format("{0}_{1}", current.Name, i + 1);
                }
                else
                {
                    string name = Path.GetFileNameWithoutExtension(current.Name);
                    current.Name = string.Format("{0}_{1}{2}", name, i + 1, current.Extension);
                }
            }
        }
    }
}
