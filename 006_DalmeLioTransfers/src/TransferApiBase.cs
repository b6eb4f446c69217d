using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Core.Models.Settings;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.Services;
using DalmeLio.Transfers.Transfers;

namespace DalmeLio.Transfers
{
    /// <summary>
    /// Moves file bytes for one storage account: it reads files of its account as streams and
    /// writes streams into folders of its account. A transfer asks the destination account's
    /// instance to Transfer a file and hands it the source account's instance to read from.
    /// <para>
    /// The defaults speak HTTP: downloads GET the file's download URI with the account's signed
    /// headers (ranged requests for chunked reads), and the simple upload sends the body with
    /// UploadType to GetUploadUrl and turns the reply into an entry with TextToFileEntry. A
    /// provider that also implements <see cref="IChunkedUpload"/> and reports a chunked
    /// UploadMode gets files above ChunkedUploadThreshold sent in resumable chunks. A provider
    /// that does not speak HTTP overrides GetDownloadStream and UploadFile.
    /// </para>
    /// <para>
    /// The transfer may rename the TransferFile (Name, FullName) to steer the name at the
    /// destination, so a source is to be read through its ID or DownloadUrl.
    /// </para>
    /// </summary>
    public class TransferApiBase
    {
        /// <summary>
        /// One client for all default downloads; the signed headers are set per request.
        /// </summary>
        private static readonly System.Net.Http.HttpClient DownloadClient = new System.Net.Http.HttpClient(
            new SocketsHttpHandler
            {
                AllowAutoRedirect = true,
                AutomaticDecompression = System.Net.DecompressionMethods.None,
                UseCookies = false,
                PooledConnectionLifetime = TimeSpan.FromMinutes(5)
            })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private const int CopyBufferSize = 81920;

        private readonly AccountBase _account;
        private ApiBase _api;
        private ISettingsService _settingsService;

        public TransferApiBase(AccountBase account)
        {
            _account = account;
        }

        /// <summary>
        /// The account whose files this instance reads and writes.
        /// </summary>
        protected AccountBase ServiceAccount => _account;

        /// <summary>
        /// The same account, for decorators that wrap another instance.
        /// </summary>
        public AccountBase ServiceAccountRef => _account;

        /// <summary>
        /// The account's API driver, created on first use.
        /// </summary>
        protected ApiBase Api => _api ?? (_api = ApiProvider.GetApi(_account));

        public ISettingsService SettingsService
        {
            get => _settingsService;
            set => _settingsService = value;
        }

        /// <summary>
        /// Which upload routes the destination offers. Chunked (and SimpleAndChunked) send files
        /// larger than ChunkedUploadThreshold in chunks when the class implements IChunkedUpload.
        /// </summary>
        public virtual UploadMode UploadMode => UploadMode.Simple;

        /// <summary>
        /// Files up to this size go through the simple upload even when chunks are offered.
        /// </summary>
        protected virtual long ChunkedUploadThreshold => 0;

        /// <summary>
        /// Bytes per chunk: the transfer settings' ChunkSize in MiB (50 unless changed), which is a
        /// multiple of 320 KiB as the chunked upload APIs require.
        /// </summary>
        protected virtual int UploadChunkSize
        {
            get
            {
                var megabytes = GetTransferSettings()?.ChunkSize ?? 50;
                if (megabytes <= 0)
                    megabytes = 50;
                return (int)Math.Min(megabytes * 1024L * 1024L, 1024L * 1024L * 1024L);
            }
        }

        /// <summary>
        /// HTTP method of the simple upload request.
        /// </summary>
        protected virtual string UploadType => "PUT";

        /// <summary>
        /// Content type of a simple upload body that is not multipart; null sends the file's MIME
        /// type.
        /// </summary>
        protected virtual string UploadContentType => null;

        /// <summary>
        /// Whether GetDownloadStream(file, offset, length) reads a byte range without fetching the
        /// whole file. The default HTTP download asks with a Range header.
        /// </summary>
        public virtual bool SupportsChunkedDownload => true;

        public virtual Task<long> GetFileSize(TransferFile file)
        {
            return Task.FromResult(file.Size);
        }

        /// <summary>
        /// Where the file is read from; the default is its DownloadUrl, else its ID.
        /// </summary>
        public virtual Task<string> GetDownloadUri(TransferFile file)
        {
            return Task.FromResult(string.IsNullOrEmpty(file.DownloadUrl) ? file.ID : file.DownloadUrl);
        }

