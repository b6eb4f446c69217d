/*
 * Keeps an account's file entries in a shared cache, one cache entry per file, and answers folder
 * queries by key-prefix lookups. Every key starts with a per-account prefix built from the account
 * ID, and a child's key adds its parent ID and "#", so listing a folder is a prefix scan on prefix
 * + folderId + "#". Lookups by name, ID or ItemId scan all of the account's entries. The delete
 * methods find entries first, then rebuild each key from the entry to remove it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Services;
using DalmeLio.Models.Constants;
using GalaSoft.MvvmLight;
using MediatR;
using Microsoft.Extensions.Logging;

public sealed class InMemoryFileEntryRepository : IFileBrowser
{
    private readonly ICacheService cacheService;
    private readonly string baseKey;

    public InMemoryFileEntryRepository(int accountID, ICacheService cacheService)
    {
        this.cacheService = cacheService ?? throw new ArgumentNullException(nameof(cacheService));

        baseKey = string.Format(StringTable.Lookup(807474284), accountID);
    }

    private string BuildKey(FileEntryBase item)
    {
        if (string.IsNullOrEmpty(item.ParentItemId))
        {
            // An entry with no parent is keyed without "#", so GetChildren with any folder
            // ID does not return it.
            return baseKey + item.ID;
        }
        else
        {
            // Example: with parent "F1" and ID "X" the key is prefix + "F1#X", which
            // GetChildren("F1") finds.
            return baseKey + item.ParentItemId + "#" + item.ID;
        }
    }

    /// <summary>
    /// The trailing "#" stops folder "F1" from also matching children of "F10", whose keys contain
    /// "F10#".
    /// </summary>
    private string BuildKey(string id)
    {
        return baseKey + id + "#";
    }

    public void Add(FileEntryBase item)
    {
        var key = BuildKey(item);
        cacheService.Set(key, item);
    }

    public void Add(List<FileEntryBase> items)
    {
        foreach (var item in items)
        {
            Add(item);
        }
    }

    public IEnumerable<FileEntryBase> GetChildren(string folderId)
    {
        var key = BuildKey(folderId);
        return cacheService.GetAllWithPrefix<FileEntryBase>(key);
    }

    public FileEntryBase Find(string id, bool isExact)
    {
        // Returns the first entry of the account whose Name equals id and whose IsDirectory equals
        // isExact, or null when none matches.
        return cacheService.GetAllWithPrefix<FileEntryBase>(baseKey).FirstOrDefault(x => x.Name == id && x.IsDirectory == isExact);
    }

    public FileEntryBase Get(string name)
    {
        // By ItemId, as IFileBrowser.Get is called (FileEntryCache.Remove passes ItemId).
        return cacheService.GetAllWithPrefix<FileEntryBase>(baseKey).FirstOrDefault(x => x.ItemId == name);
    }

    public IEnumerable<FileEntryBase> GetSubFolders(string folderId)
    {
        var key = BuildKey(folderId);
        return cacheService.GetAllWithPrefix<FileEntryBase>(key).Where(x => x.IsDirectory);
    }

    public bool HasChildren(string folderId)
    {
        var key = BuildKey(folderId);
        return cacheService.GetAllWithPrefix<FileEntryBase>(key).Any();
    }

    public bool HasSubFolders(string folderId)
    {
        var key = BuildKey(folderId);
        return cacheService.GetAllWithPrefix<FileEntryBase>(key).Any(x => x.IsDirectory);
    }

    public void DeleteById(string name)
    {
        // Only the first entry with this ID is removed, and its key is rebuilt from that entry's
        // own parent.
        var item = cacheService.GetAllWithPrefix<FileEntryBase>(baseKey).FirstOrDefault(x => x.ID == name);
        
        if (item != null)
        {
            var key = BuildKey(item);
            cacheService.Remove(key);
        }
    }

    public void DeleteMatchingItem(string prefix)
    {
        var items = cacheService.GetAllWithPrefix<FileEntryBase>(baseKey).Where(x => x.ParentItemId == prefix).ToList();

        foreach (var item in items)
        {
            var key = BuildKey(item);
            cacheService.Remove(key);
        }
    }

    public void Navigate(string id)
    {
        var key = BuildKey(id);

        // Clears the cached direct children of the folder. The list is materialized first so the
        // cache is not changed while its query is being enumerated.
        foreach (var item in cacheService.GetAllWithPrefix<FileEntryBase>(key).ToList())
        {
            var itemKey = BuildKey(item);
            cacheService.Remove(itemKey);
        }
    }

    public void Rename(string name)
    {
        var items = cacheService.GetAllWithPrefix<FileEntryBase>(baseKey).Where(x => x.Name == name).ToList();

        foreach (var item in items)
        {
            var key = BuildKey(item);
            cacheService.Remove(key);
        }
    }

    public void Refresh()
    {
        // Drops every entry of this account, root entries included.
        cacheService.RemoveByPrefix(baseKey);
    }
}
