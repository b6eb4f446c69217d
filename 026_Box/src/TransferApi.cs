using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Box.Models;
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Transfers;
using DalmeLio.Transfers.Transfers;
using Newtonsoft.Json.Linq;

namespace Box
{
    /// <summary>
    /// Reads and writes file content through the Box API: a download is a GET of
    /// files/{id}/content, an upload a multipart form POST to the upload API's files/content with
    /// an "attributes" part (name and parent folder) before the file part.
    /// </summary>
    public class TransferApi : TransferApiBase
    {
        public TransferApi(AccountBase account) : base(account)
        {
        }

        private Account BoxAccount => (Account)ServiceAccount;

        public override Task<string> GetDownloadUri(TransferFile file)
        {
            return Task.FromResult(Constants.BaseDataApiUrl + Constants.FilesEndpoint + "/" + file.ID + "/content");
        }

        protected override Task<string> GetUploadUrl(TransferFile file, FileEntryBase destinationFolder)
        {
            return Task.FromResult(Constants.UploadApiUrl + Constants.FilesEndpoint + "/content");
        }

        protected override async Task<FileEntryBase> UploadFile(Stream source, long length, TransferFile file,
            FileEntryBase destinationFolder, Action<long> bytesTransferred, CancellationToken cancellationToken)
        {
            // The account's limit comes from the user's profile at sign-in; 0 means unknown.
            if (BoxAccount.MaxUploadSize > 0 && length > BoxAccount.MaxUploadSize)
                throw new IOException($"{file.Name} is larger than the largest file this Box account may upload.");

            var attributes = new JObject
            {
                { "name", file.Name },
                { "parent", new JObject { { "id", destinationFolder.ID } } }
            };
            var body = new MultipartUploadStream();
            body.BeginPart();
            body.WriteHeader("Content-Disposition", "form-data; name=\"attributes\"");
            body.WriteData(attributes.ToString(Newtonsoft.Json.Formatting.None));
            body.BeginPart();
            body.WriteHeader("Content-Disposition", $"form-data; name=\"file\"; filename=\"{file.Name}\"");
            body.WriteHeader("Content-Type", file.MimeType ?? "application/octet-stream");
            body.SetFileStream(new StreamProxy(source, length));

            var url = await GetUploadUrl(file, destinationFolder);
            using (var http = new RalroRel.HttpClient(url, "POST", null, "multipart/form-data; boundary=" + MultipartUploadStream.Boundary))
            {
                http.NoTimeout = true;
                await Api.SignRequest(http);
                await http.UploadAsync(body, cancellationToken, sent => bytesTransferred?.Invoke(Math.Min(sent, length)));
                return TextToFileEntry(http.ResponseText, file, destinationFolder);
            }
        }

        /// <summary>
        /// The upload answers with the list of uploaded files; the first is the new file.
        /// </summary>
        protected override FileEntryBase TextToFileEntry(string serializedObject, TransferFile file, FileEntryBase destinationFolder)
        {
            var uploaded = CommonHelper.ParseJsonObject<ItemCollection>(serializedObject);
            if (uploaded?.entries == null || uploaded.entries.Count == 0)
                return base.TextToFileEntry(serializedObject, file, destinationFolder);
            var entry = uploaded.entries[0].ToFileEntry(BoxAccount.ID);
            entry.FullName = CommonHelper.PathCombine(destinationFolder?.FullName ?? "/", entry.Name);
            return entry;
        }
    }
}
