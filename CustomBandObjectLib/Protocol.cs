/*
 * Serializes one remote-call request per command as an ISO-8859-1 XML document, written straight
 * into an outgoing stream. ExecCommand wraps the stream in an XmlTextWriter, picks a builder by
 * command, and closes the writer once the document is done. Every builder except GetSingleton
 * addresses a server-side object by an id read from the ResponseObject and echoes its
 * ConnectionID, so those ids must already hold values from earlier replies. PostThread keeps that
 * order by sending getSingleton, then getDownloadManager or getTorrentManager, before the calls
 * that use their objects. Each request gets a fresh REQUEST_ID.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;

namespace CustomBandObjectLib
{
	public class Protocol
	{
		/// <summary>
		/// Numbered from 1, with getDownload at 12 and restart pinned to 14, so no member has the
		/// value 13. getDownload has no case in ExecCommand, so passing it writes no elements
		/// before the writer is closed.
		/// </summary>
		public enum Commands {getDownloads=1, getSingleton, getDownloadManager, getURLDownloader, download, addDownload, getTorrentManager, createFromBEncodedData, start, stop, delete, getDownload, restart=14 };
		public Protocol()
		{
		}

		/// <summary>
		/// WriteStartDocument declares this encoding in the XML header. The torrent payload is hex
		/// text, so it fits this single-byte encoding.
		/// </summary>
		private XmlTextWriter GetXmlWriter(ref Stream stream)
		{
			return (new XmlTextWriter(stream, Encoding.GetEncoding("iso-8859-1")));
		}

		/// <summary>
		/// The stream is the request body from HttpWebRequest.GetRequestStream. The builders only
		/// read obj; the ids and values they need must be set on it before the call.
		/// </summary>
		public void ExecCommand(ref Stream stream, Protocol.Commands command, ref ResponseObject obj)
		{
			XmlTextWriter writer = GetXmlWriter(ref stream);

			switch(command)
			{
				case Commands.getDownloads:
					GetDownloads(ref writer, ref obj);
					break;
				case Commands.getSingleton:
					GetSingleton(ref writer);
					break;
				case Commands.getDownloadManager:
					GetDownloadManager(ref writer, ref obj);
					break;
				case Commands.getURLDownloader:
					GetURLDownloader(ref writer, ref obj);
					break;
				case Commands.download:
					Download(ref writer, ref obj);
					break;
				case Commands.addDownload:
					AddDownload(ref writer, ref obj);
					break;
				case Commands.getTorrentManager:
					GetTorrentManager(ref writer, ref obj);
					break;
				case Commands.createFromBEncodedData:
					CreateFromBEncodedData(ref writer, ref obj);
					break;
				case Commands.start:
					Start(ref writer, ref obj);
					break;
				case Commands.stop:
					Stop(ref writer, ref obj);
					break;
				case Commands.delete:
					Delete(ref writer, ref obj);
					break;
				case Commands.restart:
					Restart(ref writer, ref obj);
					break;
			}
			// Closing the writer flushes the buffered document into the stream; without it the
			// body could reach the server incomplete.
			writer.Close();
		}

		private void Start(ref XmlTextWriter writer, ref ResponseObject obj)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("REQUEST");
			writer.WriteStartElement("OBJECT");
			// Start, Stop, Delete and Restart all target the single download whose id the caller
			// put in DLObjectID just before sending, and they differ only in METHOD.
			writer.WriteElementString("_object_id", obj.DLObjectID);
			writer.WriteEndElement();
			writer.WriteElementString("METHOD", "start");
			writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);
			writer.WriteElementString("REQUEST_ID", IDGenerator());
			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		private void Stop(ref XmlTextWriter writer, ref ResponseObject obj)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("REQUEST");
			writer.WriteStartElement("OBJECT");
			writer.WriteElementString("_object_id", obj.DLObjectID);
			writer.WriteEndElement();
			writer.WriteElementString("METHOD", "stop");
			writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);
			writer.WriteElementString("REQUEST_ID", IDGenerator());
			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		private void Delete(ref XmlTextWriter writer, ref ResponseObject obj)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("REQUEST");
			writer.WriteStartElement("OBJECT");
			writer.WriteElementString("_object_id", obj.DLObjectID);
			writer.WriteEndElement();
			// The band's delete command is sent as the server method remove.
			writer.WriteElementString("METHOD", "remove");
			writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);
			writer.WriteElementString("REQUEST_ID", IDGenerator());
			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		private void Restart(ref XmlTextWriter writer, ref ResponseObject obj)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("REQUEST");
			writer.WriteStartElement("OBJECT");
			writer.WriteElementString("_object_id", obj.DLObjectID);
			writer.WriteEndElement();
			writer.WriteElementString("METHOD", "restart");
			writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);
			writer.WriteElementString("REQUEST_ID", IDGenerator());
			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		private void GetDownloads(ref XmlTextWriter writer, ref ResponseObject obj)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("REQUEST");
			writer.WriteStartElement("OBJECT");
			// The list is asked of the download manager, so DLMObjectID depends on a
			// getDownloadManager request going before this one, as in RefreshDownloads.
			writer.WriteElementString("_object_id", obj.DLMObjectID);
			writer.WriteEndElement();
			writer.WriteElementString("METHOD", "getDownloads");
			writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);
			writer.WriteElementString("REQUEST_ID", IDGenerator());
			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		private void CreateFromBEncodedData(ref XmlTextWriter writer, ref ResponseObject obj)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("REQUEST");
			writer.WriteStartElement("OBJECT");
			writer.WriteElementString("_object_id", obj.TMObjectID);
			writer.WriteEndElement();
			// The bracketed suffix names the parameter type. The ENTRY below carries the torrent
			// bytes as the hex text made by PostThread.ParseTorrentStream, two digits per byte.
			writer.WriteElementString("METHOD", "createFromBEncodedData[byte[]]");
			writer.WriteStartElement("PARAMS");
				writer.WriteElementString("ENTRY", obj.Torrent);
			writer.WriteEndElement();
			writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);
			writer.WriteElementString("REQUEST_ID", IDGenerator());
			writer.WriteEndElement();
			writer.WriteEndDocument();
		}
		
		private void GetTorrentManager(ref XmlTextWriter writer, ref ResponseObject obj)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("REQUEST");
			writer.WriteStartElement("OBJECT");
			writer.WriteElementString("_object_id", obj.SObjectID);
			writer.WriteEndElement();
			writer.WriteElementString("METHOD", "getTorrentManager");
			writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);
			writer.WriteElementString("REQUEST_ID", IDGenerator());
			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		private void GetURLDownloader(ref XmlTextWriter writer, ref ResponseObject obj)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("REQUEST");
			writer.WriteStartElement("OBJECT");
			writer.WriteElementString("_object_id", obj.TMObjectID);
			writer.WriteEndElement();
			writer.WriteElementString("METHOD", "getURLDownloader[URL]");
			writer.WriteStartElement("PARAMS");
			// TorrentURL is set by the caller after getSingleton, from the url raised by the
			// band's special-file download event.
			writer.WriteElementString("ENTRY", obj.TorrentURL);
			writer.WriteEndElement();
			writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);
			writer.WriteElementString("REQUEST_ID", IDGenerator());
			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		private void Download(ref XmlTextWriter writer, ref  ResponseObject obj)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("REQUEST");
			writer.WriteStartElement("OBJECT");
			writer.WriteElementString("_object_id", obj.TDObjectID);
			writer.WriteEndElement();
			writer.WriteElementString("METHOD", "download");
			writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);
			writer.WriteElementString("REQUEST_ID", IDGenerator());
			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		private void AddDownload(ref XmlTextWriter writer, ref ResponseObject obj)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("REQUEST");
			writer.WriteStartElement("OBJECT");
			writer.WriteElementString("_object_id", obj.DLMObjectID);
			writer.WriteEndElement();
			writer.WriteElementString("METHOD", "addDownload[Torrent]");
			// An object argument is passed as an OBJECT reference nested in PARAMS and ENTRY; the
			// three WriteEndElement calls below close OBJECT, ENTRY and PARAMS in that order. In
			// PostThread, addDownload follows download or createFromBEncodedData, the steps that
			// precede use of DObjectID.
			writer.WriteStartElement("PARAMS");
			writer.WriteStartElement("ENTRY");
			writer.WriteStartElement("OBJECT");
			writer.WriteElementString("_object_id", obj.DObjectID);
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);
			writer.WriteElementString("REQUEST_ID", IDGenerator());
			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		private void GetDownloadManager(ref XmlTextWriter writer, ref ResponseObject obj)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("REQUEST");
			writer.WriteStartElement("OBJECT");
			writer.WriteElementString("_object_id", obj.SObjectID);
			writer.WriteEndElement();
			writer.WriteElementString("METHOD", "getDownloadManager");
			writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);
			writer.WriteElementString("REQUEST_ID", IDGenerator());
			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		/// <summary>
		/// This is the only request without OBJECT or CONNECTION_ID, so it can be sent first,
		/// before any ids are known.
		/// </summary>
		private void GetSingleton(ref XmlTextWriter writer)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("REQUEST");
			writer.WriteElementString("METHOD", "getSingleton");
			writer.WriteElementString("REQUEST_ID", IDGenerator());
			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		/// <summary>
		/// Hashes a new GUID to a 32-bit int written in decimal, such as "-1180243567". It can be
		/// negative, and two requests may in rare cases share an id.
		/// </summary>
		private string IDGenerator()
		{
			return (Guid.NewGuid().GetHashCode().ToString());
		}
	}
}
