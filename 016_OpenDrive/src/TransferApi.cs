/*
 * Runs an OpenDrive upload as a fixed series of POSTs to Constants.ApiUrl, each with a session ID
 * from Api.GetSessionAsync. PrepareChunkUpload has to run first because it is the only step that
 * writes file.UploadUri, which SendChunk and Close later split back into the file ID and temp
 * location. UploadChunk and UploadFile both send their data through SendChunk and finish with
 * Close, so the chunked and whole-file paths post the same form fields and return the same kind of
 * entry. Downloads do not use the upload state and need only the file's stored link or its ID.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Transfers;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.Services;
using DalmeLio.Transfers.Transfers;
using Newtonsoft.Json.Linq;
using OpenDrive.Models;
using RalroRel;

namespace OpenDrive
{
    /// <summary>
    /// Reads and writes file content through the OpenDrive API. A download reads the file's
    /// DownloadLink (or download/file.json); an upload creates the file, opens an upload, sends
    /// the content in chunks (multipart form) and closes the upload, which stores the file.
    /// The upload's state between the steps is kept in TransferFile.UploadUri as
    /// "fileId|tempLocation".
    /// </summary>
    public class TransferApi : TransferApiBase, IChunkedUpload
    {
        public TransferApi(AccountBase account) : base(account)
        {
        }

        /// <summary>
        /// Casts the base Api to the OpenDrive Api for GetSessionAsync; an account set up with
        /// another Api type makes this cast throw.
        /// </summary>
        private Api OpenDriveApi => (Api)Api;

        private Account OpenDriveAccount => (Account)ServiceAccount;

        /// <summary>Every non-empty file goes through the chunk steps.</summary>
        public override UploadMode UploadMode => UploadMode.Chunked;

        public override async Task<string> GetDownloadUri(TransferFile file)
        {
            // A link that is already stored on the file is returned as it is, without asking for a
            // session.
            if (!string.IsNullOrEmpty(file.DownloadUrl))
                return file.DownloadUrl;
            var sessionId = await OpenDriveApi.GetSessionAsync();
            // Otherwise the link is built from the file ID with the session ID escaped; for
            // example, ID 42 gives .../download/file.json/42?session_id=....
            return $"{Constants.ApiUrl}/download/file.json/{file.ID}?session_id={Uri.EscapeDataString(sessionId)}";
        }

        public async Task PrepareChunkUpload(TransferFile file, FileEntryBase destinationFolder)
        {
            var sessionId = await OpenDriveApi.GetSessionAsync();
            var created = await Post("/upload/create_file.json", new JObject
            {
                { "session_id", sessionId },
                { "folder_id", destinationFolder.ID },
                { "file_name", file.Name },
                { "file_size", file.Size },
                { "open_if_exists", 1 }
            });
            // The FileId from create_file is needed by open_file_upload, and both IDs are needed
            // by every later step.
            var fileId = created["FileId"]?.ToString();
            var opened = await Post("/upload/open_file_upload.json", new JObject
            {
                { "session_id", sessionId },
                { "file_id", fileId },
                { "file_size", file.Size }
            });
            // The later steps receive only the TransferFile, so both IDs are packed into UploadUri
            // for them to split on '|'; for example, file ID abc and temp location xyz give
            // abc|xyz.
            file.UploadUri = fileId + "|" + opened["TempLocation"];
        }

        /// <summary>
        /// An upload is opened anew for each transfer, so it starts at the first byte.
        /// </summary>
        public Task<long> GetLastPosition(TransferFile file)
        {
            return Task.FromResult(0L);
        }

        public async Task<FileEntryBase> UploadChunk(Stream stream, long offset, TransferFile file, FileEntryBase destinationFolder,
            Action<long> bytesTransferred, CancellationToken cancellationToken)
        {
            // The stream's own length is sent as chunk_size, so the caller sets the chunk size
            // through the stream it passes. For example, a 10 MB file sent in 4 MB chunks closes
            // after the chunk at offset 8 MB, because 8 + 2 >= 10, and the earlier chunks return
            // null.
            await SendChunk(stream, stream.Length, offset, file, bytesTransferred, cancellationToken);
            // The last chunk closes the upload, which answers with the stored file.
            return offset + stream.Length >= file.Size ? await Close(file, destinationFolder) : null;
        }

        /// <summary>
        /// Without chunks (an empty file, or chunked transfers turned off) the same steps run with
        /// the whole content as one chunk.
        /// </summary>
        protected override async Task<FileEntryBase> UploadFile(Stream source, long length, TransferFile file,
            FileEntryBase destinationFolder, Action<long> bytesTransferred, CancellationToken cancellationToken)
        {
            // PrepareChunkUpload runs here as well, so UploadUri is set before SendChunk and Close
            // read it.
            await PrepareChunkUpload(file, destinationFolder);
            // For an empty file no chunk is sent, and the upload is opened and then closed
            // straight away.
            if (length > 0)
                await SendChunk(new StreamProxy(source, length), length, 0, file, bytesTransferred, cancellationToken);
            return await Close(file, destinationFolder);
        }

        private async Task SendChunk(Stream content, long length, long offset, TransferFile file, Action<long> bytesTransferred, CancellationToken cancellationToken)
        {
            // Each chunk asks Api for the session ID again instead of reusing the one from
            // PrepareChunkUpload.
            var sessionId = await OpenDriveApi.GetSessionAsync();
            // state[0] is the file ID and state[1] is the temp location, in the order
            // PrepareChunkUpload wrote them.
            var state = file.UploadUri.Split('|');
            var body = new MultipartUploadStream();
            // Writes one text form field as its own part of the multipart body.
            void Field(string name, string value)
            {
                body.BeginPart();
                body.WriteHeader("Content-Disposition", $"form-data; name=\"{name}\"");
                body.WriteData(value);
            }
            Field("session_id", sessionId);
            Field("file_id", state[0]);
            Field("temp_location", state[1]);
            // These fields place the chunk in the file; for example, a 1 MB chunk that starts at 4
            // MB sends 4194304 and 1048576.
            Field("chunk_offset", offset.ToString());
            Field("chunk_size", length.ToString());
            // The file data goes in as the last part, after all the text fields.
            body.BeginPart();
            body.WriteHeader("Content-Disposition", $"form-data; name=\"file_data\"; filename=\"{file.Name}\"");
            body.WriteHeader("Content-Type", "application/octet-stream");
            body.SetFileStream(content);

            // The content type names MultipartUploadStream.Boundary, the same boundary that
            // separates the body's parts.
            using (var http = new HttpClient(Constants.ApiUrl + "/upload/upload_file_chunk.json", "POST", null, "multipart/form-data; boundary=" + MultipartUploadStream.Boundary))
            {
                // No timeout applies here, so a slow upload of a large chunk is not cut off.
                http.NoTimeout = true;
                // The body also carries the form fields, so reported progress is capped at the
                // chunk length and never counts more bytes than the chunk holds.
                await http.UploadAsync(body, cancellationToken, sent => bytesTransferred?.Invoke(Math.Min(sent, length)));
            }
        }

        private async Task<FileEntryBase> Close(TransferFile file, FileEntryBase destinationFolder)
        {
            var sessionId = await OpenDriveApi.GetSessionAsync();
            var state = file.UploadUri.Split('|');
            // file_time is the time of the close in Unix seconds, not the source file's modified
            // time.
            var closed = await Post("/upload/close_file_upload.json", new JObject
            {
                { "session_id", sessionId },
                { "file_id", state[0] },
                { "file_size", file.Size },
                { "temp_location", state[1] },
                { "file_time", DateTimeOffset.UtcNow.ToUnixTimeSeconds() }
            });
            var entry = closed.ToObject<OpenDriveFile>().ToFileEntryBase(OpenDriveAccount.ID);
            // If the answer has no name, the uploaded file's name is used; the size always comes
            // from the transfer.
            entry.Name = string.IsNullOrEmpty(entry.Name) ? file.Name : entry.Name;
            entry.Size = file.Size;
            // The entry's path is the destination folder's path joined with the name, or the root
            // "/" when there is no destination folder.
            entry.FullName = CommonHelper.PathCombine(destinationFolder?.FullName ?? "/", entry.Name);
            return entry;
        }

        private async Task<JObject> Post(string path, JObject body)
        {
            // Sends the body as JSON through SendUnsignedRequestAsync; a reply that is not valid
            // JSON makes JObject.Parse throw.
            var http = new HttpClient(Constants.ApiUrl + path, HttpClient.MEDIA_JSON, body.ToString(), HttpClient.METHOD_POST);
            await Api.SendUnsignedRequestAsync(http);
            return JObject.Parse(http.ResponseText);
        }
    }
}
