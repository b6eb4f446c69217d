/*
 * Moves files to and from Drive, choosing a resumable chunked upload or a single multipart upload
 * from the user's setting. Chunked uploads run in order: PrepareChunkUpload opens a session and
 * stores its URI on the file, GetLastPosition asks how many bytes the server holds, and
 * UploadChunk sends byte ranges until the server replies with the file's metadata. Multipart
 * uploads put JSON metadata and file bytes in one stream. Downloads use a direct media URL or, for
 * Workspace documents, an export URL.
 */
using DalmeLio.Core.Base;
using DalmeLio.Core.Misc;
using DalmeLio.Core.Models;
using DalmeLio.Transfers;
using DalmeLio.Transfers.Enums;
using DalmeLio.Transfers.Services;
using GoogleDrive.Models;
using RalroRel;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GoogleDrive.Settings;
using DalmeLio.Transfers.Transfers;

namespace GoogleDrive
{
	public class TransferApi : TransferApiBase, IChunkedUpload
	{
		private GoogleDriveSettings _connSettings;


		public TransferApi(AccountBase acc)
			: base(acc)
		{ }

		protected override string UploadContentType => Constants.ReqTypeJson;

		private Account Account => ServiceAccount as Account;
		private Api Api => base.Api as Api;

		/// <summary>
		/// Settings are looked up on first use and cached in _connSettings.
		/// </summary>
		private GoogleDriveSettings ConnSettings => _connSettings ?? (_connSettings = SettingsService.GetSettings<GoogleDriveSettings>());
		protected override long ChunkedUploadThreshold => 5 * 1024 * 1024; // 5 MB
		protected override string UploadType => Constants.UploadType;
		/// <summary>
		/// The flag is read on every access rather than stored here.
		/// </summary>
		public override UploadMode UploadMode => ConnSettings.ChunkedTransfersEnabled ? UploadMode.ChunkedUpload : UploadMode.Async;

		#region IChunkedUpload

		/// <summary>
		/// Opens a resumable session by posting the file name and target folder as JSON, with the
		/// upload's MIME type and total size in headers. The session URI comes back in the Location
		/// header and is kept on the file for later calls.
		/// </summary>
		public async Task PrepareChunkUpload(TransferFile file, FileEntryBase destinationFolder)
		{
			var url = Constants.ResumableUploadUrl;
			var fileObject = new Models.FileObject
			{
				Name = file.Name,
				Parents = new[] { destinationFolder.ID }
			};
			var metaDataString = CommonHelper.ToJsonString(fileObject);
			var req = new HttpClient(url, Constants.Post, metaDataString, Constants.ReqTypeJson);

			req.AddRequestHeader(Constants.HdrXUploadContentType, file.MimeType ?? string.Empty);
			req.AddRequestHeader(Constants.HdrXUploadContentLength, $"{file.Size}");

			await Api.SendSignedRequestAsync(req);
			file.UploadUri = req.ResponseHeaders[Constants.HdrLocation];
		}

		public async Task<long> GetLastPosition(TransferFile file)
		{
			long lastPostion = 0;

			var httpClient = new HttpClient(file.UploadUri, Constants.Put);
			httpClient.AddRequestHeader(Constants.HdrContentLength, Constants.ContentLenZero);
			httpClient.AddRequestHeader(Constants.HdrContentRange, $"{Constants.Bytes} */{file.Size}");

			try
			{
				await Api.SendUnsignedRequestAsync(httpClient);
			}
			catch (HttpRequestExceptionEx httpEx)
			{
				if (httpEx.Code == Constants.ResumeIncomplete)
				{
					var downloadedBytes = httpEx.GetHeader(Constants.HdrRange);
					if (downloadedBytes != null)
					{
						// Only the part after the dash is read, which is the last stored byte, so
						// the next offset is one past it. For example, 0-524287 gives 524288.
						downloadedBytes = downloadedBytes.Substring(downloadedBytes.IndexOf('-') + 1);
						var result = CommonHelper.ParseLong(downloadedBytes);
						lastPostion = result + 1;
					}
				}
				else
				{
					throw;
				}
			}

			// Stays zero when the probe succeeds and when no Range header comes back.
			return lastPostion;
		}