        /// <summary>
        /// The whole file, from its first byte.
        /// </summary>
        public virtual Task<Stream> GetDownloadStream(TransferFile file)
        {
            return OpenHttpDownload(file, null, null);
        }

        /// <summary>
        /// <paramref name="length"/> bytes of the file from <paramref name="offset"/>.
        /// </summary>
        public virtual Task<Stream> GetDownloadStream(TransferFile file, long offset, long length)
        {
            return OpenHttpDownload(file, offset, length);
        }

        /// <summary>
        /// Address the simple upload is sent to.
        /// </summary>
        protected virtual Task<string> GetUploadUrl(TransferFile file, FileEntryBase destinationFolder)
        {
            throw new NotSupportedException($"{GetType().Name} has no upload address for {ServiceAccount}.");
        }

        /// <summary>
        /// Turns the reply of the simple upload into the entry of the new file. The default builds
        /// an entry from the name and the folder, for replies that carry no usable data.
        /// </summary>
        protected virtual FileEntryBase TextToFileEntry(string serializedObject, TransferFile file, FileEntryBase destinationFolder)
        {
            var entry = _account != null ? Api.CreateFileEntry() : new FileEntryBase();
            entry.AccountId = destinationFolder?.AccountId ?? entry.AccountId;
            entry.Name = file.Name;
            entry.FullName = CombinePath(destinationFolder?.FullName, file.Name);
            entry.ID = entry.FullName;
            entry.Size = file.Size;
            entry.IsDirectory = false;
            entry.Type = StorageEntryType.File;
            entry.LastModification = DateTime.UtcNow;
            return entry;
        }

        /// <summary>
        /// Wraps the file content into the request body; the default sends the content as it is.
        /// </summary>
        protected virtual Stream ToMultipartStream(Stream source, TransferFile file, FileEntryBase destinationFolder)
        {
            return source;
        }

        /// <summary>
        /// Writes <paramref name="length"/> bytes from <paramref name="source"/> as a new file named
        /// file.Name in <paramref name="destinationFolder"/> and returns its entry. The default
        /// sends one HTTP request; providers that store files otherwise override this.
        /// </summary>
        protected virtual async Task<FileEntryBase> UploadFile(Stream source, long length, TransferFile file,
            FileEntryBase destinationFolder, Action<long> bytesTransferred, CancellationToken cancellationToken)
        {
            var url = await GetUploadUrl(file, destinationFolder).ConfigureAwait(false);
            var body = ToMultipartStream(new StreamProxy(source, length), file, destinationFolder);
            var contentType = body is MultipartUploadStream
                ? "multipart/related; boundary=" + MultipartUploadStream.Boundary
                : UploadContentType ?? file.MimeType ?? "application/octet-stream";

            using (var http = new RalroRel.HttpClient(url, UploadType, null, contentType))
            {
                http.NoTimeout = true;
                await Api.SignRequest(http).ConfigureAwait(false);
                // A multipart body also counts its part headers, so the count is capped at the
                // file length.
                await http.UploadAsync(body, cancellationToken, sent => bytesTransferred?.Invoke(Math.Min(sent, length))).ConfigureAwait(false);
                return TextToFileEntry(http.ResponseText, file, destinationFolder);
            }
        }

        /// <summary>
        /// Copies <paramref name="file"/>, read through <paramref name="sourceApi"/>, into
        /// <paramref name="destinationFolder"/> of this account and returns the new entry.
        /// Progress goes to file.TransferredBytes and to the transfer, when one is given.
        /// </summary>
        public virtual async Task<FileEntryBase> Transfer(TransferApiBase sourceApi, TransferFile file, FileEntryBase destinationFolder,
            CancellationToken cancellationToken, Transfers.Transfer transfer)
        {
            if (sourceApi == null)
                throw new ArgumentNullException(nameof(sourceApi));
            if (file == null)
                throw new ArgumentNullException(nameof(file));

            if (string.IsNullOrEmpty(file.DownloadUrl))
                file.DownloadUrl = await sourceApi.GetDownloadUri(file).ConfigureAwait(false);

            var size = await sourceApi.GetFileSize(file).ConfigureAwait(false);
            if (size < 0)
                size = file.Size;

            void Report(long bytes)
            {
                file.TransferredBytes = bytes;
                transfer?.UpdateItemProgress(file, bytes);
            }

            // When the bytes sent differ in size from the source entry (an encrypted or decrypted
            // copy), the upload sees a copy of the entry with the size it really gets, since the
            // upload APIs announce file.Size to the server.
            var target = file;
            if (size != file.Size && file.File != null)
            {
                var resized = file.File.ShallowCopy();
                resized.Size = size;
                target = new TransferFile(resized) { UploadUri = file.UploadUri, Tag = file.Tag };
            }

            cancellationToken.ThrowIfCancellationRequested();
            FileEntryBase result;
            if (this is IChunkedUpload chunked && UseChunkedUpload(size))
            {
                result = await TransferInChunks(chunked, sourceApi, file, target, size, destinationFolder, Report, cancellationToken, transfer).ConfigureAwait(false);
            }
            else
            {
                using (var source = await sourceApi.GetDownloadStream(file).ConfigureAwait(false))
                {
                    result = await UploadFile(source, size, target, destinationFolder, Report, cancellationToken).ConfigureAwait(false);
                }
            }

            Report(size);
            return result;
        }

