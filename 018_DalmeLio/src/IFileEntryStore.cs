/*
 * Contract for a store of file entries addressed by path, with add, lookup, remove, rename and
 * clear.
 */
using System.Collections.Generic;
using DalmeLio.Core.Models;

public interface IFileEntryStore
{
	void Add(FileEntryBase entry);
	void Add(List<FileEntryBase> entries);
	FileEntryBase Get(string path, bool exactMatch);
	void Remove(string path);
	void Rename(string path);
	void Clear();
}
