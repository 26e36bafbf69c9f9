using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace dorraNo.StreamReceiver
{
	/// <summary>
	/// Reads a multipart HTTP stream (such as multipart/x-mixed-replace) on a background thread
	/// and hands each part to ProcessPart. A part's length comes from its Content-Length header,
	/// else it runs up to the next boundary.
	/// </summary>
	public abstract class MultipartMimeReceiver
	{
		private Thread readThread;
		private HttpWebRequest request;

		/// <summary>
		/// Opens the stream and starts reading it; the response must name its boundary in its
		/// Content-Type.
		/// </summary>
		protected void ConnectStream(Uri uri)
		{
			request = (HttpWebRequest)WebRequest.Create(uri);
			request.KeepAlive = false;
			request.Timeout = Timeout.Infinite;
			request.ReadWriteTimeout = Timeout.Infinite;
			WebResponse response = request.GetResponse();
			string boundary = GetBoundary(response.ContentType);
			readThread = new Thread(() => ReadStream(response, boundary));
			readThread.IsBackground = true;
			readThread.Start();
		}

		/// <summary>
		/// Ends the stream from this side; reading then stops with StreamError.
		/// </summary>
		public void Close()
		{
			request.Abort();
		}

		private static string GetBoundary(string contentType)
		{
			foreach (string parameter in contentType.Split(';'))
			{
				string p = parameter.Trim();
				if (p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
				{
					string boundary = p.Substring(9).Trim('"');
					return boundary.StartsWith("--") ? boundary : "--" + boundary;
				}
			}
			throw new ArgumentException("The stream's content type names no boundary: " + contentType);
		}

		private void ReadStream(WebResponse response, string boundary)
		{
			try
			{
				using (response)
				using (Stream stream = new BufferedStream(response.GetResponseStream()))
				{
					// Skip what comes before the first boundary.
					string line;
					do
					{
						line = ReadLine(stream);
						if (line == null)
						{
							StreamClosed();
							return;
						}
					} while (!line.StartsWith(boundary));

					while (!line.StartsWith(boundary + "--"))
					{
						StringBuilder headers = new StringBuilder();
						int length = -1;
						while (!string.IsNullOrEmpty(line = ReadLine(stream)))
						{
							headers.Append(line).Append("\r\n");
							if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
								length = int.Parse(line.Substring(15).Trim());
						}
						if (line == null)
							break;

						if (length >= 0)
						{
							byte[] content = ReadExactly(stream, length);
							if (content == null)
								break;
							// Handed on before waiting for the next boundary, which comes with the
							// next part.
							ProcessPart(headers.ToString(), content);
							do
							{
								line = ReadLine(stream);
							} while (line != null && !line.StartsWith(boundary));
						}
						else
						{
							byte[] content = ReadToBoundary(stream, Encoding.ASCII.GetBytes("\r\n" + boundary));
							if (content == null)
								break;
							ProcessPart(headers.ToString(), content);
							line = boundary + ReadLine(stream);
						}
						if (line == null)
							break;
					}
				}
				StreamClosed();
			}
			catch (Exception ex)
			{
				StreamError(ex);
			}
		}

		/// <summary>
		/// A line without its CR LF, or null at the end of the stream.
		/// </summary>
		private static string ReadLine(Stream stream)
		{
			MemoryStream line = new MemoryStream();
			int b;
			while ((b = stream.ReadByte()) != '\n')
			{
				if (b == -1)
					return line.Length == 0 ? null : Encoding.ASCII.GetString(line.ToArray());
				line.WriteByte((byte)b);
			}
			return Encoding.ASCII.GetString(line.ToArray()).TrimEnd('\r');
		}

		private static byte[] ReadExactly(Stream stream, int length)
		{
			byte[] content = new byte[length];
			int read = 0;
			while (read < length)
			{
				int n = stream.Read(content, read, length - read);
				if (n == 0)
					return null;
				read += n;
			}
			return content;
		}

		/// <summary>
		/// The bytes up to the delimiter, which is read too; null at the end of the stream.
		/// </summary>
		private static byte[] ReadToBoundary(Stream stream, byte[] delimiter)
		{
			MemoryStream content = new MemoryStream();
			int matched = 0;
			int b;
			while ((b = stream.ReadByte()) != -1)
			{
				content.WriteByte((byte)b);
				if (b == delimiter[matched])
					matched++;
				else
					matched = b == delimiter[0] ? 1 : 0;
				if (matched == delimiter.Length)
				{
					content.SetLength(content.Length - delimiter.Length);
					return content.ToArray();
				}
			}
			return null;
		}

		/// <summary>
		/// Called on the reading thread for each part, with the part's header lines as text.
		/// </summary>
		protected abstract void ProcessPart(string headers, byte[] content);

		/// <summary>
		/// Called on the reading thread when the server ends the stream.
		/// </summary>
		protected virtual void StreamClosed()
		{
		}

		/// <summary>
		/// Called on the reading thread when reading fails.
		/// </summary>
		protected virtual void StreamError(Exception ex)
		{
		}
	}
}
