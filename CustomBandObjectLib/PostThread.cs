using System;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;
using System.Drawing.Imaging;
using Microsoft.Win32;

namespace CustomBandObjectLib
{
	/// <summary>
	/// One instance serialises all server traffic by locking on itself. obj carries the ids from
	/// each response into the next request.
	/// </summary>
	public class PostThread : Protocol
	{
		public delegate void XmlChangeDelegate(string xml);
		public event XmlChangeDelegate XmlChangeEvent;
		private CustomBandObject main;
		private ResponseObject obj = null;
		private Common oCommon;
		private bool detached = false;

		public PostThread(CustomBandObject main, Common oCommon)
		{
			this.main = main;
			this.oCommon = oCommon;
			main.ActionEvent += new CustomBandObject.ActionDelegate(main_ActionEvent);
			main.SpecialFileDownloadEvent += new CustomBandObject.SpecialFileDownloadDelegate(main_SpecialFileDownloadEvent);
			// The refresh loop runs on a pool thread for the add-on's lifetime, started here in
			// the constructor.
			ThreadPool.QueueUserWorkItem(StartThread);
		}

		public void StartThread(object state)
		{
			// With no server configured, no polling starts. After the settings are filled in, the
			// add-on only begins polling once it is created again.
			if (oCommon.Reg.GetServer()!="")
			{
				try
				{
					// The refresh period comes from the registry in seconds, so "30" sleeps 30000
					// ms. A non-numeric value throws, and the catch below logs it.
					while(main.IE.IsAdvised() && !detached) { RefreshDownloads(null); Thread.Sleep(int.Parse(oCommon.Reg.GetRefresh())*1000); }
					Thread.CurrentThread.Abort();
				}
				catch (Exception x)
				{
					oCommon.Logger.WriteLog(x.Message, Log.LogType.Error);
				}
			}
			else
			{
				oCommon.Logger.WriteLog("Please, fill out the settings tab form and then restart Internet Explorer.", Log.LogType.Information);
			}
		}

		/// <summary>
		/// Leaves the band's events and ends the polling after its current sleep; the band calls
		/// this when it hides, and its next show makes a new PostThread.
		/// </summary>
		public void Detach()
		{
			main.ActionEvent -= new CustomBandObject.ActionDelegate(main_ActionEvent);
			main.SpecialFileDownloadEvent -= new CustomBandObject.SpecialFileDownloadDelegate(main_SpecialFileDownloadEvent);
			detached = true;
		}

		private Stream DownloadTorrentRequest(string url)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				// Browser cookies for the host are attached only when that host is marked for this
				// in favourites, for sites that need a login to serve the torrent.
				if (oCommon.FavHandler.GetFavoriteCookie(new Uri(url).Host))
					request.CookieContainer = Common.GetUriCookieContainer(new Uri(url));