        /// <summary>
        /// Chunks are used for non-empty files above the threshold when the destination offers
        /// them and the transfer settings allow them.
        /// </summary>
        protected virtual bool UseChunkedUpload(long size)
        {
            if (UploadMode == UploadMode.Simple || size <= 0 || size <= ChunkedUploadThreshold)
                return false;
            var settings = GetTransferSettings();
            return settings == null || settings.ChunkedTransfersEnabled;
        }

        /// <summary>
        /// Reads <paramref name="file"/> through the source in chunks and hands them to the
        /// destination as <paramref name="target"/> (the entry as the destination sees it).
        /// </summary>
        private async Task<FileEntryBase> TransferInChunks(IChunkedUpload chunked, TransferApiBase sourceApi, TransferFile file, TransferFile target,
            long size, FileEntryBase destinationFolder, Action<long> report, CancellationToken cancellationToken, Transfers.Transfer transfer)
        {
            await chunked.PrepareChunkUpload(target, destinationFolder).ConfigureAwait(false);
            // A resumed session continues where the destination says it stopped.
            var position = await chunked.GetLastPosition(target).ConfigureAwait(false);
            if (position < 0 || position > size)
                position = 0;
            report(position);

            var chunkSize = UploadChunkSize;
            Stream sequential = null;
            long sequentialPosition = 0;
            FileEntryBase result = null;
            try
            {
                while (position < size)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (transfer != null)
                        await transfer.WaitIfPausedAsync(cancellationToken).ConfigureAwait(false);

                    var length = (int)Math.Min(chunkSize, size - position);
                    var buffer = new byte[length];
                    if (sourceApi.SupportsChunkedDownload)
                    {
                        using (var part = await sourceApi.GetDownloadStream(file, position, length).ConfigureAwait(false))
                        {
                            await ReadExactly(part, buffer, length, cancellationToken).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // Without ranged reads one stream is read front to back and the part
                        // before a resumed position is skipped.
                        if (sequential == null || sequentialPosition > position)
                        {
                            sequential?.Dispose();
                            sequential = await sourceApi.GetDownloadStream(file).ConfigureAwait(false);
                            sequentialPosition = 0;
                        }
                        sequentialPosition += await Skip(sequential, position - sequentialPosition, cancellationToken).ConfigureAwait(false);
                        await ReadExactly(sequential, buffer, length, cancellationToken).ConfigureAwait(false);
                        sequentialPosition += length;
                    }

                    var chunkStart = position;
                    using (var chunk = new MemoryStream(buffer, false))
                    {
                        result = await chunked.UploadChunk(chunk, chunkStart, target, destinationFolder,
                            sent => report(chunkStart + Math.Min(sent, length)), cancellationToken).ConfigureAwait(false);
                    }
                    position += length;
                    report(position);
                }
            }
            finally
            {
                sequential?.Dispose();
            }

            if (result == null)
                throw new IOException($"The upload of {file.Name} ended without the new file being reported.");
            return result;
        }

        /// <summary>
        /// Reads exactly <paramref name="count"/> bytes or throws when the stream ends first.
        /// </summary>
        protected static async Task ReadExactly(Stream stream, byte[] buffer, int count, CancellationToken cancellationToken)
        {
            var total = 0;
            while (total < count)
            {
                var read = await stream.ReadAsync(buffer, total, count - total, cancellationToken).ConfigureAwait(false);
                if (read <= 0)
                    throw new EndOfStreamException($"The source ended after {total} of {count} bytes.");
                total += read;
            }
        }

