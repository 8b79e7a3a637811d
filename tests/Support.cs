using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using BandObjectLib;
using CustomBandObjectLib;

namespace Tests
{
	/// <summary>
	/// What the tests share: the torrent server stand-in (login user, password secret), a small
	/// web site with torrents, the settings in the registry, and the host's part in attaching a band.
	/// </summary>
	public static class Support
	{
		/// <summary>
		/// Every band polls on a pool thread of its own for as long as the process lives (hiding
		/// it, which ends that, can't run on Mono), and the tests make many bands in one process.
		/// </summary>
		public static readonly bool Threads = ThreadPool.SetMinThreads(64, 64);
		public static readonly int ServerPort = FreePort();
		public static readonly TorrentServer.TorrentServer Server = StartServer();
		public static readonly Site Web = new Site();

		private static TorrentServer.TorrentServer StartServer()
		{
			TorrentServer.TorrentServer server = new TorrentServer.TorrentServer(ServerPort, "user", "secret");
			server.Start();
			return server;
		}

		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// The settings a band reads when its Common is made.
		/// </summary>
		public static void Settings(string server, string password, string refresh, string favorites)
		{
			RegistryHandler reg = new RegistryHandler();
			reg.SetServer(server);
			reg.SetPort(ServerPort.ToString());
			reg.SetLogin("user");
			reg.SetPassword(password);
			reg.SetRefresh(refresh);
			reg.SetFavorites(favorites);
		}

		/// <summary>
		/// Attaches the band as SetSite would after its COM wrapping, which can't run on Mono.
		/// </summary>
		public static T Attach<T>(T band) where T : CustomBandObject
		{
			band.IE = new MyWebBrowser();
			typeof(BandObject).GetMethod("OnExplorerAttached", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(band, new object[] { EventArgs.Empty });
			return band;
		}

		public static List<string> Log(CustomBandObject band)
		{
			List<string> messages = new List<string>();
			band.oCommon.Logger.EntryWrittenEvent += delegate(object sender, LogEventArgs e) { lock(messages) messages.Add(e.Message); };
			return messages;
		}

		/// <summary>
		/// Waits up to ten seconds for the condition, running the thread's messages meanwhile.
		/// </summary>
		public static bool WaitFor(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while(!condition())
			{
				if(DateTime.Now > end)
					return false;
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return true;
		}

		public static bool Answered(string request)
		{
			lock(Server.Requests)
				return Server.Requests.Contains(request);
		}

		public static byte[] Torrent(string name, long length)
		{
			return Encoding.UTF8.GetBytes("d8:announce14:http://tracker4:infod6:lengthi" + length + "e4:name" + name.Length + ":" + name + "ee");
		}

		/// <summary>
		/// The value of field in the row of the download named name in a LIST document, or null.
		/// </summary>
		public static string Field(string list, string name, string field)
		{
			if(list == null)
				return null;
			XmlDocument document = new XmlDocument();
			document.LoadXml(list);
			XmlNode row = document.SelectSingleNode("/LIST/table[Name='" + name + "']");
			return row == null ? null : row[field].InnerText;
		}

		/// <summary>
		/// Adds a download of a new torrent by hand, as Protocol's requests would, and returns its name.
		/// </summary>
		public static string Seed(string name)
		{
			string singleton = Post("<REQUEST><METHOD>getSingleton</METHOD></REQUEST>", "_object_id");
			string manager = Post(Request(singleton, "getTorrentManager", ""), "_object_id");
			string hex = BitConverter.ToString(Torrent(name, 2500000)).Replace("-", "");
			string torrent = Post(Request(manager, "createFromBEncodedData[byte[]]", "<ENTRY>" + hex + "</ENTRY>"), "_object_id");
			string downloads = Post(Request(singleton, "getDownloadManager", ""), "_object_id");
			Post(Request(downloads, "addDownload[Torrent]", "<ENTRY><OBJECT><_object_id>" + torrent + "</_object_id></OBJECT></ENTRY>"), "ERROR");
			return name;
		}

		/// <summary>
		/// Whether the server lists a download of that name, asked by hand.
		/// </summary>
		public static bool Listed(string name)
		{
			string singleton = Post("<REQUEST><METHOD>getSingleton</METHOD></REQUEST>", "_object_id");
			string downloads = Post(Request(singleton, "getDownloadManager", ""), "_object_id");
			return Post(Request(downloads, "getDownloads", ""), "RESPONSE").Contains(name);
		}

		public static string Request(string objectId, string method, string parameters)
		{
			return "<REQUEST><OBJECT><_object_id>" + objectId + "</_object_id></OBJECT><METHOD>" + method + "</METHOD><PARAMS>" + parameters + "</PARAMS></REQUEST>";
		}

		/// <summary>
		/// Posts a request to the server and returns the text of the named element of its reply.
		/// </summary>
		public static string Post(string request, string element)
		{
			using(WebClient client = new WebClient())
			{
				client.Credentials = new NetworkCredential("user", "secret");
				XmlDocument reply = new XmlDocument();
				reply.LoadXml(client.UploadString("http://localhost:" + ServerPort + "/process.cgi", request));
				XmlNode node = reply.SelectSingleNode("//" + element);
				return node == null ? null : node.InnerText.Trim();
			}
		}
	}

	/// <summary>
	/// A small web site on localhost: /files/NAME.torrent and /download.php?id=NAME serve torrents,
	/// /private/download.php?id=NAME serves one only with the cookie session=open, anything else
	/// a page. The Cookie header of each request is kept.
	/// </summary>
	public class Site
	{
		public readonly int Port = Support.FreePort();
		public readonly List<string> Cookies = new List<string>();
		private readonly HttpListener listener = new HttpListener();

		public Site()
		{
			listener.Prefixes.Add("http://localhost:" + Port + "/");
			listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public string Url(string path)
		{
			return "http://localhost:" + Port + path;
		}

		private void Serve()
		{
			while(true)
			{
				HttpListenerContext context = listener.GetContext();
				HttpListenerRequest request = context.Request;
				string cookie = request.Headers["Cookie"] ?? "";
				lock(Cookies)
					Cookies.Add(request.Url.PathAndQuery + " " + cookie);
				string name = request.QueryString["id"] ?? request.Url.Segments[request.Url.Segments.Length - 1].Replace(".torrent", "");
				bool torrent = request.Url.AbsolutePath.EndsWith(".torrent") || request.Url.AbsolutePath == "/download.php"
					|| (request.Url.AbsolutePath == "/private/download.php" && cookie.Contains("session=open"));
				byte[] body = torrent ? Support.Torrent(name, 1536000) : Encoding.UTF8.GetBytes("<html>page</html>");
				context.Response.ContentType = torrent ? "application/x-bittorrent" : "text/html";
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}
	}
}
