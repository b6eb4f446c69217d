/*
 * Mutable tree node for one archive item: its name, path in the tree, directory flag, sizes and
 * modification time, plus a child list created with the node. ZipParser fills the fields and
 * builds the tree by adding to Children; the list reference itself can't be replaced.
 */
using System;
using System.Collections.Generic;

public class ZipEntry
{
    private string name;
    private string fullPath;
    private bool isDirectory;
    private long compressedSize;
    private long uncompressedSize;
    private DateTime modifiedDate;
    private readonly List<ZipEntry> children = new List<ZipEntry>();

    public ZipEntry()
    {
    }

    public string Name
    {
        get => name;
        set => name = value;
    }

    public string FullPath
    {
        get => fullPath;
        set => fullPath = value;
    }

    public bool IsDirectory
    {
        get => isDirectory;
        set => isDirectory = value;
    }

    public List<ZipEntry> Children => children;

    public long CompressedSize
    {
        get => compressedSize;
        set => compressedSize = value;
    }

    public long UncompressedSize
    {
        get => uncompressedSize;
        set => uncompressedSize = value;
    }

    public DateTime ModifiedDate
    {
        get => modifiedDate;
        set => modifiedDate = value;
    }
}
