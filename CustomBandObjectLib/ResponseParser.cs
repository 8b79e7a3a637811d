/*
 * Holds the state that request building and reply parsing share, and turns a parsed download list
 * into a complete XML document. ResponseParser keeps one ResponseObject and hands it to XMLReader
 * by ref on each DoParse, so ids read from one reply stay in place for the requests after it until
 * a later reply or a caller overwrites them. Callers such as PostThread set DLObjectID, TorrentURL
 * and Torrent on the returned object before sending the command that writes them.
 */
using System.Text;
using System.IO;

namespace CustomBandObjectLib
{
	/// <summary>
	/// A plain property bag. Each id names a server-side object that Protocol's builders put in
	/// _object_id, and List is the only field DoParse resets on every call.
	/// </summary>
	public class ResponseObject
	{
		private string _connectionID;
		private string _objectID;
		private string _dlm_objectID;
		private string _d_objectID;
		private string _tm_objectID;
		private string _td_objectID;
		private string _s_objectID;
		private string _list;
		private string _hash;
		private string _torrent_url;
		private string _torrent;
		private string _dl_objectID;

		public ResponseObject() { }
		public ResponseObject(string ConnectionID) { _connectionID = ConnectionID; }
		public ResponseObject(string ConnectionID, string ObjectID)
		{
			_connectionID = ConnectionID;
			_objectID = ObjectID;
		}
		public ResponseObject(string ConnectionID, string ObjectID, string list)
		{
			this.ConnectionID = ConnectionID;
			this.ObjectID = ObjectID;
			_list = list;
		}
		
		public string Hash
		{
			set { _hash=value; }
			get { return _hash; }
		}

		public string DLObjectID
		{
			set { _dl_objectID = value; }
			get { return _dl_objectID; }
		}

		public string Torrent
		{
			set { _torrent = value; }
			get { return _torrent; }
		}

		public string ConnectionID
		{
			set { _connectionID = value; }
			get { return _connectionID; }
		}

		public string ObjectID
		{
			set { _objectID = value; }
			get { return _objectID; }
		}

		public string DLMObjectID
		{
			set { _dlm_objectID = value; }
			get { return _dlm_objectID; }
		}

		public string TMObjectID
		{
			set {_tm_objectID = value; }
			get { return _tm_objectID; }
		}

		public string TDObjectID
		{
			set {_td_objectID = value; }
			get { return _td_objectID; }
		}

		public string SObjectID
		{
			set {_s_objectID = value; }
			get { return _s_objectID; }
		}

		public string DObjectID
		{
			set {_d_objectID = value; }
			get { return _d_objectID; }
		}

		public string TorrentURL
		{
			set { _torrent_url = value; }
			get { return _torrent_url; }
		}

		public string List
		{
			set { _list = value; }
			get { return _list; }
		}
	}

	public class ResponseParser
	{
		private ResponseObject obj = null;

		public ResponseParser()
		{
			obj = new ResponseObject();
		}

		/// <summary>
		/// The reader's constructor does the parsing as a side effect, filling obj from the reply
		/// stream. The object returned is the parser's field, which the reader receives by ref.
		/// </summary>
		public ResponseObject DoParse(ref Stream stream, Protocol.Commands command)
		{
			// Cleared first so that a reply without a list leaves List null, and PostThread raises
			// no change event for it.
			obj.List = null;
			new XMLReader(ref obj, ref stream, command);
			if (obj.List != null || command == Protocol.Commands.getDownloads)
			{
				// Wraps the raw list fragments in an ISO-8859-1 XML declaration and a single LIST
				// root, so the handler receives a complete document; a getDownloads reply with no
				// ENTRY gives an empty LIST, so the grid shows no rows.
				StringBuilder oList = new StringBuilder();
				oList.Insert(0, @"<?xml version=""1.0"" encoding=""ISO-8859-1""?>");
				oList.Append(@"<LIST>");
				// For a fragment "<ENTRY>a</ENTRY>", List becomes the declaration followed by
				// "<LIST><ENTRY>a</ENTRY></LIST>".
				oList.Append(obj.List);
				oList.Append("</LIST>");
				obj.List = null;
				obj.List = oList.ToString();
			}
			return (obj);
		}
	}
}
