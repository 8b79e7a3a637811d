/*
 * Holds the state of the server conversation: the IDs the parser reads from each reply, the inputs
 * PostThread sets before a command, and the list XML built from the last reply. ResponseParser
 * keeps one instance and reuses it across replies, so an ID stays until a later reply overwrites
 * it.
 */
namespace CustomBandObjectLib
{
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

		public ResponseObject()
		{}
		public ResponseObject(string ConnectionID)
		{
			_connectionID = ConnectionID;
		}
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
            set { _hash = value; }
            get { return _hash; }
        }

        /// <summary>
        /// Set by PostThread just before start, stop, delete or restart; the shown parser never
        /// writes it.
        /// </summary>
        public string DLObjectID
        {
            set { _dl_objectID = value; }
            get { return _dl_objectID; }
        }

        /// <summary>
        /// The torrent file as an uppercase hex string; UploadTorrentFile clears it when it ends.
        /// </summary>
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
			set { _tm_objectID = value; }
			get { return _tm_objectID; }
		}

		public string TDObjectID
		{
			set { _td_objectID = value; }
			get { return _td_objectID; }
		}

		public string SObjectID
		{
			set { _s_objectID = value; }
			get { return _s_objectID; }
		}

		public string DObjectID
		{
			set { _d_objectID = value; }
			get { return _d_objectID; }
		}

		public string TorrentURL
		{
			set { _torrent_url = value; }
			get { return _torrent_url; }
		}

		/// <summary>
		/// An XML fragment of table rows built by XMLReader, which ResponseParser wraps into a full
		/// document.
		/// </summary>
		public string List
		{
			set { _list = value; }
			get { return _list; }
		}
	}
}
