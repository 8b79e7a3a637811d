using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text;

namespace CustomBandObjectLib
{
    /// <summary>
    /// Builds one XML request per call for the client's remote-control interface; each request
    /// names the target object ID, a method, the connection ID and a fresh request ID.
    /// </summary>
    public class Protocol
    {
        #region ENUMS
        /// <summary>
        /// List of all Commands the Dynamic Data Request Protocol supports
        /// </summary>
        public enum Commands
        {
            /// <summary>
            /// The numbers skip 13; ExecCommand's switch has no case for getDownload, so that
            /// command writes nothing.
            /// </summary>
            getDownloads = 1,
            getSingleton = 2,
            getDownloadManager = 3,
            getURLDownloader = 4,
            download = 5,
            addDownload = 6,
            getTorrentManager = 7,
            createFromBEncodedData = 8,
            start = 9,
            stop = 10,
            delete = 11,
            getDownload = 12,
            restart = 14,
        }
        #endregion

        public Protocol()
        {
        }

        /// <summary>
        /// create a xml writer to use in comminication protoclo and set the encoding
        /// </summary>
        /// <param name="stream">stream to write the xml document to</param>
        /// <returns> xml writer </returns>
        private XmlTextWriter GetXmlWriter(ref Stream stream)
        {
            // Requests are encoded as ISO-8859-1, so characters outside Latin-1 cannot be sent as
            // they are.
            XmlTextWriter writer = new XmlTextWriter(stream, System.Text.Encoding.GetEncoding("ISO-8859-1"));
            return writer;
        }

        /// <summary>
        /// main method for the protocol object for building request messages
        /// </summary>
        /// <param name="stream">stream to write the xml document to</param>
        /// <param name="command">the command to use</param>
        /// <param name="obj">the response object containing the needed variables</param>
        public void ExecCommand(ref Stream stream, Commands command, ref ResponseObject obj)
        {
            // The writer owns the stream from here; closing it at the end also closes the caller's
            // stream.
            XmlTextWriter writer = GetXmlWriter(ref stream);

            switch (command)
            {
                case Commands.getDownloads:
                    GetDownloads(ref writer, ref obj);
                    break;
                // Only getSingleton needs no object or connection ID; it is the request that
                // starts a session.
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
                // An unknown command writes no XML at all, yet the stream is still closed.
                default:
                    break;
            }

            // close stream
            writer.Close();
        }

        #region Buildes XML request messages to Azureus ****************************************************     

        /// <summary>
        /// start the passed download
        /// </summary>
        /// <param name="writer">xml writer for writing the message to the stream</param>
        /// <param name="obj">the response object contaning the needed variables</param>
        private void Start(ref XmlTextWriter writer, ref ResponseObject obj)
        {
            // start document
            writer.WriteStartDocument();

            // start root element
            writer.WriteStartElement("REQUEST");

            // start OBJECT element
            writer.WriteStartElement("OBJECT");

            // write element
            writer.WriteElementString("_object_id", obj.DLObjectID);

            // end OBJECT element
            writer.WriteEndElement();

            // write element
            writer.WriteElementString("METHOD", "start");

            // write element
            writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);

            // write element
            writer.WriteElementString("REQUEST_ID", IDGenerator());

            // close root
            writer.WriteEndElement();

            // end document
            writer.WriteEndDocument();
        }

        /// <summary>
        /// stop the passed download
        /// </summary>
        /// <param name="writer">xml writer for writing the message to the stream</param>
        /// <param name="obj">the response object contaning the needed variables</param>
        private void Stop(ref XmlTextWriter writer, ref ResponseObject obj)
        {
            // start document
            writer.WriteStartDocument();

            // start root element
            writer.WriteStartElement("REQUEST");

            // start OBJECT element
            writer.WriteStartElement("OBJECT");

            // write element
            writer.WriteElementString("_object_id", obj.DLObjectID);

            // end OBJECT element
            writer.WriteEndElement();

            // write element
            writer.WriteElementString("METHOD", "stop");

            // write element
            writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);

            // write element
            writer.WriteElementString("REQUEST_ID", IDGenerator());

            // close root
            writer.WriteEndElement();

