/*
 * Builds Koofr content-API URLs for downloads and uploads, and uploads each file as one multipart
 * POST. Both URLs need the mount ID, awaited from Api.GetMountIdAsync before being built.
 * UploadFile sends the source as the single "file" form part with signed credentials and returns a
 * FileEntry named from the JSON reply.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DalmeLio.Core.Base;
using DalmeLio.Core.Models;
using DalmeLio.Transfers;
using DalmeLio.Transfers.Transfers;

namespace Koofr
{
    /// <summary>
    /// Reads and writes file content through Koofr's content API: a download is a GET of
    /// files/get, an upload a multipart form POST to files/put into the destination folder.
    /// </summary>
    public class TransferApi : TransferApiBase
    {
        public TransferApi(AccountBase account) : base(account)
        {
        }

        private Api KoofrApi => (Api)Api;

        public override async Task<string> GetDownloadUri(TransferFile file)
        {
            var mountId = await KoofrApi.GetMountIdAsync();
            // The ID is the whole mount path, escaped as one value, so "/a b.txt" becomes
            // path=%2Fa%20b.txt.
            return $"{Constants.API_URL}/content/api/v2/mounts/{mountId}/files/get?path={Uri.EscapeDataString(file.ID)}";
        }

        protected override async Task<string> GetUploadUrl(TransferFile file, FileEntryBase destinationFolder)
        {
            var mountId = await KoofrApi.GetMountIdAsync();
            // The folder goes in path and the name separately in filename, each escaped on its
            // own.
            return $"{Constants.API_URL}/content/api/v2/mounts/{mountId}/files/put?path={Uri.EscapeDataString(destinationFolder.ID)}" +
                   $"&filename={Uri.EscapeDataString(file.Name)}&info=true&overwrite=true";
        }

        protected override async Task<FileEntryBase> UploadFile(Stream source, long length, TransferFile file,
            FileEntryBase destinationFolder, Action<long> bytesTransferred, CancellationToken cancellationToken)
        {
            var url = await GetUploadUrl(file, destinationFolder);
            string responseText;
            var body = new MultipartUploadStream();
            body.BeginPart();
            body.WriteHeader("Content-Disposition", $"form-data; name=\"file\"; filename=\"{file.Name}\"");
            body.WriteHeader("Content-Type", file.MimeType ?? "application/octet-stream");
            body.SetFileStream(new StreamProxy(source, length));

            using (var http = new RalroRel.HttpClient(url, "POST", null, "multipart/form-data; boundary=" + MultipartUploadStream.Boundary))
            {
                // A large upload can run long, so no request timeout applies.
                http.NoTimeout = true;
                await Api.SignRequest(http);
                // The sent count covers the whole multipart body, part headers included, so it is
                // capped; with length 1000, a sent of 1180 reports 1000.
                await http.UploadAsync(body, cancellationToken, sent => bytesTransferred?.Invoke(Math.Min(sent, length)));
                responseText = http.ResponseText;
            }

            // The put answers with the stored name, which differs when the server renamed the file.
            var name = string.IsNullOrWhiteSpace(responseText) ? null : Newtonsoft.Json.Linq.JObject.Parse(responseText)["name"]?.ToString();
            // An empty reply or one without a name falls back to the local name, so the entry
            // still gets a path.
            name = string.IsNullOrEmpty(name) ? file.Name : name;
            var path = PathHelper.Combine(destinationFolder.ID, name);
            return new FileEntry(ServiceAccount.ID)
            {
                ID = path,
                Name = name,
                FullName = path,
                Size = length,
                IsDirectory = false,
                Type = StorageEntryType.File,
                LastModification = DateTime.Now
            };
        }
    }
}
