using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalroRel;
using WebDav.Models;

/// <summary>
/// Web DAV client
/// </summary>
internal sealed class WebDavClient
{
    private static readonly string MkCol = "MKCOL";
    private static readonly string Propfind = "PROPFIND";
    private static readonly string Move = "MOVE";
    private static readonly string TransferMethod = StringLookup.ei(-580036600);

    private readonly string serverAddress;
    private readonly AuthCredentials credential;

    /// <summary>
    /// Initializes a new instance of the <see cref="WebDavClient" /> class.
    /// </summary>
    /// <param name="serverAddress">The uri.</param>
    /// <param name="credential">The user credential.</param>
    public WebDavClient(string serverAddress, AuthCredentials credential)
    {
        // A credential whose type is Unspecified is dropped, so the client then sends requests
        // without credentials.
        if (credential != null && credential.GetAuthType() != AuthType.Unspecified)
        {
            this.credential = credential;
        }

        // This throws for a null or non-absolute address. Only scheme, host and port are kept, so
        // any path given here is discarded.
        var uri = new Uri(serverAddress);
        this.serverAddress = uri.GetLeftPart(UriPartial.Authority);
    }

    public string Server
    {
        get
        {
            return this.serverAddress;
        }
    }

    /// <summary>
    /// Gets the credential.
    /// </summary>
    /// <returns>
    /// The credential.
    /// </returns>
    public AuthCredentials GetCredentials()
    {
        return this.credential;
    }

    /// <summary>
    /// Creates the directory.
    /// </summary>
    /// <param name="directoryPath">The directory path.</param>
    /// <returns></returns>
    public async Task<string> ResolveBaseAsync(string directoryPath)
    {
        // Paths starting with "/" are resolved against the server. Any other value goes out
        // unchanged, so it must already be an absolute address.
        string newDirectoryPath = this.PreprocessPath(directoryPath);
        var httpClient = new HttpClient(newDirectoryPath, MkCol);
        await this.Execute(httpClient);
        // The result always ends in exactly one slash, so it can be joined with child names.
        return newDirectoryPath.TrimEnd('/') + "/";
    }

    /// <summary>
    /// Sends a request for the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    public Task PingAsync(string path)
    {
        return this.Execute(this.PreprocessPath(path));
    }

    /// <summary>
    /// Sends a request for the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    public Task CheckAsync(string path)
    {
        return this.Execute(this.PreprocessPath(path));
    }

    /// <summary>
    /// Gets the resource from the directory.
    /// </summary>
    /// <param name="directoryPath">The directory path.</param>
    /// <returns></returns>
    public Task<FeedEntry> GetEntryAsync(string directoryPath)
    {
        return this.FetchEntryAsync(this.PreprocessPath(directoryPath));
    }

    public Task<FeedEntry> GetEntryFromPathAsync(string directoryPath)
    {
        // The trailing slash is forced so that the request addresses the folder form of the path.
        return this.FetchEntryAsync(this.PreprocessPath(directoryPath).TrimEnd('/') + "/");
    }

    /// <summary>
    /// Resolves the address of the specified source.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <returns></returns>
    public string ResolveUrl(string source)
    {
        return this.PreprocessPath(source);
    }


    public string ResolveFullUrl(string source)
    {
        return this.PreprocessPath(source);
    }

    /// <summary>
    /// Gets the resource of the server root.
    /// </summary>
    /// <returns></returns>
    public async Task<FeedEntry> GetRootEntryAsync()
    {
        string body = StringLookup.ei(-580036199);
        var httpClient = new HttpClient(this.Server, Propfind, body, "application/xml; charset=utf-8");
        httpClient.AddRequestHeader("Depth", StringLookup.ei(-580036490));

        await this.Execute(httpClient);
        return FeedParser.ParseFirst(httpClient.ResponseText);
    }

    /// <summary>
    /// Lists the directory.
    /// </summary>
    /// <param name="directoryPath">The directory path.</param>
    /// <returns></returns>
    public async Task<IEnumerable<FeedEntry>> ListEntriesAsync(string directoryPath)
    {
        // Depth 1 asks for the folder itself plus its direct children. The parser returns all of
        // them, with the folder first in the usual server reply order.
        var httpClient = new HttpClient(this.PreprocessPath(directoryPath), Propfind, null, "application/xml; charset=utf-8");
        httpClient.AddRequestHeader("Depth", "1");

        await this.Execute(httpClient);
        return FeedParser.ParseEntries(httpClient.ResponseText);
    }

    /// <summary>
    /// Moves the specified source.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <param name="destination">The destination.</param>
    /// <returns></returns>
    public async Task<string> RenameAsync(string source, string destination)
    {
        source = this.PreprocessPath(source);
        destination = this.PreprocessPath(destination);
        await this.Execute(source, destination);
        return destination;
    }

    /// <summary>
    /// Moves the directory.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <param name="destination">The destination.</param>
    /// <returns></returns>
    public async Task<string> CreateFolderAsync(string source, string destination)
    {
        string newSource = this.PreprocessPath(source);
        string newDestination = this.PreprocessPath(destination);
        // The destination is normalised to end in a single slash, and that normalised form is also
        // returned to the caller.
        newDestination = string.Concat(newDestination.TrimEnd('/'), "/");
        await this.Execute(newSource, newDestination);
        return newDestination;
    }

    public Task PostAsync(string source, string destination)
    {
        return this.ExecuteTransfer(this.PreprocessPath(source), this.PreprocessPath(destination));
    }

    public Task PutAsync(string source, string destination)
    {
        return this.ExecuteTransfer(this.PreprocessPath(source), this.PreprocessPath(destination));
    }

    private Task ExecuteTransfer(string source, string destination)
    {
        var httpClient = new HttpClient(source, TransferMethod);
        // The Destination header must be absolute. new Uri throws if the destination is relative,
        // which happens when it did not start with "/".
        httpClient.AddRequestHeader("Destination", new Uri(destination).AbsoluteUri);
        return this.Execute(httpClient);
    }

    private Task Execute(string source, string destination)
    {
        var httpClient = new HttpClient(source, Move);
        httpClient.AddRequestHeader("Destination", new Uri(destination).AbsoluteUri);
        return this.Execute(httpClient);
    }

    private Task Execute(HttpClient httpClient)
    {
        // Credentials are checked again on every request. The constructor has already cleared
        // Unspecified ones, so this check only repeats that rule.
        if (this.GetCredentials() != null && this.GetCredentials().GetAuthType() != AuthType.Unspecified)
        {
            httpClient.Credentials = this.GetCredentials();
        }

        return httpClient.GetResponseAsync(true);
    }

    private async Task<FeedEntry> FetchEntryAsync(string uri)
    {
        var httpClient = new HttpClient(uri, Propfind, null, "application/xml; charset=utf-8");
        // FetchEntryAsync also uses depth 1, so ParseFirst keeps only the first response and
        // ignores any children.
        httpClient.AddRequestHeader("Depth", "1");

        await this.Execute(httpClient);
        return FeedParser.ParseFirst(httpClient.ResponseText);
    }

    private string PreprocessPath(string path)
    {
        // Only leading-slash paths are joined to the server. Null, empty and full URLs pass
        // through untouched.
        if (!string.IsNullOrEmpty(path) && path.StartsWith("/"))
        {
            return new Uri(new Uri(this.Server.Trim().TrimEnd('/') + "/"), path.TrimStart('/')).ToString();
        }

        return path;
    }

    private Task Execute(string uri)
    {
        var httpClient = new HttpClient(uri, StringLookup.ei(-580036573));
        return this.Execute(httpClient);
    }
}
