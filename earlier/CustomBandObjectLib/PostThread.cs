/*
 * Drives a remote download server over HTTP on behalf of the browser band. The constructor
 * subscribes to the band's action and download events and queues a polling loop that refreshes the
 * download list every configured number of seconds, until the band's sink is unadvised or Detach
 * is called. Each operation is a chain of Send calls. Each call POSTs to process.cgi and parses
 * the reply into the shared obj, so the object IDs learned from one reply feed the next command.
 * Every chain runs under a Monitor lock on this instance, so chains on different pool threads
 * cannot interleave on obj.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;

namespace CustomBandObjectLib
{
	public class PostThread : Protocol
	{
        public delegate void XmlChangeDelegate(string xml);
        public event XmlChangeDelegate XmlChangeEvent;
        private CustomBandObject main;
        private Common oCommon;
        /// <summary>
        /// Null until the first reply is parsed; after that it is whatever the parser returns,
        /// holding the IDs from earlier replies. Callers set input fields on it only after at least
        /// one Send, because before that it is null.
        /// </summary>
        private ResponseObject obj = null;
        /// <summary>
        /// Written by Detach on the band's thread and read by the polling loop on a pool thread.
        /// </summary>
        private bool detached = false;

        /// <summary>
        /// The band creates one per show, and Detach removes the handlers added here. Polling
        /// starts on a pool thread, so the constructor returns at once.
        /// </summary>
        public PostThread(CustomBandObject main, Common oCommon)
		{
            this.main = main;
            this.oCommon = oCommon;

            main.ActionEvent += new CustomBandObject.ActionDelegate(main_ActionEvent);
            main.SpecialFileDownloadEvent += new CustomBandObject.SpecialFileDownloadDelegate(main_SpecialFileDownloadEvent);

            ThreadPool.QueueUserWorkItem(new WaitCallback(StartThread));
        }

        public void StartThread(object state)
        {
            // An empty server setting means nothing is configured: only a hint is logged and this
            // instance never polls.
            if (oCommon.Reg.GetServer() != "")
            {
                try
                {
                    // Loops while the browser event sink is attached. ShowDW(false) and CloseDW
                    // unadvise, and ShowDW(false) detaches, which ends the loop after the current
                    // sleep.
                    while (main.IE.IsAdvised() && !detached)
                    {
                        RefreshDownloads(null);
                        // The refresh setting is in seconds, so "30" sleeps 30000 ms. A value that
                        // int.Parse rejects throws and ends the loop through the catch below.
                        Thread.Sleep(int.Parse(oCommon.Reg.GetRefresh()) * 1000);
                    }

                    Thread.CurrentThread.Abort();
                }
                catch (Exception e)
                {
                    oCommon.Logger.WriteLog(e.Message, Log.LogType.Error);
                }
            }
            else
            {
                oCommon.Logger.WriteLog("Please, fill out the settings tab form and then restart Internet Explorer.", Log.LogType.Information);
            }
        }

        /// <summary>
        /// Leaves the band's events and ends the polling; the band calls this when it hides, and
        /// its next show makes a new PostThread.
        /// </summary>
        public void Detach()
        {
            // Removing with a new delegate works because delegate equality compares target and
            // method, so these match the handlers added in the constructor.
            main.ActionEvent -= new CustomBandObject.ActionDelegate(main_ActionEvent);
            main.SpecialFileDownloadEvent -= new CustomBandObject.SpecialFileDownloadDelegate(main_SpecialFileDownloadEvent);
            detached = true;
        }

        // sends request only to download from non-beyond unlimited torrent URL
        private Stream DownloadTorrentRequest(string url)
        {
            HttpWebRequest request;

            try
            {
                request = (HttpWebRequest) WebRequest.Create(url);

                Uri uri = new Uri(url);
                // Cookies for the host are attached only when the favorites setting for that host
                // is true.
                bool cookie = oCommon.FavHandler.GetFavoriteCookie(uri.Host);
                if (cookie == true)
                {
                    request.CookieContainer = Common.GetUriCookieContainer(uri);
                }

                WebResponse response = request.GetResponse();

                // The caller owns this stream; ParseTorrentStream closes it through its reader.
                return response.GetResponseStream();
            }
            catch (Exception e)
            {
                // Any failure, including an HTTP error status thrown by GetResponse, leaves as a
                // TorrentException, which UploadTorrentFile logs.
                throw new TorrentException(e.Message);
            }
        }

        private HttpWebRequest CreateRequest()
        {
            HttpWebRequest request;

            // prepare url request
            request = (HttpWebRequest)WebRequest.Create("http://" + oCommon.Reg.GetServer() + ":" + oCommon.Reg.GetPort() + "/" +
                "process.cgi");

            // add authentication
            NetworkCredential auth = new NetworkCredential(oCommon.Reg.GetLogin(), oCommon.Reg.GetPassword());
            request.Credentials = auth;

            request.Method = "POST";

            return request;
        }

        /// <summary>
        /// The body is written by the inherited ExecCommand from the command and the current obj.
        /// The stream is closed in every case before GetResponse is called.
        /// </summary>
        private void CreateCommand(ref HttpWebRequest request, Commands command)
        {
            Stream requestStream = request.GetRequestStream();

            try
            {
                ExecCommand(ref requestStream, command, ref obj);
            }
            finally
            {
                requestStream.Close();
            }
        }

        private void GetResponse(ref HttpWebRequest request, Commands command)
        {
            WebResponse response = request.GetResponse();
            ParseResponse(response.GetResponseStream(), command);
        }

        private void ParseResponse(Stream stream, Commands command)
        {
            // The stream is closed even when the parse throws, so its connection is free again.
            try
            {
                obj = oCommon.Parser.DoParse(ref stream, command);
            }
            finally
            {
                stream.Close();
            }
            // The parser resets List on each parse, so the event fires only for replies that added
            // list content, not for replies carrying just an object ID.
            if (obj.List != null)
            {
                XmlChangeEvent(obj.List);
            }
        }

        /// <summary>
        /// Build the POST, write its body, then send it and parse the reply into obj. Every
        /// exception, including an ERROR element in the reply, is rethrown as a TorrentException
        /// carrying only the message.
        /// </summary>
        private void Send(Commands command)
        {
            try
            {
                HttpWebRequest request = CreateRequest();
                CreateCommand(ref request, command);
                GetResponse(ref request, command);
            }
            catch (Exception e)
            {
                throw new TorrentException(e.Message);
            }
        }

        /// <summary>
        /// Called by the polling loop and by action 4. The three commands run in this fixed order,
        /// each reply updating obj before the next is sent.
        /// </summary>
        public void RefreshDownloads(object state)
        {
            try
            {
                Monitor.Enter(this);

                Send(Commands.getSingleton);
                Send(Commands.getDownloadManager);
                Send(Commands.getDownloads);
            }
            catch (TorrentException err)
            {
                oCommon.Logger.WriteLog(err.Message, Log.LogType.Error);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Queued by action 1 with the download's ID as state. getDownloadManager comes first, so
        /// obj is non-null and holds the manager's ID before the target ID is stored and stop is
        /// sent.
        /// </summary>
        public void Stop(object state)
        {
            try
            {
                Monitor.Enter(this);

                Send(Commands.getDownloadManager);
                // The id came with this job and is set under the lock, after the reply that may
                // replace obj.
                obj.DLObjectID = (string)state;
                Send(Commands.stop);
            }
            catch (TorrentException err)
            {
                oCommon.Logger.WriteLog(err.Message, Log.LogType.Error);
            }
            finally
            {
                Monitor.Exit(this);
                Thread.CurrentThread.Abort();
            }
        }
        
        /// <summary>
        /// The same chain as Stop, ending with start. Any exception, not only a TorrentException,
        /// falls back to Restart with the same ID. Monitor is reentrant, so Restart's Enter
        /// succeeds on this thread while this lock is still held.
        /// </summary>
        public void Start(object state)
        {
            try
            {
                Monitor.Enter(this);

                Send(Commands.getDownloadManager);
                obj.DLObjectID = (string)state;
                Send(Commands.start);
            }
            catch
            {
                Restart(state);
            }
            finally
            {
                Monitor.Exit(this);
                Thread.CurrentThread.Abort();
            }
        }

        /// <summary>
        /// Queued by action 2; the same chain as Stop, ending with delete.
        /// </summary>
        public void Delete(object state)
        {
            try
            {
                Monitor.Enter(this);

                Send(Commands.getDownloadManager);
                obj.DLObjectID = (string)state;
                Send(Commands.delete);
            }
            catch (TorrentException err)
            {
                oCommon.Logger.WriteLog(err.Message, Log.LogType.Error);
            }
            finally
            {
                Monitor.Exit(this);
                Thread.CurrentThread.Abort();
            }
        }

        /// <summary>
        /// Also reached from Start's catch, on the thread that already holds the lock.
        /// </summary>
        public void Restart(object state)
        {
            try
            {
                Monitor.Enter(this);

                Send(Commands.getDownloadManager);
                obj.DLObjectID = (string)state;
                Send(Commands.restart);
            }
            catch (TorrentException err)
            {
                oCommon.Logger.WriteLog(err.Message, Log.LogType.Error);
            }
            finally
            {
                Monitor.Exit(this);
                Thread.CurrentThread.Abort();
            }
        }

        /// <summary>
        /// Hands the server a URL to fetch itself. TorrentURL is set only after getSingleton
        /// because obj is null until a reply is parsed; download then stores its result ID in
        /// DObjectID before the manager is asked to add it.
        /// </summary>
        public void UploadFile(object url)
        {
            try
            {
                Monitor.Enter(this);

                Send(Commands.getSingleton);

                obj.TorrentURL = url.ToString();

                Send(Commands.getTorrentManager);
                Send(Commands.getURLDownloader);
                Send(Commands.download);
                Send(Commands.getDownloadManager);
                Send(Commands.addDownload);
            }
            catch (TorrentException err)
            {
                oCommon.Logger.WriteLog(err.Message, Log.LogType.Error);
            }
            finally
            {
                Monitor.Exit(this);
                Thread.CurrentThread.Abort();
            }
        }

        /// <summary>
        /// Fetches the torrent file locally, hex-encodes it and sends it through
        /// createFromBEncodedData. The fetch happens before any command, so a failed fetch sends
        /// nothing to the server.
        /// </summary>
        public void UploadTorrentFile(object url)
        {
            try
            {
                Monitor.Enter(this);

                // torrent url; set after getSingleton, whose parse may replace obj
                string torrent = ParseTorrentStream(DownloadTorrentRequest((string)url));

                Send(Commands.getSingleton);
                obj.Torrent = torrent;
                Send(Commands.getTorrentManager);
                Send(Commands.createFromBEncodedData);
                Send(Commands.getDownloadManager);
                Send(Commands.addDownload);
            }
            catch (TorrentException err)
            {
                oCommon.Logger.WriteLog(err.Message, Log.LogType.Error);
            }
            finally
            {
                // Cleared, before the monitor is released, so a later command does not resend the
                // torrent data.
                if (obj != null)
                {
                    obj.Torrent = null;
                }
                Monitor.Exit(this);
                Thread.CurrentThread.Abort();
            }
        }

        /// <summary>
        /// Hosts marked for download in the favorites settings have their file fetched locally by
        /// UploadTorrentFile; any other URL goes to the server through UploadFile. A string that
        /// Uri cannot parse throws here, before anything is queued.
        /// </summary>
        private void main_SpecialFileDownloadEvent(string url)
        {
            Uri uri = new Uri(url);

            if (oCommon.FavHandler.GetFavoriteDownLoad(uri.Host))
            {
                oCommon.Logger.WriteLog("Downloading file " + url, Log.LogType.Information);
                ThreadPool.QueueUserWorkItem(new WaitCallback(UploadTorrentFile), url);
            }
            else
            {
                oCommon.Logger.WriteLog("Sending url " + url, Log.LogType.Information);
                ThreadPool.QueueUserWorkItem(new WaitCallback(UploadFile), url);
            }
        }

        /// <summary>
        /// Hex-encodes the whole stream, two uppercase digits per byte; for example bytes 0x64 0x38
        /// become "6438". Reading stops when ReadByte throws at end of stream; any other failure
        /// is a TorrentException.
        /// </summary>
        private string ParseTorrentStream(Stream input)
        {
            BufferedStream bstream = new BufferedStream(input);
            BinaryReader reader = new BinaryReader(bstream);
            StringBuilder stb = new StringBuilder();

            bool fin = true;

            try
            {
                while (fin == true)
                {
                    stb.Append(reader.ReadByte().ToString("X2"));
                }
            }
            catch (EndOfStreamException)
            {
                fin = false;
            }
            catch (Exception e)
            {
                throw new TorrentException(e.Message);
            }

            // Closing the reader also closes the BufferedStream and the response stream under it.
            reader.Close();

            return stb.ToString();
        }

        /// <summary>
        /// Action codes: 0 starts, 1 stops, 2 deletes, 4 refreshes, and 3 or any other code does
        /// nothing. The target ID goes with the queued job, so each job acts on its own download.
        /// </summary>
        private void main_ActionEvent(int action, string objectID)
        {
            switch (action)
            {
                case 0:
                    ThreadPool.QueueUserWorkItem(new WaitCallback(Start), objectID);
                    return;
                
                case 1:
                    ThreadPool.QueueUserWorkItem(new WaitCallback(Stop), objectID);
                    return;

                case 2:
                    ThreadPool.QueueUserWorkItem(new WaitCallback(Delete), objectID);
                    return;

                case 3:
                    return;

                // Refresh has no target, so RefreshDownloads gets a null state.
                case 4:
                    ThreadPool.QueueUserWorkItem(new WaitCallback(RefreshDownloads));
                    return;

                default:
                    return;
            }
        }
    }
}