		public async Task<FileEntryBase> UploadChunk(Stream stream, long offset, TransferFile file, FileEntryBase destinationFolder, Action<long> bytesTransferred, CancellationToken cancellationToken)
		{
			var httpClient = new HttpClient(file.UploadUri, Constants.Put);
			// Timeout is turned off so a long chunk isn't cut off partway through.
			httpClient.NoTimeout = true;

			// Signed here because UploadAsync sends the request itself, not through the Api send
			// methods.
			await Api.SignRequest(httpClient);

			httpClient.AddRequestHeader(Constants.HdrContentType, file.MimeType);
			// The range is inclusive. A 1000-byte chunk at offset 2000 of a 5000-byte file gives
			// 2000-2999/5000.
			httpClient.AddRequestHeader(Constants.HdrContentRange, $"{Constants.Bytes} {offset}-{(offset + stream.Length - 1)}/{file.Size}");

			try
			{
				await httpClient.UploadAsync(stream, cancellationToken, bytesTransferred);
			}
			catch (HttpRequestExceptionEx httpEx)
			{
				// An incomplete-resume reply means the chunk arrived but the file isn't finished.
				// The Range end must equal this chunk's last byte, otherwise an exception is
				// thrown.
				if (httpEx.Code == Constants.ResumeIncomplete)
				{
					var downloadedBytes = httpEx.GetHeader(Constants.HdrRange);
					if (downloadedBytes != null)
					{
						downloadedBytes = downloadedBytes.Substring(downloadedBytes.IndexOf('-') + 1);
						var result = CommonHelper.ParseLong(downloadedBytes);
						if (result != stream.Length + offset - 1)
						{
							throw new Exception();
						}
						// Null tells the caller more chunks are needed. With no Range header,
						// execution leaves the catch and parses the response text.
						return null;
					}
				}
				else
				{
					throw;
				}
			}

			// A completed upload returns the new file's JSON. The size is then taken from the
			// transfer file rather than the reply.
			var newFile = CommonHelper.ParseJsonObject<GoogleDrive.Models.FileObject>(httpClient.ResponseText).ToFileEntry(Account.ID);
			newFile.Size = file.Size;
			return newFile;
		}
		#endregion

		public override Task<string> GetDownloadUri(TransferFile file)
		{
			var fileEntry = (FileEntry)file.File;
			// Workspace documents are exported in the MIME type the helper picks. Other files are
			// fetched as raw media.
			if (fileEntry.IsGoogleAppsFile)
			{
				var mimeType = Utils.GoogleAppsMimeTypeHelper.GetExportMimeType(fileEntry.GoogleDriveMimeType);
				return Task.FromResult($"{GoogleDrive.Constants.Url}{file.ID}/export?alt=media&mimeType={mimeType}");
			}
			return Task.FromResult($"{GoogleDrive.Constants.Url}{file.ID}?alt=media");
		}

		protected override Task<string> GetUploadUrl(TransferFile file, FileEntryBase destinationFolder)
		{
			// Every non-chunked upload goes to the same multipart endpoint, whatever the file or
			// folder.
			return Task.FromResult(Constants.MultipartUploadUrl);
		}

		protected override FileEntryBase TextToFileEntry(string serializedObject, TransferFile file, FileEntryBase destinationFolder)
		{
			var fileObject = CommonHelper.ParseJsonObject<GoogleDrive.Models.FileObject>(serializedObject);
			// The parent is set from the destination folder, so the entry has a parent even if the
			// reply lists none.
			fileObject.Parents = new[] { destinationFolder.ID };
			var result = fileObject.ToFileEntry(Account.ID);
			result.Size = file.Size;
			return result;
		}

		protected override Stream ToMultipartStream(Stream source, TransferFile file, FileEntryBase destinationFolder)
		{
			/*
			POST https://www.googleapis.com/upload/drive/v3/files?uploadType=multipart HTTP/1.1
			Host: www.googleapis.com
			Authorization: Bearer [YOUR_AUTH_TOKEN]
			Content-Type: multipart/related; boundary=foo_bar_baz
			Content-Length: [NUMBER_OF_BYTES_IN_ENTIRE_REQUEST_BODY]
			Content-Type: application/json; charset=UTF-8

			{
			  "name": "myObject"
			}

			Media data goes here
			*/
			var dest = new MultipartUploadStream();
			// The first part is JSON metadata giving the file name and its single parent folder.
			dest.BeginPart();
			dest.WriteHeader("Content-Type", "application/json; charset=UTF-8");

			var body = new Models.FileObject
			{
				Name = file.Name,
				Parents = new[] { destinationFolder.ID }
			};
			var bodyJson = CommonHelper.ToJsonString(body);
			dest.WriteData(bodyJson);

			// The second part wraps the source stream under the file's MIME type.
			dest.BeginPart();
			dest.WriteHeader("Content-Type", file.MimeType);
			dest.SetFileStream(source);
			return dest;
		}
	}
}
