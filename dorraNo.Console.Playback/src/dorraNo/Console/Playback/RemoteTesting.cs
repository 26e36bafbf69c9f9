/*
 * Asks a remote server to export a feed's video between two times, polls until the export
 * finishes, then downloads the result to a file. The request returns an XML document holding an
 * export id or an error, and the id drives both the status checks and the final download. All
 * requests go through one WebClient whose base address resolves every relative path. The method
 * returns once the download has started, not when the file is written.
 */
using System;
using System.Net;
using System.Xml;

namespace dorraNo.Console.Playback
{
	public class RemoteTesting
	{
		/// <summary>
		/// Replaced by a fresh client on each call and kept in the field, so the asynchronous
		/// download started at the end still has a live client.
		/// </summary>
		private WebClient client;

		public void createRemoteVideo(string feedID, string start, string end, string filename)
		{
			client = new WebClient();
			client.Credentials = new System.Net.NetworkCredential("viewer", "PASSWORD_PLACEHOLDER");
			// The server's address is the appSettings value RemoteTestingBaseAddress, when set.
			client.BaseAddress = System.Configuration.ConfigurationManager.AppSettings["RemoteTestingBaseAddress"] ?? "http://203.0.113.22/playback/";
			string url = "/export/exportvideo?feed=" + feedID + "&start=" + start + "&end=" + end;
			string downloadedString = client.DownloadString(url);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(downloadedString);

			// An error element in the first reply stops the export before any polling, with the
			// server's text as the message.
			if (doc.SelectSingleNode("export/error") != null)
			{
				throw new PlaybackException(doc.SelectSingleNode("export/error").InnerText);
			}

			string exportID = doc.SelectSingleNode("export/id").InnerText;

			string timeoutURL = "/export/exportvideo?id=" + exportID;

			bool isComplete = false;

			// Starting from the minimum tick value makes the first status check happen at once.
			long lastTime = DateTime.MinValue.Ticks;
			do
			{
				// The server is polled at most once per second.
				if (DateTime.Now.Ticks - lastTime > TimeSpan.TicksPerSecond)
				{
					lastTime = DateTime.Now.Ticks;
					string downloadedString2 = client.DownloadString(timeoutURL);
					
					doc = new XmlDocument();
					doc.LoadXml(downloadedString2);

					// Any status other than "failed" or "completed" keeps the loop polling.
					switch (doc.SelectSingleNode("export/status").InnerText)
					{
						case "failed":
							throw new PlaybackException(doc.SelectSingleNode("export/error").InnerText);
						case "completed":
							isComplete = true;
							break;
					}
				}
			}
			while (!isComplete);

			// The id is escaped here because it is placed in a URI, and the relative URI resolves
			// against the client's base address.
			Uri downloadFileURL = new Uri("/export/video.avi?id=" + Uri.EscapeDataString(exportID), UriKind.Relative);
			client.DownloadFileAsync(downloadFileURL, filename);
		}
	}
}
