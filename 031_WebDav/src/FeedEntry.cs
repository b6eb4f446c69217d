/*
 * Holds the values read for one parsed XML entry, each behind a plain get/set pair with no checks.
 * Nullable dates and numbers stay null when the source text was missing or failed to parse, so
 * callers must test HasValue rather than assume a default.
 */
using System;

internal sealed class FeedEntry
{
    /// <summary>
    /// Holds either the raw text or a copy trimmed of trailing slashes, depending on isResolved
    /// when the entry's closing tag was reached.
    /// </summary>
    private string href;
    private DateTime? created;
    private string contentType;
    /// <summary>
    /// False unless a marker element was seen; nothing in the parser sets it back to false.
    /// </summary>
    private bool isCollection;
    /// <summary>
    /// Several elements can write this flag, including false values, and the last write wins.
    /// </summary>
    private bool isResolved;
    private string etag;
    private DateTime? lastModified;
    private string displayName;
    private long? size;
    private long? id;
    private long? revision;

    public string GetHref()
    {
        return this.href;
    }

    public void SetHref(string value)
    {
        this.href = value;
    }

    public DateTime? GetCreated()
    {
        return this.created;
    }

    public void SetCreated(DateTime? value)
    {
        this.created = value;
    }

    public string GetContentType()
    {
        return this.contentType;
    }

    public void SetContentType(string value)
    {
        this.contentType = value;
    }

    public bool GetIsCollection()
    {
        return this.isCollection;
    }

    public void SetIsCollection(bool value)
    {
        this.isCollection = value;
    }

    public bool GetIsResolved()
    {
        return this.isResolved;
    }

    public void SetIsResolved(bool value)
    {
        this.isResolved = value;
    }

    public string GetEtag()
    {
        return this.etag;
    }

    public void SetEtag(string value)
    {
        this.etag = value;
    }

    public DateTime? GetLastModified()
    {
        return this.lastModified;
    }

    public void SetLastModified(DateTime? value)
    {
        this.lastModified = value;
    }

    public string GetDisplayName()
    {
        return this.displayName;
    }

    public void SetDisplayName(string value)
    {
        this.displayName = value;
    }

    public long? GetSize()
    {
        return this.size;
    }

    public void SetSize(long? value)
    {
        this.size = value;
    }

    public long? GetId()
    {
        return this.id;
    }

    public void SetId(long? value)
    {
        this.id = value;
    }

    public long? GetRevision()
    {
        return this.revision;
    }

    public void SetRevision(long? value)
    {
        this.revision = value;
    }
}
