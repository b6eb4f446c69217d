/*
 * Serves one multipart form-data part as a read-only stream: in-memory header bytes, then the
 * source stream unchanged, then a closing boundary footer. Callers call BeginPart and WriteHeader
 * or WriteData, then SetFileStream, which ends the header, rewinds both buffers and supplies the
 * source Read needs.
 */
using System;
using System.IO;
using System.Text;

namespace DalmeLio.Transfers.Transfers
{
	public class MultipartUploadStream : Stream
	{
		readonly MemoryStream _header, _footer;
		Stream _sourceFile;
		
		long _sourceFileLength, _position;

		public MultipartUploadStream()
		{
			_header = new MemoryStream();
			_footer = new MemoryStream();
			
		}

		public static readonly string Boundary = "boundary-Los-e09cc612-22fd-4de2-b55a-46c137920d3b";

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return false; }
		}

		public override long Length
		{
			get
			{
				// Valid once SetFileStream has run; e.g. a 120-byte header and 1000-byte file give
				// 1120 plus the footer size.
				return _header.Length + _sourceFileLength + _footer.Length;
			}
		}

		public override long Position
		{
			get { return _position; }
			set
			{
				_position = value;
			}
		}

		public override void Flush()
		{
			throw new NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// Each call serves one section only, so it can return fewer than count bytes at a
			// section edge, e.g. 120 of 4096 when the header holds 120.
			if (_header.Position != _header.Length)
			{
				return _header.Read(buffer, offset, count);
			}
			else
			{
				int ret = _sourceFile.Read(buffer, offset, count);

				if (ret > 0)
					return ret;
				else
				{

					return _footer.Read(buffer, offset, count);
				}
			}

		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("Use public methods instead");
		}

		public void BeginPart()
		{
			 string beginFormCtrl = "--"+ MultipartUploadStream.Boundary + "\r\n";
			// Byte count uses the string length, which matches because these characters are ASCII.
			_header.Write(ToByteArray(beginFormCtrl), 0, beginFormCtrl.Length);
		}

		public void WriteData(string data)
		{

			_header.Write(ToByteArray("\r\n"), 0, 2);
			byte[] htext = ToByteArray(data);
			_header.Write(htext, 0, htext.Length);
			_header.Write(ToByteArray("\r\n"), 0, 2);

			

		}

		public void WriteHeader(string name, string value)
		{
			string header = name + ":" + value + "\r\n";
			byte[] htext = ToByteArray(header);
			_header.Write(ToByteArray(header), 0, htext.Length);
		}

		public void SetFileStream(Stream sourceFileStream)
		{
			_sourceFileLength = sourceFileStream.Length;

			// This blank line ends the part headers; rewinding lets Read start at byte 0.
			_header.Write(ToByteArray("\r\n"), 0, 2);
			_header.Position = 0;
			_sourceFile = sourceFileStream;

			_footer.Write(ToByteArray("\r\n"), 0, 2);
			byte[] bdarytext = ToByteArray("--" + MultipartUploadStream.Boundary + "--\r\n");
			_footer.Write(bdarytext, 0, bdarytext.Length);
			_footer.Position = 0;
		}

		public override void Close()
		{
			_footer.Close();
			_header.Close();
			// The source stream is closed here too, so this object owns it after SetFileStream.
			_sourceFile.Close();
			base.Close();
		
		}



		public static byte[] ToByteArray(string s)
		{
			return Encoding.UTF8.GetBytes(s);
		}
	}
}
