/*
 * Reads a server reply in the constructor, storing object IDs in the caller's ResponseObject and
 * appending table rows to its List. A nested section is handled by cutting out its inner XML,
 * wrapping it in a synthetic root such as root_torrent, and parsing that with a new XMLReader on
 * the same object, which then lands in the matching case. The Read and ReadInnerXml overrides let
 * the loops alternate the two calls without losing the node that follows each element.
 */
using System.IO;
using System;
using System.Xml;
using System.Text;

namespace CustomBandObjectLib
{
    public class XMLReader : XmlTextReader
    {
        /// <summary>
        /// All parsing happens here; the shown callers use the instance only for its effect on obj
        /// and then discard it.
        /// </summary>
        public XMLReader(ref ResponseObject obj, ref Stream stream, Protocol.Commands command)
            : base(stream)
        {
            ReadResponse(ref obj, command);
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
        /// For example, with &lt;name&gt;a&lt;/name&gt;&lt;size&gt;2&lt;/size&gt;, ReadInnerXml on
        /// name leaves the reader on size. This Read then reports size without moving and clears
        /// the flag, so the next call moves on as usual.
        /// </summary>
        public override bool Read()
        {
            if (!onNextNode)
            {
                return base.Read();
            }

            onNextNode = false;
            return !EOF;
        }

        /// <summary>
        /// Only element nodes are matched here. The root and root_ cases read the rest of the
        /// document themselves and return, while ENTRY breaks so that each entry in one reply
        /// becomes its own row.
        /// </summary>
        public void ReadResponse(ref ResponseObject obj, Protocol.Commands command)
        {
            // read first single nodes
            while (Read())
            {
                if (base.NodeType == XmlNodeType.Element)
                {
                    switch (base.Name)
                    {
                        case "_connection_id":
                            obj.ConnectionID = ReadString();
                            break;

                        case "_object_id":
                            SetObjectID(ref obj, command);
                            break;

                        case "hash":
                            obj.Hash = ReadString();
                            break;

                        case "ERROR":
                            // An ERROR element ends the parse, using its text without CRLFs or
                            // edge spaces as the exception message.
                            throw new TorrentException(TrimString(ReadInnerXml()));

                        case "root":
                            // read other nodes
                            while (Read())
                            {
                                // This inner switch does not check the node type, so only the
                                // names listed act. Torrent, stats and the two result sections
                                // each become a nested parse of their inner XML.
                                switch (base.Name)
                                {
                                    case "torrent":
                                    case "stats":
                                    case "announce_result":
                                    case "scrape_result":
                                        string element = base.Name;

                                        Stream stream = GetStream("<root_" + element + ">"
                                            + ReadInnerXml() + "</root_" + element + ">");

                                        new XMLReader(ref obj, ref stream, command);

                                        stream.Close();
                                        break;

                                    case "_object_id":
                                        // Written as a hidden ObjectID column, with show="0".
                                        WriteString(GetNodeName(base.Name), GetFormat(base.Name, ReadInnerXml()), ref obj, false);
                                        break;
                                }
                            }
                            return;

                        case "ENTRY":
                            // read torrents here
                            obj.List += "<table>";
                            // Each ENTRY becomes one table row: its inner XML is wrapped in root,
                            // and the nested parse appends the ObjectID column and, through
                            // root_torrent and root_stats, the other columns between the opening
                            // and closing tags.
                            Stream stream_root = GetStream("<root>" + ReadInnerXml() + "</root>");
                            new XMLReader(ref obj, ref stream_root, command);
                            obj.List += "</table>";
                            stream_root.Close();
                            break;

                        case "root_torrent":
                            // read elements from torrent...
                            while (Read())
                            {
                                switch (base.Name)
                                {
                                    case "name":
                                    case "size":
                                        WriteString(GetNodeName(base.Name), GetFormat(base.Name, ReadInnerXml()), ref obj, true);
                                        break;
                                }
                            }
                            return;

                        case "root_stats":
                            // ...from stats
                            while (Read())
                            {
                                switch (base.Name)
                                {
                                    case "downloaded":
                                    case "uploaded":
                                    case "status":
                                    case "eta":
                                    case "share_ratio":
                                    case "download_average":
                                    case "upload_average":
                                        WriteString(GetNodeName(base.Name), GetFormat(base.Name, ReadInnerXml()), ref obj, true);
                                        break;

                                    case "health":
                                        // Health is copied raw and hidden, without trimming or
                                        // number formatting.
                                        WriteString(GetNodeName(base.Name), ReadInnerXml(), ref obj, false);
                                        break;
                                }
                            }
                            return;

                        // These sections add nothing to the list, so their nested parse stops at
                        // once.
                        case "root_announce_result":
                        case "root_scrape_result":
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// The writer is flushed but not closed, because closing a StreamWriter closes the
        /// MemoryStream under it, which the nested reader still has to read. The text is written in
        /// the writer's default UTF-8 encoding.
        /// </summary>
        public Stream GetStream(string xml)
        {
            Stream str = new MemoryStream();
            StreamWriter stw = new StreamWriter(str);

            stw.Write(xml);
            stw.Flush();

            // rewind
            str.Position = 0;

            return str;
        }

        /// <summary>
        /// The field that receives _object_id depends on the command that produced the reply; for
        /// example, getSingleton fills SObjectID. For any other command the ID is not stored.
        /// </summary>
        public void SetObjectID(ref ResponseObject obj, Protocol.Commands command)
        {
            switch (command)
            {
                case Protocol.Commands.getSingleton:
                    obj.SObjectID = ReadString();
                    break;

                case Protocol.Commands.getDownloadManager:
                    obj.DLMObjectID = ReadString();
                    break;

                case Protocol.Commands.getTorrentManager:
                    obj.TMObjectID = ReadString();
                    break;

                case Protocol.Commands.getURLDownloader:
                    obj.TDObjectID = ReadString();
                    break;

                case Protocol.Commands.download:
                case Protocol.Commands.createFromBEncodedData:
                    obj.DObjectID = ReadString();
                    break;
            }
        }

        /// <summary>
        /// Removes every CRLF pair, then only space characters at the ends: "  a b\r\n " becomes "
        /// a b " and then "a b". Tabs and lone line feeds stay.
        /// </summary>
        public string TrimString(string entry)
        {
            char[] toStrip = { ' ' };
            string trimmedString = entry.Replace("\r\n", "");

            trimmedString = trimmedString.TrimEnd(toStrip);
            trimmedString = trimmedString.TrimStart(toStrip);

            return trimmedString;
        }

        /// <summary>
        /// Appends one column element to List. For example, name Size, entry 1.5 MB and showInGrid
        /// true give &lt;Size show="1"&gt;1.5 MB&lt;/Size&gt;.
        /// </summary>
        public void WriteString(string name, string entry, ref ResponseObject obj, bool showInGrid)
        {
            StringBuilder stb = new StringBuilder(obj.List);

            if (showInGrid)
            {
                stb.Append("<" + name + " show=\"1\">");
            }
            else
            {
                stb.Append("<" + name + " show=\"0\">");
            }

            // torrent removed within last refresh interval
            if (entry == null)
            {
                entry = "Torrent removed";
            }

            stb.Append(entry);
            stb.Append("</" + name + ">");

            obj.List = stb.ToString();
        }

        /// <summary>
        /// Maps a server field to its column heading; an unlisted name gives an empty string.
        /// </summary>
        private string GetNodeName(string name)
        {
            switch (name)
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

                default:
                    return "";
            }          
        }

        /// <summary>
        /// Byte counts are divided by 1,000,000 and shown with up to two decimals, so size
        /// 123456789 becomes 123.46 MB. Averages are divided by 1000 and shown as KB/s, so 2048
        /// gives 2.05 KB/s. share_ratio is divided by 1000 with three fixed decimals, so 1500 gives
        /// 1.500. decimal.Parse and the formatting both use the current culture, and a non-numeric
        /// value throws.
        /// </summary>
        private string GetFormat(string name, string entry)
        {
            switch (name)
            {
                case "name":
                    return TrimString(entry);

                case "size":
                    return new StringBuilder(string.Empty).
                        AppendFormat("{0:0.##}", decimal.Parse(TrimString(entry)) / 1000000).ToString() + " MB";

                case "downloaded":
                    return new StringBuilder(string.Empty).
                        AppendFormat("{0:0.##}", decimal.Parse(TrimString(entry)) / 1000000).ToString() + " MB";

                case "uploaded":
                    return new StringBuilder(string.Empty).
                        AppendFormat("{0:0.##}", decimal.Parse(TrimString(entry)) / 1000000).ToString() + " MB";

                case "status":
                    return TrimString(entry);

                case "eta":
                    return TrimString(entry);

                case "share_ratio":
                    return new StringBuilder(string.Empty).
                        AppendFormat("{0:0.000}", decimal.Parse(TrimString(entry)) / 1000).ToString();

                case "download_average":
                    return new StringBuilder(string.Empty).
                        AppendFormat("{0:0.##}", decimal.Parse(TrimString(entry)) / 1000).ToString() + " KB/s";

                case "upload_average":
                    return new StringBuilder(string.Empty).
                        AppendFormat("{0:0.##}", decimal.Parse(TrimString(entry)) / 1000).ToString() + " KB/s";

                case "_object_id":
                    return TrimString(entry);

                default:
                    return "";
            }
        }
    }
}
