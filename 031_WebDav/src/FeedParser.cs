/*
 * Turns an XML response body into FeedEntry objects in a single forward pass of XmlReader. One
 * element name opens a new entry, and child elements whose lower-cased local names match lookup
 * values fill its fields from their first child node. The closing tag of the opening element
 * normalises the href, fills a missing display name and appends the entry. ParseFirst reuses the
 * full pass and keeps only the first result. The only state carried between iterations is the
 * current entry and the result list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;

internal static class FeedParser
{
    /// <summary>
    /// Parses the whole text even though only one entry is returned; FirstOrDefault gives null when
    /// no entry closed.
    /// </summary>
    public static FeedEntry ParseFirst(string text)
    {
        return ParseEntries(text).FirstOrDefault();
    }

    public static IEnumerable<FeedEntry> ParseEntries(string text)
    {
        var entries = new List<FeedEntry>();
        // The whole document must already be in memory, and malformed XML throws from Read instead
        // of returning partial results.
        using (XmlReader reader = XmlReader.Create(new StringReader(text)))
        {
            // Reused for every field element until the next opening element replaces it, so fields
            // go to the most recently started entry.
            FeedEntry entry = null;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Names are lower-cased before comparison, so matching ignores the case of the
                    // source tags.
                    string name = reader.LocalName.ToLower();
                    if (name == StringLookup.ei(-580035784))
                    {
                        entry = new FeedEntry();
                    }
                    else if (name == StringLookup.ei(-580035802))
                    {
                        // Self-closing elements have no child node, so they are skipped and the
                        // field keeps its previous value.
                        if (!reader.IsEmptyElement)
                        {
                            // Advancing one node lands on the element's first child; its Value is
                            // the text when that child is a text node.
                            reader.Read();
                            string href = reader.Value;
                            href = href.Replace(StringLookup.ei(-580035900), StringLookup.ei(-580035844));
                            entry.SetHref(href);
                        }
                    }
                    else if (name == StringLookup.ei(-580035629))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.Read();
                            DateTime created;
                            // TryParse uses the current culture; text it cannot read leaves the
                            // date null instead of throwing.
                            if (DateTime.TryParse(reader.Value, out created))
                            {
                                entry.SetCreated(created);
                            }
                        }
                    }
                    else if (name == StringLookup.ei(-580035686))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.Read();
                            DateTime lastModified;
                            if (DateTime.TryParse(reader.Value, out lastModified))
                            {
                                entry.SetLastModified(lastModified);
                            }
                        }
                    }
                    else if (name == StringLookup.ei(-580035712))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.Read();
                            entry.SetDisplayName(reader.Value);
                        }
                    }
                    else if (name == StringLookup.ei(-580035662))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.Read();
                            long size;
                            if (long.TryParse(reader.Value, out size))
                            {
                                entry.SetSize(size);
                            }
                        }
                    }
                    else if (name == StringLookup.ei(-580036032))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.Read();
                            entry.SetEtag(reader.Value);
                        }
                    }
                    else if (name == StringLookup.ei(-580035977))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.Read();
                            entry.SetContentType(reader.Value);
                        }
                    }
                    else if (name == StringLookup.ei(-580035644))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.Read();
                            bool isResolved;
                            if (bool.TryParse(reader.Value, out isResolved))
                            {
                                entry.SetIsResolved(isResolved);
                            }

                            // A second parse accepts numeric text: "1" sets true and any other
                            // integer sets false, while "true" is handled by the first branch.
                            int number;
                            if (int.TryParse(reader.Value, out number))
                            {
                                entry.SetIsResolved(number == 1);
                            }
                        }
                    }
                    else if (name == StringLookup.ei(-580035607))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.Read();
                            // Here the next node's own name is tested rather than its text, so a
                            // matching nested element marks the entry resolved.
                            if (string.Equals(reader.LocalName.ToLower(), StringLookup.ei(-580035850), StringComparison.InvariantCultureIgnoreCase))
                            {
                                entry.SetIsResolved(true);
                            }
                        }
                    }
                    else if (name == StringLookup.ei(-580035995) || name == StringLookup.ei(-580035799))
                    {
                        // Both names set the flag; no text is read.
                        entry.SetIsCollection(true);
                    }
                    else if (name == StringLookup.ei(-580036080) || name == StringLookup.ei(-580036093))
                    {
                        // Reading up to the end tag passes the whole subtree, so elements nested
                        // inside it are never matched.
                        if (!reader.IsEmptyElement)
                        {
                            // Depth of the start element; reading stops at the first node back at
                            // this depth, which is its end tag.
                            int depth = reader.Depth;
                            while (reader.Read() && reader.Depth > depth)
                            {
                            }
                        }
                    }
                    else if (name == StringLookup.ei(-580036005))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.Read();
                            long id;
                            if (long.TryParse(reader.Value, out id))
                            {
                                entry.SetId(id);
                            }
                        }
                    }
                    else if (name == StringLookup.ei(-580035880))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.Read();
                            long revision;
                            if (long.TryParse(reader.Value, out revision))
                            {
                                entry.SetRevision(revision);
                            }
                        }
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName.ToLower() == StringLookup.ei(-580035784))
                {
                    // Trailing slashes are trimmed for the display-name fallback in every case,
                    // but stored back only when the entry is unresolved; e.g. "/a/b/" becomes
                    // "/a/b".
                    string href = entry.GetHref().TrimEnd('/');
                    if (!entry.GetIsResolved())
                    {
                        entry.SetHref(href);
                    }

                    if (string.IsNullOrEmpty(entry.GetDisplayName()))
                    {
                        // Takes the text after the last slash; "/a/b" gives "b", and with no slash
                        // LastIndexOf returns -1 so the whole href is used.
                        string lastSegment = href.Substring(href.LastIndexOf('/') + 1);
                        // The segment is HTML-decoded, so entities such as &amp; become
                        // characters.
                        entry.SetDisplayName(WebUtility.HtmlDecode(lastSegment));
                    }

                    // Added only at the closing tag, so an entry whose element never closes is
                    // dropped.
                    entries.Add(entry);
                }
            }
        }

        return entries;
    }
}
