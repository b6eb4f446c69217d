/*
 * Persists file entries in a LiteDB collection named Files, taken from the database registered for
 * the given version, and answers lookups by parent, item id and directory flag. Entries form a
 * tree through ParentItemId, and the constructor indexes each field the queries filter on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using DalmeLio.Core.Models;

public sealed class FileEntryStore : IFileEntryStore
{
	private readonly ILiteCollection<FileEntryBase> files;
	public FileEntryStore(int version)
	{
		LiteDatabase liteDatabase = LiteDbRegistry.GetDatabase(version);
		files = liteDatabase.GetCollection<FileEntryBase>("Files", BsonAutoId.ObjectId);
		liteDatabase.Mapper.Entity<FileEntryBase>().Id((FileEntryBase p) => p.ID, autoId: true);
		files.EnsureIndex((FileEntryBase p) => p.ParentItemId);
		files.EnsureIndex((FileEntryBase p) => p.ItemId);
		files.EnsureIndex((FileEntryBase p) => p.IsDirectory);
		files.EnsureIndex((FileEntryBase p) => p.Extension);
		files.EnsureIndex((FileEntryBase p) => p.MimeType);
	}

	public void Add(FileEntryBase fileEntry)
	{
		files.Insert(fileEntry);
	}

	public void Add(List<FileEntryBase> fileEntries)
	{
		// Drops duplicates by ID before the upsert, keeping the first. An entry whose ID is null
		// groups by the entry itself, so it is kept. Example: [A(ID 1), B(ID 1), C(null)] yields
		// [A, C].
		var items = fileEntries.GroupBy(p => (object)p.ID ?? p).Select(p => p.First()).ToList();
		files.Upsert(items);
	}

	public IEnumerable<FileEntryBase> FindAll(string parentItemId)
	{
		return files.Find(Query.EQ("ParentItemId", parentItemId));
	}

	public FileEntryBase FindByItemID(string itemId, bool isDirectory)
	{
		// An item id may appear both as a file and as a directory, so the flag picks which one;
		// returns null when nothing matches.
		return files.FindOne(Query.And(Query.EQ("ItemId", itemId), Query.EQ("IsDirectory", isDirectory)));
	}

	public FileEntryBase FindByKeyOrDefault(string key)
	{
		return files.FindOne(Query.EQ("ItemId", key));
	}

	public IEnumerable<FileEntryBase> FindDirectoryChildren(string parentItemId)
	{
		return files.Find(Query.And(Query.EQ("ParentItemId", parentItemId), Query.EQ("IsDirectory", true)));
	}

	public bool HasAny(string parentItemId)
	{
		return files.FindOne(Query.EQ("ParentItemId", parentItemId)) != null;
	}

	public bool HasChildren(string parentItemId)
	{
		// Unlike HasAny, only directory children count here.
		return files.FindOne(Query.And(Query.EQ("ParentItemId", parentItemId), Query.EQ("IsDirectory", true))) != null;
	}

	public void RemoveByKey(string key)
	{
		files.Delete(key);
	}

	public void RemoveByItemId(string itemId)
	{
		files.DeleteMany(Query.EQ("ItemId", itemId));
	}

	public void Remove(string parentItemId)
	{
		// Removes only direct children; deeper descendants stay in the collection.
		files.DeleteMany(Query.EQ("ParentItemId", parentItemId));
	}

	public void Rename(string pathPrefix)
	{
		files.DeleteMany((FileEntryBase p) => p.FullName.StartsWith(pathPrefix));
	}

	public void Vaccum()
	{
		files.DeleteAll();
	}
}
