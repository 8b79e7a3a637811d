/*
 * Parses an XML response from a stream into a shared ResponseObject, filling its ID fields and
 * building obj.List as a markup fragment of display rows. Nested containers ("root" children and
 * "ENTRY") are cut out with ReadInnerXml, wrapped in new tags and parsed by a new XMLReader over
 * an in-memory stream. That reader gets the same obj and command, so every level appends to the
 * one List. The Read/ReadInnerXml overrides keep the element loops from skipping the node that
 * follows an element read by ReadInnerXml.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace CustomBandObjectLib
{
	public class XMLReader : XmlTextReader
	{
		/// <summary>
		/// Parsing runs to completion inside the constructor, so creating the reader is the whole
		/// call; results are left in obj.
		/// </summary>
		public XMLReader(ref ResponseObject obj, ref Stream stream, Protocol.Commands command) : base(stream)
		{
			this.ReadResponse(ref obj, command);
		}
		/// <summary>
		/// ReadInnerXml leaves the reader on the node after the element, which may be the next
		/// sibling; the loops' following Read then stays on that node instead of stepping past it.
		/// </summary>
		private bool onNextNode = false;

		public override string ReadInnerXml()
		{
			string xml = base.ReadInnerXml();
			onNextNode = true;
			return xml;
		}

		/// <summary>
		/// After ReadInnerXml the reader already sits on the next node, so this consumes the flag
		/// and reports that node without advancing, returning false only at end of file.
		/// </summary>
		public override bool Read()
		{
			if(!onNextNode)
				return base.Read();
			onNextNode = false;
			return !this.EOF;
		}

		#region Methods
		/// <summary>
		/// Only element nodes are dispatched; text, whitespace and end tags are skipped.
		/// </summary>
		public void ReadResponse(ref ResponseObject obj, Protocol.Commands command)
		{
			while(this.Read())
			{
				if(this.NodeType != XmlNodeType.Element)
					continue;

				switch(this.Name)
				{
					case "_connection_id":
						obj.ConnectionID = this.ReadString();
						break;
					case "_object_id":
						this.SetObjectID(ref obj, command);
						break;
					case "hash":
						obj.Hash = this.ReadString();
						break;
					case "ERROR":
						// An ERROR element stops all parsing, including outer readers that started
						// this one, with its inner XML as the message.
						throw new TorrentException(TrimString(this.ReadInnerXml()));
					case "root":
						// Each recognised child is re-wrapped so the nested reader hits a matching
						// case below, e.g. <stats>…</stats> becomes <root_stats>…</root_stats>.
						while(this.Read())
						{
							switch(this.Name)
							{
								case "torrent":
								case "stats":
								case "announce_result":
								case "scrape_result":
									string name = this.Name;
									Stream rootStream = this.GetStream("<root_" + name + ">" + this.ReadInnerXml() + "</root_" + name + ">");
									new XMLReader(ref obj, ref rootStream, command);
									rootStream.Close();
									break;
								case "_object_id":
									this.WriteString(GetNodeName(this.Name), GetFormat(this.Name, this.ReadInnerXml()), ref obj, false);
									break;
							}
						}
						// Once a root element has been walked, this reader stops, even if more
						// nodes follow.
						return;
					// Each ENTRY becomes one <table> in List; its contents are wrapped in <root>
					// so the nested reader's root case appends the rows between the table tags.
					case "ENTRY":
						obj.List += "<table>";
						Stream stream = this.GetStream("<root>" + this.ReadInnerXml() + "</root>");
						new XMLReader(ref obj, ref stream, command);
						obj.List += "</table>";
						stream.Close();
						break;
					// These root_ cases are only reached through the wrapper tags built in the
					// root case above.
					case "root_torrent":
						while(this.Read())
						{
							switch(this.Name)
							{
								case "name" :
									this.WriteString(GetNodeName(this.Name), GetFormat(this.Name, this.ReadInnerXml()), ref obj, true);
									break;
								case "size" :
									this.WriteString(GetNodeName(this.Name), GetFormat(this.Name, this.ReadInnerXml()), ref obj, true);
									break;
							}
						}
						return;
					case "root_stats":
						while(this.Read())
						{
							switch(this.Name)
							{
								case "downloaded" :
									this.WriteString(GetNodeName(this.Name), GetFormat(this.Name, this.ReadInnerXml()), ref obj, true);
									break;
								case "uploaded" :
									this.WriteString(GetNodeName(this.Name), GetFormat(this.Name, this.ReadInnerXml()), ref obj, true);
									break;
								case "status" :
									this.WriteString(GetNodeName(this.Name), GetFormat(this.Name, this.ReadInnerXml()), ref obj, true);
									break;
								case "eta" :
									this.WriteString(GetNodeName(this.Name), GetFormat(this.Name, this.ReadInnerXml()), ref obj, true);
									break;
								case "share_ratio" :
									this.WriteString(GetNodeName(this.Name), GetFormat(this.Name, this.ReadInnerXml()), ref obj, true);
									break;
								case "download_average" :
									this.WriteString(GetNodeName(this.Name), GetFormat(this.Name, this.ReadInnerXml()), ref obj, true);
									break;
								case "upload_average" :
									this.WriteString(GetNodeName(this.Name), GetFormat(this.Name, this.ReadInnerXml()), ref obj, true);
									break;
								case "health" :
									// Health bypasses GetFormat, which has no health case, so its
									// inner XML is kept untrimmed and marked hidden.
									this.WriteString(GetNodeName(this.Name), this.ReadInnerXml(), ref obj, false);
									break;
							}
						}
						return;
					// Announce and scrape results add nothing to obj.
					case "root_announce_result":
					case "root_scrape_result":
						return;
				}
			}
		}

		/// <summary>
		/// Turns an XML string into a readable stream for a nested XMLReader; the caller closes it.
		/// </summary>
		public Stream GetStream(string xml)
		{
			Stream stream = new MemoryStream();
			StreamWriter writer = new StreamWriter(stream);
			writer.Write(xml);
			// The writer is flushed but not closed, since closing it would close the stream;
			// rewinding lets the new reader start at the first character.
			writer.Flush();
			stream.Position = 0;
			return stream;
		}

		/// <summary>
		/// The command picks which ID field receives the element text; for addDownload and unlisted
		/// commands the element is left unread.
		/// </summary>
		public void SetObjectID(ref ResponseObject obj, Protocol.Commands command)
		{
			switch(command)
			{
				case Protocol.Commands.getSingleton:
					obj.SObjectID = this.ReadString();
					break;
				case Protocol.Commands.getDownloadManager:
					obj.DLMObjectID = this.ReadString();
					break;
				case Protocol.Commands.getTorrentManager:
					obj.TMObjectID = this.ReadString();
					break;
				case Protocol.Commands.download:
					obj.DObjectID = this.ReadString();
					break;
				case Protocol.Commands.getURLDownloader:
					obj.TDObjectID = this.ReadString();
					break;
				case Protocol.Commands.createFromBEncodedData:
					obj.DObjectID = this.ReadString();
					break;
				case Protocol.Commands.addDownload:
					break;
			}
		}

		/// <summary>
		/// Removes only CRLF pairs anywhere and spaces at the ends, e.g. " 12\r\n " → " 12 " →
		/// "12"; tabs and lone line feeds remain.
		/// </summary>
		public string TrimString(string entry)
		{
			char[] charsToTrim = {' '};
			string temp = entry.Replace("\r\n", "");
			temp = temp.TrimEnd(charsToTrim);
			temp = temp.TrimStart(charsToTrim);

			return temp;
		}

		/// <summary>
		/// Appends one row such as &lt;Size show="1"&gt;1.54 MB&lt;/Size&gt;; show="1" marks a
		/// column for the grid, "0" a hidden value.
		/// </summary>
		public void WriteString(string name, string entry, ref ResponseObject obj, bool showInGrid)
		{
			StringBuilder tabbuild = new StringBuilder(obj.List);
		
			if(showInGrid)
				tabbuild.Append("<" + name + " show=\"1\">");
			else
				tabbuild.Append("<" + name + " show=\"0\">");

			if(entry == null)
				entry = "Torrent removed";

			tabbuild.Append(entry);
			tabbuild.Append("</" + name + ">");
		
			obj.List = tabbuild.ToString();
		}

		/// <summary>
		/// Maps a protocol tag to its column name; unknown tags give "".
		/// </summary>
		private string GetNodeName(string name)
		{
			switch(name)
			{
				case "name":
					return "Name";
				case "size":
					return "Size";
				case "downloaded":
					return "Downloaded";
				case "uploaded":
					return "Uploaded";
				case "status":
					return "Status";
				case "eta":
					return "Left";
				case "share_ratio":
					return "Ratio";
				case "download_average":
					return "Download";
				case "upload_average":
					return "Upload";
				case "_object_id":
					return "ObjectID";
				case "health":
					return "Health";
			}

			return "";
		}

		/// <summary>
		/// Byte counts are divided by 1,000,000 and averages by 1,000; decimal.Parse throws on
		/// non-numeric text.
		/// </summary>
		private string GetFormat(string name, string entry)
		{
			switch(name)
			{
				case "name":
					return this.TrimString(entry);
				case "size":
					// e.g. "1536000" → 1.536 → "1.54 MB".
					return  new StringBuilder(string.Empty).AppendFormat("{0:0.##}", (decimal.Parse(this.TrimString(entry)) / 1000000)).ToString() + " MB";
				case "downloaded":
					return  new StringBuilder(string.Empty).AppendFormat("{0:0.##}", (decimal.Parse(this.TrimString(entry)) / 1000000)).ToString() + " MB";
				case "uploaded":
					return  new StringBuilder(string.Empty).AppendFormat("{0:0.##}", (decimal.Parse(this.TrimString(entry)) / 1000000)).ToString() + " MB";
				case "status":
					return this.TrimString(entry);
				case "eta":
					return this.TrimString(entry);
				case "share_ratio":
					// e.g. "1250" → 1.25 → "1.250".
					return  new StringBuilder(string.Empty).AppendFormat("{0:0.000}", (decimal.Parse(this.TrimString(entry)) / 1000)).ToString();
				case "download_average":
					// e.g. "2048" → 2.048 → "2.05 KB/s".
					return  new StringBuilder(string.Empty).AppendFormat("{0:0.##}", (decimal.Parse(this.TrimString(entry)) / 1000)).ToString() + " KB/s";
				case "upload_average":
					return  new StringBuilder(string.Empty).AppendFormat("{0:0.##}", (decimal.Parse(this.TrimString(entry)) / 1000)).ToString() + " KB/s";
				case "_object_id":
					return this.TrimString(entry);
			}

			// Tags without a case, including health, format to "".
			return "";
		}
		#endregion
	}
}
