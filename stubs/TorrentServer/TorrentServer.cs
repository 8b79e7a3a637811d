// Stand-in for the torrent client's XML remote-control server, which can't be had here. It answers
// the REQUEST documents that the band's Protocol posts to /process.cgi, with only the methods
// Protocol sends, and keeps its objects (singleton, managers, torrents, downloads) in memory. It
// transfers nothing: a download's counts stay 0, its status and health follow its state.
// Start: mono TorrentServer.exe PORT [LOGIN PASSWORD]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace TorrentServer
{
	public class TorrentServer
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly string login, password;
		private readonly Dictionary<string, object> objects = new Dictionary<string, object>();
		private readonly List<Download> downloads = new List<Download>();
		private readonly string singleton, downloadManager, torrentManager;
		private int lastId = 1000;
		/// <summary>
		/// Each request answered, as "method: ok" or "method: the error", as it is printed.
		/// </summary>
		public readonly List<string> Requests = new List<string>();

		public static void Main(string[] args)
		{
			if(args.Length != 1 && args.Length != 3)
			{
				Console.Error.WriteLine("usage: TorrentServer PORT [LOGIN PASSWORD]");
				Environment.Exit(2);
			}
			TorrentServer server = new TorrentServer(int.Parse(args[0]), args.Length == 3 ? args[1] : null, args.Length == 3 ? args[2] : null);
			server.Start();
			Console.WriteLine("TorrentServer listening on port " + args[0]);
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// With a login, every request must carry Basic credentials of that login and password.
		/// </summary>
		public TorrentServer(int port, string login, string password)
		{
			this.login = login;
			this.password = password;
			listener.Prefixes.Add("http://localhost:" + port + "/");
			singleton = NewObject("singleton");
			downloadManager = NewObject("download manager");
			torrentManager = NewObject("torrent manager");
		}

		public void Start()
		{
			listener.Start();
			new Thread(Listen) { IsBackground = true }.Start();
		}

		private void Listen()
		{
			while(listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch(Exception) { return; }
				new Thread(delegate() { Answer(context); }) { IsBackground = true }.Start();
			}
		}

		private void Answer(HttpListenerContext context)
		{
			// Basic credentials are read here: the listener's own Basic scheme hangs under Mono
			// when requests come at once.
			string credentials = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password));
			if(login != null && context.Request.Headers["Authorization"] != credentials)
			{
				context.Response.StatusCode = 401;
				context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"TorrentServer\"");
				context.Response.Close();
				return;
			}
			if(context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/process.cgi")
			{
				context.Response.StatusCode = 404;
				context.Response.Close();
				return;
			}
			XmlDocument request = new XmlDocument();
			XmlDocument response = new XmlDocument();
			XmlElement root = response.CreateElement("RESPONSE");
			response.AppendChild(root);
			string method = "";
			try
			{
				request.Load(context.Request.InputStream);
				method = Text(request, "/REQUEST/METHOD");
				lock(objects)
					Process(request, method, root);
			}
			catch(Exception x)
			{
				root.RemoveAll();
				Add(root, "ERROR", x.Message);
			}
			string answered = method + ": " + (root["ERROR"] == null ? "ok" : root["ERROR"].InnerText);
			lock(Requests)
				Requests.Add(answered);
			Console.WriteLine(answered);
			context.Response.ContentType = "text/xml";
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.Encoding = new UTF8Encoding(false);
			using(XmlWriter writer = XmlWriter.Create(context.Response.OutputStream, settings))
				response.Save(writer);
			context.Response.Close();
		}

		/// <summary>
		/// Does what the request asks of its object and writes the answer into root; a request that
		/// can't be done throws, and its message becomes the ERROR.
		/// </summary>
		private void Process(XmlDocument request, string method, XmlElement root)
		{
			if(method == "getSingleton")
			{
				Add(root, "_connection_id", (++lastId).ToString());
				Add(root, "_object_id", singleton);
				return;
			}
			string id = Text(request, "/REQUEST/OBJECT/_object_id");
			object target;
			if(!objects.TryGetValue(id, out target))
				throw new Exception("Unknown object " + id);
			string param = Text(request, "/REQUEST/PARAMS/ENTRY");

			if(id == singleton && method == "getDownloadManager")
				Add(root, "_object_id", downloadManager);
			else if(id == singleton && method == "getTorrentManager")
				Add(root, "_object_id", torrentManager);
			else if(id == torrentManager && method == "getURLDownloader[URL]")
				Add(root, "_object_id", NewObject(new Uri(param)));
			else if(id == torrentManager && method == "createFromBEncodedData[byte[]]")
				Add(root, "_object_id", NewObject(new Torrent(FromHex(param))));
			else if(target is Uri && method == "download")
				Add(root, "_object_id", NewObject(new Torrent(Fetch((Uri)target))));
			else if(id == downloadManager && method == "addDownload[Torrent]")
			{
				Torrent torrent = objects.TryGetValue(Text(request, "/REQUEST/PARAMS/ENTRY/OBJECT/_object_id"), out target) ? target as Torrent : null;
				if(torrent == null)
					throw new Exception("No torrent " + Text(request, "/REQUEST/PARAMS/ENTRY/OBJECT/_object_id"));
				Download download = new Download(torrent);
				download.Id = NewObject(download);
				downloads.Add(download);
			}
			else if(id == downloadManager && method == "getDownloads")
				foreach(Download download in downloads)
					download.Write(Add(root, "ENTRY", null));
			else if(target is Download && (method == "start" || method == "stop" || method == "restart" || method == "remove"))
				Act((Download)target, method);
			else
				throw new Exception("Unknown method " + method + " of object " + id);
		}

		private void Act(Download download, string method)
		{
			if(method == "start" && download.Running)
				throw new Exception("Download " + download.Id + " is not stopped");
			if(method == "remove")
			{
				downloads.Remove(download);
				objects.Remove(download.Id);
			}
			else
				download.Running = method != "stop";
		}

		private string NewObject(object target)
		{
			string id = (++lastId).ToString();
			objects.Add(id, target);
			return id;
		}

		private static byte[] Fetch(Uri url)
		{
			try
			{
				using(WebClient client = new WebClient())
					return client.DownloadData(url);
			}
			catch(WebException x)
			{
				throw new Exception("Torrent " + url + " can't be fetched: " + x.Message);
			}
		}

		private static byte[] FromHex(string hex)
		{
			if(hex.Length % 2 != 0)
				throw new Exception("Torrent data is not hex");
			byte[] data = new byte[hex.Length / 2];
			for(int i = 0; i < data.Length; i++)
				data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			return data;
		}

		private static string Text(XmlDocument document, string path)
		{
			XmlNode node = document.SelectSingleNode(path);
			return node == null ? "" : node.InnerText.Trim();
		}

		private static XmlElement Add(XmlElement parent, string name, string text)
		{
			XmlElement element = parent.OwnerDocument.CreateElement(name);
			if(text != null)
				element.InnerText = text;
			parent.AppendChild(element);
			return element;
		}

		/// <summary>
		/// A torrent's name and size, read from its bencoded info: name, and length or the sum of
		/// its files' lengths.
		/// </summary>
		private class Torrent
		{
			public readonly string Name;
			public readonly long Size;

			public Torrent(byte[] data)
			{
				Dictionary<string, object> info = null;
				try
				{
					int at = 0;
					Dictionary<string, object> meta = Bencode.Read(data, ref at) as Dictionary<string, object>;
					if(meta != null && meta.ContainsKey("info"))
						info = meta["info"] as Dictionary<string, object>;
				}
				catch(Exception) {}
				if(info == null || !(info.ContainsKey("name") && info["name"] is byte[]))
					throw new Exception("Not a torrent: no info with a name");
				Name = Encoding.UTF8.GetString((byte[])info["name"]);
				if(info.ContainsKey("length"))
					Size = (long)info["length"];
				else if(info.ContainsKey("files"))
					foreach(Dictionary<string, object> file in (List<object>)info["files"])
						Size += (long)file["length"];
				else
					throw new Exception("Not a torrent: no length");
			}
		}

		private class Download
		{
			public string Id;
			public readonly Torrent Torrent;
			public bool Running = true;

			public Download(Torrent torrent)
			{
				Torrent = torrent;
			}

			/// <summary>
			/// One ENTRY of getDownloads: its id, then torrent, then stats, in the units the band
			/// reads (bytes, thousandths, bytes per second, health 1 to 6).
			/// </summary>
			public void Write(XmlElement entry)
			{
				Add(entry, "_object_id", Id);
				XmlElement torrent = Add(entry, "torrent", null);
				Add(torrent, "name", Torrent.Name);
				Add(torrent, "size", Torrent.Size.ToString());
				XmlElement stats = Add(entry, "stats", null);
				Add(stats, "downloaded", "0");
				Add(stats, "uploaded", "0");
				Add(stats, "status", Running ? "Downloading" : "Stopped");
				Add(stats, "eta", "unknown");
				Add(stats, "share_ratio", "0");
				Add(stats, "download_average", "0");
				Add(stats, "upload_average", "0");
				Add(stats, "health", Running ? "3" : "1");
			}
		}
	}

	/// <summary>
	/// Reads bencoded data: integers as long, strings as byte[], lists and dictionaries.
	/// </summary>
	internal static class Bencode
	{
		public static object Read(byte[] data, ref int at)
		{
			char kind = (char)data[at];
			if(kind == 'i')
			{
				int end = Array.IndexOf(data, (byte)'e', at);
				long value = long.Parse(Encoding.ASCII.GetString(data, at + 1, end - at - 1));
				at = end + 1;
				return value;
			}
			if(kind == 'l' || kind == 'd')
			{
				at++;
				List<object> list = new List<object>();
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				while(data[at] != 'e')
				{
					if(kind == 'l')
						list.Add(Read(data, ref at));
					else
					{
						string key = Encoding.UTF8.GetString((byte[])Read(data, ref at));
						dictionary[key] = Read(data, ref at);
					}
				}
				at++;
				return kind == 'l' ? (object)list : dictionary;
			}
			int colon = Array.IndexOf(data, (byte)':', at);
			int length = int.Parse(Encoding.ASCII.GetString(data, at, colon - at));
			byte[] text = new byte[length];
			Array.Copy(data, colon + 1, text, 0, length);
			at = colon + 1 + length;
			return text;
		}
	}
}