            // end document
            writer.WriteEndDocument();
        }

        /// <summary>
        /// delete the passed download
        /// </summary>
        /// <param name="writer">xml writer for writing the message to the stream</param>
        /// <param name="obj">the response object contaning the needed variables</param>
        private void Delete(ref XmlTextWriter writer, ref ResponseObject obj)
        {
            // start document
            writer.WriteStartDocument();

            // start root element
            writer.WriteStartElement("REQUEST");

            // start OBJECT element
            writer.WriteStartElement("OBJECT");

            // write element
            writer.WriteElementString("_object_id", obj.DLObjectID);

            // end OBJECT element
            writer.WriteEndElement();

            // write element
            writer.WriteElementString("METHOD", "remove");

            // write element
            writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);

            // write element
            writer.WriteElementString("REQUEST_ID", IDGenerator());

            // close root
            writer.WriteEndElement();

            // end document
            writer.WriteEndDocument();
        }

        /// <summary>
        /// restart the passed download
        /// </summary>
        /// <param name="writer">xml writer for writing the message to the stream</param>
        /// <param name="obj">the response object contaning the needed variables</param>
        private void Restart(ref XmlTextWriter writer, ref ResponseObject obj)
        {
            // start document
            writer.WriteStartDocument();

            // start root element
            writer.WriteStartElement("REQUEST");

            // start OBJECT element
            writer.WriteStartElement("OBJECT");

            // write element
            writer.WriteElementString("_object_id", obj.DLObjectID);

            // end OBJECT element
            writer.WriteEndElement();

            // write element
            writer.WriteElementString("METHOD", "restart");

            // write element
            writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);

            // write element
            writer.WriteElementString("REQUEST_ID", IDGenerator());

            // close root
            writer.WriteEndElement();

            // end document
            writer.WriteEndDocument();
        }

        /// <summary>
        /// get the array of current downloads
        /// </summary>
        /// <param name="writer">xml writer for writing the message to the stream</param>
        /// <param name="obj">the response object contaning the needed variables</param>
        private void GetDownloads(ref XmlTextWriter writer, ref ResponseObject obj)
        {
            // start document
            writer.WriteStartDocument();

            // start root element
            writer.WriteStartElement("REQUEST");

            // start OBJECT element
            writer.WriteStartElement("OBJECT");

            // write element
            writer.WriteElementString("_object_id", obj.DLMObjectID);

            // end OBJECT element
            writer.WriteEndElement();

            // write element
            writer.WriteElementString("METHOD", "getDownloads");

            // write element
            writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);

            // write element
            writer.WriteElementString("REQUEST_ID", IDGenerator());

            // close root
            writer.WriteEndElement();

            // end document
            writer.WriteEndDocument();
        }

        /// <summary>
        /// create the torrent object from the passed bencoded data object
        /// </summary>
        /// <param name="writer">xml writer for writing the message to the stream</param>
        /// <param name="obj">the response object contaning the needed variables</param>
        private void CreateFromBEncodedData(ref XmlTextWriter writer, ref ResponseObject obj)
        {
            // start document
            writer.WriteStartDocument();

            // start root
            writer.WriteStartElement("REQUEST");

            // start OBJECT element
            writer.WriteStartElement("OBJECT");

            // write element
            writer.WriteElementString("_object_id", obj.TMObjectID);

            // close current element
            writer.WriteEndElement();

            // write element
            writer.WriteElementString("METHOD", "createFromBEncodedData[byte[]]");

            // start PARAMS element
            writer.WriteStartElement("PARAMS");

            // write element
            writer.WriteElementString("ENTRY", obj.Torrent);

            // close PARAMS element
            writer.WriteEndElement();

            // write element
            writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);

            // write element
            writer.WriteElementString("REQUEST_ID", IDGenerator());

            // close root
            writer.WriteEndElement();

            // end document
            writer.WriteEndDocument();
        }

        /// <summary>
        /// get the torrent manager
        /// </summary>
        /// <param name="writer">xml writer for writing the message to the stream</param>
        /// <param name="obj">the response object contaning the needed variables</param>
        private void GetTorrentManager(ref XmlTextWriter writer, ref ResponseObject obj)
        {
            // start document
            writer.WriteStartDocument();

            // start root element
            writer.WriteStartElement("REQUEST");

            // start OBJECT element
            writer.WriteStartElement("OBJECT");

            // write element
            writer.WriteElementString("_object_id", obj.SObjectID);

            // end OBJECT element
            writer.WriteEndElement();

            // write element
            writer.WriteElementString("METHOD", "getTorrentManager");

            // write element
            writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);

            // write element
            writer.WriteElementString("REQUEST_ID", IDGenerator());

            // close root
            writer.WriteEndElement();

            // end document
            writer.WriteEndDocument();
        }

        /// <summary>
        /// get the passed URLDownloader object
        /// </summary>
        /// <param name="writer">xml writer for writing the message to the stream</param>
        /// <param name="obj">the response object contaning the needed variables</param>
        private void GetURLDownloader(ref XmlTextWriter writer, ref ResponseObject obj)
        {
            // start document
            writer.WriteStartDocument();

            // start root 
            writer.WriteStartElement("REQUEST");

            // start OBJECT element
            writer.WriteStartElement("OBJECT");

            // write element
            writer.WriteElementString("_object_id", obj.TMObjectID);

            // end OBJECT element
            writer.WriteEndElement();

            // write element
            writer.WriteElementString("METHOD", "getURLDownloader[URL]");

            // start PARAMS element
            writer.WriteStartElement("PARAMS");

            // write element
            writer.WriteElementString("ENTRY", obj.TorrentURL);

            // close PARAMS element
            writer.WriteEndElement();

            // write element
            writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);

            // write element
            writer.WriteElementString("REQUEST_ID", IDGenerator());

            // end root
            writer.WriteEndElement();

            // end document
            writer.WriteEndDocument();
        }

        /// <summary>
        /// start the current download
        /// </summary>
        /// <param name="writer">xml writer for writing the message to the stream</param>
        /// <param name="obj">the response object contaning the needed variables</param>
        private void Download(ref XmlTextWriter writer, ref ResponseObject obj)
        {
            // start document
            writer.WriteStartDocument();

            // start root 
            writer.WriteStartElement("REQUEST");

            // start OBJECT element
            writer.WriteStartElement("OBJECT");

            // write element
            writer.WriteElementString("_object_id", obj.TDObjectID);

            // end OBJECT element
            writer.WriteEndElement();

            // write element
            writer.WriteElementString("METHOD", "download");

            // write element
            writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);

            // write element
            writer.WriteElementString("REQUEST_ID", IDGenerator());

            // end root
            writer.WriteEndElement();

            // end document
            writer.WriteEndDocument();
        }

        /// <summary>
        /// add the current torrent to the download manager
        /// </summary>
        /// <param name="writer">xml writer for writing the message to the stream</param>
        /// <param name="obj">the response object contaning the needed variables</param>
        private void AddDownload(ref XmlTextWriter writer, ref ResponseObject obj)
        {
            // start document
            writer.WriteStartDocument();

            // start root 
            writer.WriteStartElement("REQUEST");

            // start OBJECT element
             writer.WriteStartElement("OBJECT");

            // write element
            writer.WriteElementString("_object_id", obj.DLMObjectID);

            // end OBJECT element
            writer.WriteEndElement();

            // write element
            writer.WriteElementString("METHOD", "addDownload[Torrent]");

            // start PARAMS element
            writer.WriteStartElement("PARAMS");

            // star ENTRY element
            writer.WriteStartElement("ENTRY");

            // write element
            writer.WriteStartElement("OBJECT");

            // write element
            writer.WriteElementString("_object_id", obj.DObjectID);

            // end OBJECT element
            writer.WriteEndElement();

            // close current open element
            writer.WriteEndElement();

            // close PARAMS element
            writer.WriteEndElement();

            // write element
            writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);

            // write element
            writer.WriteElementString("REQUEST_ID", IDGenerator());

            // end root
            writer.WriteEndElement();

            // end document
            writer.WriteEndDocument();
        }

        /// <summary>
        /// get the download manager working
        /// </summary>
        /// <param name="writer">xml writer for writing the message to the stream</param>
        /// <param name="obj">the response object contaning the needed variables</param>
        private void GetDownloadManager(ref XmlTextWriter writer, ref ResponseObject obj)
        {
            // start document
            writer.WriteStartDocument();

            // start root
            writer.WriteStartElement("REQUEST");

            // start OBJECT element
            writer.WriteStartElement("OBJECT");

            // write element
            writer.WriteElementString("_object_id", obj.SObjectID);

            // end OBJECT element
            writer.WriteEndElement();

            // write element
            writer.WriteElementString("METHOD", "getDownloadManager");

            // write element
            writer.WriteElementString("CONNECTION_ID", obj.ConnectionID);

            // write element
            writer.WriteElementString("REQUEST_ID", IDGenerator());

            // end root
            writer.WriteEndElement();

            // end document
            writer.WriteEndDocument();
        }

        /// <summary>
        /// get the Singleton azuerus object running
        /// </summary>
        /// <param name="writer">xml writer for writing the message to the stream</param>
        private void GetSingleton(ref XmlTextWriter writer)
        {
            // start document
            writer.WriteStartDocument();

            // start the root element
            writer.WriteStartElement("REQUEST");

            // write element
            writer.WriteElementString("METHOD", "getSingleton");

            // write element
            writer.WriteElementString("REQUEST_ID", IDGenerator());

            // close root
            writer.WriteEndElement();

            // end document
            writer.WriteEndDocument();
        }

        /// <summary>
        /// generate request IDs for each xml request
        /// </summary>
        /// <returns> return the request id as a string </returns>
        private string IDGenerator()
        {
            // the globaly unique id is generted from the guid hash code.
            string id = Guid.NewGuid().GetHashCode().ToString();
            // A new ID is created for each request, so two calls never reuse the value
            // intentionally.
            return id;
        }
        #endregion
    }
}
