/*
 * Declares a file browser's entry store and navigation. Entries are added singly or in lists, and
 * can be looked up by path or id, listed as children or subfolders of a parent id, and deleted.
 * Navigate, Rename and Refresh act on the browser's view.
 */
using System.Collections.Generic;
using DalmeLio.Core.Models;

public interface IFileBrowser
{
	void Add(FileEntryBase entry);

	void Add(List<FileEntryBase> entries);

	FileEntryBase Find(string path, bool flag);

	void Navigate(string path);

	void Rename(string name);

	void Refresh();

	IEnumerable<FileEntryBase> GetChildren(string parentItemId);

	IEnumerable<FileEntryBase> GetSubFolders(string parentItemId);

	bool HasChildren(string parentItemId);

	bool HasSubFolders(string parentItemId);

	FileEntryBase Get(string itemId);

	void DeleteById(string id);

	void DeleteMatchingItem(string itemId);
}
