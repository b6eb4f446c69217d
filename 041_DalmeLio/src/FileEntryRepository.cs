/*
 * Stores file entries in a LiteDB collection named "vault", using the database that the
 * constructor looks up by number. Entries are linked into a tree: ItemId identifies an entry and
 * ParentItemId points to its folder. Reads and deletes filter on these two fields, IsDirectory or
 * FullName. The constructor maps ID as the document key and adds non-unique indexes on the fields
 * the queries filter by.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using LiteDB;
using DalmeLio.Core.Models;

[SuppressMessage("ReSharper", "ArrangeAccessorOwnerBody")]
[SuppressMessage("ReSharper", "ArrangeTypeModifiers")]
[SuppressMessage("ReSharper", "ConvertToAutoPropertyWithPrivateSetter")]
[SuppressMessage("ReSharper", "ArrangeTypeMemberModifiers")]
[SuppressMessage("ReSharper", "ArrangeAccessorOwnerBody")]

public sealed class FileEntryRepository : IFileBrowser
{
    private readonly ILiteCollection<FileEntryBase> vaultItemsRepo;
    public FileEntryRepository(int id)
    {
        var database = DatabaseRegistry.GetDatabase(id);
        vaultItemsRepo = database.GetCollection<FileEntryBase>("vault");
        database.Mapper.Entity<FileEntryBase>().Id(x => x.ID);
        vaultItemsRepo.EnsureIndex(x => x.ParentItemId, false);
        vaultItemsRepo.EnsureIndex(x => x.ItemId, false);
        vaultItemsRepo.EnsureIndex(x => x.IsDirectory, false);
        vaultItemsRepo.EnsureIndex(x => x.Extension, false);
        vaultItemsRepo.EnsureIndex(x => x.MimeType, false);
    }


    public void Add(FileEntryBase file)
    {
        vaultItemsRepo.Insert(file);
    }

    public void Add(List<FileEntryBase> files)
    {
        // Keeps only the first entry for each ItemId. For example, [A(ItemId 1), B(ItemId 1),
        // C(ItemId 2)] becomes [A, C]. Upsert then inserts each entry or replaces the stored one
        // with the same ID.
        var items = files.GroupBy(x => x.ItemId).Select(x => x.FirstOrDefault()).ToList();
        vaultItemsRepo.Upsert(items);
    }

    public IEnumerable<FileEntryBase> GetChildren(string parentFolderId)
    {
        return vaultItemsRepo
            .Find(x => x.ParentItemId == parentFolderId);
    }

    public FileEntryBase Find(string parentFolderId, bool isFolder)
    {
        // The match is on the entry's own ItemId, not on its parent, and also requires the given
        // directory flag.
        return vaultItemsRepo
            .FindOne(x => x.ItemId == parentFolderId  && x.IsDirectory == isFolder);
    } 
    
    public FileEntryBase Get(string parentFolderId)
    {
        return vaultItemsRepo
            .FindOne(x => x.ItemId == parentFolderId);
    }
    
    public IEnumerable<FileEntryBase> GetSubFolders(string parentFolderId)
    {
        return vaultItemsRepo
            .Find(x => x.ParentItemId == parentFolderId && x.IsDirectory == true, limit: int.MaxValue);
    }
    
    public bool HasChildren(string parentFolderId)
    {
        // FindOne stops at the first match, so this does not load every child.
        return vaultItemsRepo
            .FindOne(x => x.ParentItemId == parentFolderId) != null;
    }
    
    public bool HasSubFolders(string parentFolderId)
    {
        return vaultItemsRepo
            .FindOne(x => x.ParentItemId == parentFolderId  && x.IsDirectory == true) != null;
    }
    
    public void DeleteById(string id)
    {
        // This deletes by the document key (ID), not by ItemId.
        vaultItemsRepo.Delete(id);
    }
    
    public void DeleteMatchingItem(string parentFolderId)
    {
        vaultItemsRepo.DeleteMany(x => x.ItemId == parentFolderId);
    }
    public void Navigate(string parentFolderId)
    {
        // Removes only direct children whose ParentItemId matches; grandchildren stay.
        vaultItemsRepo.DeleteMany(x => x.ParentItemId == parentFolderId);
    }
    
    public void Rename(string fullPath)
    {
        // This is a plain string-prefix test on FullName. For example, "/docs" removes
        // "/docs/a.txt".
        vaultItemsRepo.DeleteMany(x => x.FullName.StartsWith(fullPath));
    }

    public void Refresh()
    {
        // Clears every entry in the collection.
        vaultItemsRepo.DeleteAll();
    }
}