        private static async Task<long> Skip(Stream stream, long count, CancellationToken cancellationToken)
        {
            if (count <= 0)
                return 0;
            if (stream.CanSeek)
            {
                stream.Seek(count, SeekOrigin.Current);
                return count;
            }
            var buffer = new byte[CopyBufferSize];
            long skipped = 0;
            while (skipped < count)
            {
                var read = await stream.ReadAsync(buffer, 0, (int)Math.Min(buffer.Length, count - skipped), cancellationToken).ConfigureAwait(false);
                if (read <= 0)
                    throw new EndOfStreamException("The source ended before the resume position.");
                skipped += read;
            }
            return skipped;
        }

        /// <summary>
        /// GETs the download URI with the account's signed headers; a range is asked for with a
        /// Range header and cut out locally when the server sends the whole file instead.
        /// </summary>
        private async Task<Stream> OpenHttpDownload(TransferFile file, long? offset, long? length)
        {
            var url = string.IsNullOrEmpty(file.DownloadUrl) ? await GetDownloadUri(file).ConfigureAwait(false) : file.DownloadUrl;
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                throw new NotSupportedException($"{GetType().Name} cannot read \"{url}\": the provider gives no download stream.");

            // The driver signs a RalroRel request; its headers and credentials are copied over.
            var signed = new RalroRel.HttpClient(url);
            if (_account != null)
                await Api.SignRequest(signed).ConfigureAwait(false);

            var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Get, uri);
            foreach (var header in signed.RequestHeaders)
            {
                if (string.IsNullOrEmpty(header.Key))
                    continue;
                request.Headers.TryAddWithoutValidation(header.Key, header.Value ?? string.Empty);
            }
            if (signed.Credentials != null)
            {
                var credential = signed.Credentials.GetCredential(uri, "Basic");
                if (credential != null)
                {
                    var token = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.Password));
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", token);
                }
            }
            if (offset.HasValue && length.HasValue)
            {
                if (length.Value <= 0)
                {
                    request.Dispose();
                    return new MemoryStream(Array.Empty<byte>(), false);
                }
                request.Headers.Range = new RangeHeaderValue(offset.Value, offset.Value + length.Value - 1);
            }

            HttpResponseMessage response;
            try
            {
                response = await DownloadClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                request.Dispose();
                throw new RalroRel.HttpRequestExceptionEx(ex.Message, ex);
            }

            if (!response.IsSuccessStatusCode)
            {
                var code = (int)response.StatusCode;
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                response.Dispose();
                request.Dispose();
                throw new RalroRel.HttpRequestExceptionEx(code, $"The remote server returned an error: ({code}) {response.ReasonPhrase}.", text, null);
            }

            var body = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            Stream result = new ResponseStream(body, response, request);
            if (offset.HasValue && length.HasValue)
            {
                // 200 instead of 206: the server ignored the range, so the part is cut out here.
                if (response.StatusCode != System.Net.HttpStatusCode.PartialContent)
                {
                    await Skip(result, offset.Value, CancellationToken.None).ConfigureAwait(false);
                }
                result = new BoundedReadStream(result, length.Value);
            }
            return result;
        }

        private SettingsTransfers GetTransferSettings()
        {
            try
            {
                return SettingsService?.GetSettings<SettingsTransfers>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static string CombinePath(string folder, string name)
        {
            if (string.IsNullOrEmpty(folder))
                return "/" + name;
            return folder.EndsWith("/") || folder.EndsWith("\\") ? folder + name : folder + "/" + name;
        }

        /// <summary>
        /// A response body that releases the response and the request with it.
        /// </summary>
        private sealed class ResponseStream : Stream
        {
            private readonly Stream _inner;
            private readonly HttpResponseMessage _response;
            private readonly HttpRequestMessage _request;

            public ResponseStream(Stream inner, HttpResponseMessage response, HttpRequestMessage request)
            {
                _inner = inner;
                _response = response;
                _request = request;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => _response.Content.Headers.ContentLength ?? -1;
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);
            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => _inner.ReadAsync(buffer, offset, count, cancellationToken);
            public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) => _inner.ReadAsync(buffer, cancellationToken);
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _inner.Dispose();
                    _response.Dispose();
                    _request.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }
}