				WebResponse response = request.GetResponse();
				return (response.GetResponseStream());
			}
			catch (Exception y){ throw new TorrentException(y.Message); }
		}
		
		private HttpWebRequest CreateRequest()
		{
			HttpWebRequest request =  (HttpWebRequest)WebRequest.Create("http://" + oCommon.Reg.GetServer() + ":" + oCommon.Reg.GetPort() + "/process.cgi");
			NetworkCredential networkCredential = new NetworkCredential(oCommon.Reg.GetLogin(), oCommon.Reg.GetPassword());
			request.Credentials = networkCredential;
			request.Method = "POST";
			return (request);
		}

		private void CreateCommand(ref HttpWebRequest request, Protocol.Commands command)
		{
			Stream requestStream =  request.GetRequestStream();
			try { ExecCommand(ref requestStream, command, ref obj); }
			finally { requestStream.Close(); }
		}

		private void GetResponse(ref HttpWebRequest request, Protocol.Commands command)
		{
			WebResponse response = request.GetResponse();
			ParseResponse(response.GetResponseStream(), command);
		}

		/// <summary>
		/// The parser returns the response object that later requests read ids from, so obj is
		/// replaced on every reply.
		/// </summary>
		private void ParseResponse(Stream stream, Protocol.Commands command)
		{
			// An ERROR reply throws out of the parse; the stream is closed all the same, or its
			// connection would stay taken and the requests after it would wait for ever.
			try { obj = oCommon.Parser.DoParse(ref stream, command); }
			finally { stream.Close(); }
			// Only responses carrying a download list raise the change event; a getDownloads
			// reply always carries one, empty when the server has no downloads.
			if (obj.List != null)
			{
				XmlChangeEvent(obj.List);
			}
		}

		private void Send(Protocol.Commands command)
		{
			try
			{
				HttpWebRequest request = CreateRequest();
				CreateCommand(ref request, command);
				GetResponse(ref request, command);
			}
			catch (Exception x)
			{
				throw new TorrentException(x.Message);
			}
		}

		public void RefreshDownloads(object state)
		{
			try
			{
				// Each operation holds the lock for its whole chain. Two chains interleaving would
				// mix ids from different responses in obj.
				Monitor.Enter(this);
				Send(Protocol.Commands.getSingleton);
				Send(Protocol.Commands.getDownloadManager);
				Send(Protocol.Commands.getDownloads);
			}
			catch (TorrentException x) 
			{
				oCommon.Logger.WriteLog(x.Message, Log.LogType.Error);
			}
			finally
			{
				Monitor.Exit(this);
			}
		}

		public void Stop(object state)
		{
			try
			{
				Monitor.Enter(this);
				Send(Protocol.Commands.getDownloadManager);
				// The id came with this job and is set under the lock, after the reply that may
				// replace obj.
				obj.DLObjectID = (string)state;
				Send(Protocol.Commands.stop);
			}
			catch (TorrentException x) 
			{
				oCommon.Logger.WriteLog(x.Message, Log.LogType.Error);
			}
			finally
			{
				Monitor.Exit(this);
				Thread.CurrentThread.Abort();
			}

		}

		public void Start(object state)
		{
			try
			{
				Monitor.Enter(this);
				Send(Protocol.Commands.getDownloadManager);
				obj.DLObjectID = (string)state;
				Send(Protocol.Commands.start);
			}
			catch(Exception) { Restart(state); }
			finally
			{
				Monitor.Exit(this);
				Thread.CurrentThread.Abort();
			}
		}	

		public void Delete(object state)
		{
			try
			{
				Monitor.Enter(this);
				Send(Protocol.Commands.getDownloadManager);
				obj.DLObjectID = (string)state;
				Send(Protocol.Commands.delete);
			}
			catch (TorrentException x) 
			{
				oCommon.Logger.WriteLog(x.Message, Log.LogType.Error);
			}
			finally
			{
				Monitor.Exit(this);
				Thread.CurrentThread.Abort();
			}
		}

		public void Restart(object state)
		{
			try
			{
				Monitor.Enter(this);
				Send(Protocol.Commands.getDownloadManager);
				obj.DLObjectID = (string)state;
				Send(Protocol.Commands.restart);
			}
			catch (TorrentException x) 
			{
				oCommon.Logger.WriteLog(x.Message, Log.LogType.Error);
			}
			finally
			{
				Monitor.Exit(this);
				Thread.CurrentThread.Abort();
			}
		}
		
		public void UploadFile(object url)
		{
			try
			{
				Monitor.Enter(this);
				Send(Protocol.Commands.getSingleton);
				// The URL is set after getSingleton because that call replaces obj with the
				// parser's object.
				obj.TorrentURL = url.ToString();
				Send(Protocol.Commands.getTorrentManager);
				Send(Protocol.Commands.getURLDownloader);
				Send(Protocol.Commands.download);
				Send(Protocol.Commands.getDownloadManager);
				Send(Protocol.Commands.addDownload);
			}
			catch (TorrentException x) 
			{
				oCommon.Logger.WriteLog(x.Message, Log.LogType.Error);
			}
			finally
			{
				Monitor.Exit(this);
				Thread.CurrentThread.Abort();
			}
		}

		public void UploadTorrentFile(object url)
		{
			try
			{
				Monitor.Enter(this);
				// The torrent is fetched and hex-encoded first, and set after getSingleton, whose
				// reply may replace obj.
				string torrent = ParseTorrentStream(DownloadTorrentRequest((string)url));
				Send(Protocol.Commands.getSingleton);
				obj.Torrent = torrent;
				Send(Protocol.Commands.getTorrentManager);
				Send(Protocol.Commands.createFromBEncodedData);
				Send(Protocol.Commands.getDownloadManager);
				Send(Protocol.Commands.addDownload);
			}
			catch (TorrentException x) 
			{
				oCommon.Logger.WriteLog(x.Message, Log.LogType.Error);
			}
			finally
			{
				// Clears the hex payload, before the lock is released, so later requests do not
				// carry it.
				if (obj != null)
					obj.Torrent = null;
				Monitor.Exit(this);
				Thread.CurrentThread.Abort();
			}
		}

		private void main_SpecialFileDownloadEvent(string url)
		{
			// Hosts marked for download are fetched locally and uploaded as data. Every other host
			// gets only its URL sent to the server.
			if (oCommon.FavHandler.GetFavoriteDownLoad(new Uri(url).Host))
			{
				oCommon.Logger.WriteLog("Downloading file " + url, Log.LogType.Information);
				ThreadPool.QueueUserWorkItem(UploadTorrentFile, url);
			}
			else
			{
				oCommon.Logger.WriteLog("Sending url " + url, Log.LogType.Information);
				ThreadPool.QueueUserWorkItem(UploadFile, url);
			}
		}

		/// <summary>
		/// Reads until ReadByte throws at end of stream; any other failure is a TorrentException.
		/// Each byte becomes two hex digits, so 0x0A gives "0A".
		/// </summary>
		private string ParseTorrentStream(Stream input)
		{
			BufferedStream bstream = new BufferedStream(input);
			BinaryReader binReader = new BinaryReader(bstream);
			StringBuilder str = new StringBuilder();
			bool bReader = true;

			while (bReader)
			{
				try
				{
					str.Append(binReader.ReadByte().ToString("X2"));
				}
				catch (EndOfStreamException)
				{
					bReader=false;
				}
				catch (Exception y){ throw new TorrentException(y.Message); }
			}
			binReader.Close();
			return (str.ToString());
		}

		private void main_ActionEvent(int action, string objectID)
		{
			if (action == (int)BandObjectAction.Type.Play)
				return;
			if (action == (int)BandObjectAction.Type.Pause)
				return;
			if (action == (int)BandObjectAction.Type.Refresh)
				ThreadPool.QueueUserWorkItem(RefreshDownloads);
			if (action == (int)BandObjectAction.Type.Start)
			{
				// The target id goes with the queued job, so each job acts on its own download.
				ThreadPool.QueueUserWorkItem(Start, objectID);
			}
			if (action == (int)BandObjectAction.Type.Stop)
			{
				ThreadPool.QueueUserWorkItem(Stop, objectID);
			}
			if (action == (int)BandObjectAction.Type.Delete)
			{
				ThreadPool.QueueUserWorkItem(Delete, objectID);
			}
		}
	}
}
