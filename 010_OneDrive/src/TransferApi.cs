/*
 * Uploads files in chunks through upload sessions, and builds download and direct-upload URLs.
 * PrepareChunkUpload must run first: it opens a session and stores the session URL on the
 * TransferFile. GetLastPosition and UploadChunk then use that URL to find the resume offset and
 * send byte ranges. Whether session requests are signed depends on the account type. A completing
 * chunk's response is turned into a file entry by TextToFileEntry.
 */
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Transfers;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.Services;
using Newtonsoft.Json;
using RalroRel;
using System;
using System.Net;
using OneDrive.HttpAgent;
using System.Threading.Tasks;
using System.Threading;
using OneDrive.Models;
using System.IO;
using System.Globalization;

namespace OneDrive
{
    public class TransferApi : DalmeLio.Transfers.TransferApiBase, IChunkedUpload
    {
        public TransferApi(DalmeLio.Core.Base.AccountBase acc) : base(acc)
        {
        }

        private Account Account => ServiceAccount as Account;
        private Api Api => base.Api as Api;

        /// <summary>
        /// 4 * 1024 * 1024 = 4,194,304 bytes, the value given to the base class as its
        /// chunked-upload threshold.
        /// </summary>
        protected override long ChunkedUploadThreshold => 4 * 1024 * 1024;

        protected override string UploadType => "POST";

        public override UploadMode UploadMode => UploadMode.Chunked;

        /// <summary>
        /// Opens an upload session for the file in the target folder and saves the returned session
        /// URL in file.UploadUri for the later chunk calls; this request is always signed.
        /// </summary>
        public async Task PrepareChunkUpload(TransferFile file, FileEntryBase destinationFolder)
        {
            string uploadUrl = Api.BaseUri + ApiStrings.ItemsPath + destinationFolder.ID + ApiStrings.NameSeparator + file.Name.UpperCaseUrlEncode() + ApiStrings.CreateUploadSessionSuffix;
            // Folders whose ID starts with the root prefix are addressed through the root path
            // instead of by item ID, so the URL built above is replaced.
            if (destinationFolder.ID.StartsWith(ApiStrings.RootIdPrefix))
                uploadUrl = Api.BaseUri + ApiStrings.RootPath + file.Name.UpperCaseUrlEncode() + ApiStrings.CreateUploadSessionSuffix;

            RalroRel.HttpClient http = new RalroRel.HttpClient(uploadUrl, method: ApiStrings.CreateUploadSessionMethod);
            await Api.SendSignedRequestAsync(http);

            UploadSessionResponse response = CommonHelper.ParseJsonObject<UploadSessionResponse>(http.ResponseText);
            file.UploadUri = response.uploadUrl;
        }

        public async Task<long> GetLastPosition(TransferFile file)
        {
            RalroRel.HttpClient http = new RalroRel.HttpClient(file.UploadUri, method: ApiStrings.UploadStatusMethod);
            // Personal accounts query the session URL unsigned and all others signed; UploadChunk
            // follows the same split.
            if (Account.OneDriveAccountType == OneDriveAccountType.Personal)
                await Api.SendUnsignedRequestAsync(http);
            else
                await Api.SendSignedRequestAsync(http);

            UploadSessionResponse response = CommonHelper.ParseJsonObject<UploadSessionResponse>(http.ResponseText);
            // Takes the start of the first expected range, so "4194304-" yields 4194304; when no
            // ranges are reported it returns 0 and the upload starts from the beginning.
            return (response.nextExpectedRanges != null && response.nextExpectedRanges.Count > 0) ? CommonHelper.ParseLong(response.nextExpectedRanges[0].Substring(0, response.nextExpectedRanges[0].IndexOf('-'))) : 0;
        }

        public async Task<FileEntryBase> UploadChunk(Stream stream, long offset, TransferFile file, FileEntryBase destinationFolder, Action<long> bytesTransferred, CancellationToken cancellationToken)
        {
            RalroRel.HttpClient http = new RalroRel.HttpClient(file.UploadUri, method: "POST");
            // With no timeout, a large chunk can take as long as it needs.
            http.NoTimeout = true;

            // Only work or school sessions are signed here; personal session URLs are used
            // unsigned.
            if (Account.OneDriveAccountType == OneDriveAccountType.WorkSchool)
                await Api.SignRequest(http);

            // The range is inclusive: offset 0 with a 4,194,304-byte stream on a 10,485,760-byte
            // file gives 0, 4194303 and 10485760.
            http.AddRequestHeader(ApiStrings.ContentRangeHeader, string.Format(ApiStrings.ContentRangeFormat, offset, offset + stream.Length - 1, file.Size));
            http.AddRequestHeader(ApiStrings.ContentTypeHeader, file.MimeType);
            await http.UploadAsync(stream, cancellationToken, bytesTransferred);
            // 200 or 201 means this chunk completed the file, so the response body describes the
            // created item.
            if (http.IsResponseStatusCodeEquals(200, 201))
                return TextToFileEntry(http.ResponseText, file, destinationFolder);
            //when chunk finishes and has a next chunk to be uploaded.
            if (http.ResponseStatusCode == System.Net.HttpStatusCode.Accepted)
                return null;
            else
                throw new Exception(ApiStrings.UploadFailedMessage + http.ResponseStatusCode.ToString());
        }

        public override Task<string> GetDownloadUri(TransferFile file)
        {
            return Task.FromResult(Api.BaseUri + ApiStrings.ItemsPath + file.ID + ApiStrings.DownloadSuffix);
        }

        protected override Task<string> GetUploadUrl(TransferFile file, FileEntryBase destinationFolder)
        {
            // Same root-versus-item addressing as PrepareChunkUpload, but ending with the content
            // suffix for a single direct upload.
            if (destinationFolder.ID.StartsWith(ApiStrings.RootIdPrefix))
                return Task.FromResult(Api.BaseUri + ApiStrings.RootPath + DalmeLio.Core.Misc.StringExtenders.UpperCaseUrlEncode(file.Name) + ApiStrings.UploadContentSuffix);
            return Task.FromResult(Api.BaseUri + ApiStrings.ItemsPath + destinationFolder.ID + ApiStrings.NameSeparator + DalmeLio.Core.Misc.StringExtenders.UpperCaseUrlEncode(file.Name) + ApiStrings.UploadContentSuffix);
        }

        protected override FileEntryBase TextToFileEntry(string serializedObject, TransferFile file1, FileEntryBase destinationFolder)
        {
            FileObject item = CommonHelper.ParseJsonObject<FileObject>(serializedObject);
            // Both timestamps are set to the current UTC time and the size to the transfer file's
            // size, overwriting what the response held.
            item.LastModifiedDateTime = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
            item.CreatedDateTime = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
            item.Size = file1.Size;
            return new FileEntry(Account.ID, item);
        }

    }
}
