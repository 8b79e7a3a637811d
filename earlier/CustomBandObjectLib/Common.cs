using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net;
using System.Text;
using Amib.Threading;

namespace CustomBandObjectLib
{
    /// <summary>
    /// Class used to hold code that is accessed by more that one object in
    /// this namespace.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// One shared instance of each helper is created per Common object, so every IEEvents sink
        /// carries its own logger, registry handler, thread pool and favourites list.
        /// </summary>
        public Log Logger;
        public RegistryHandler Reg;
        public Amib.Threading.SmartThreadPool Pool;
        public ResponseParser Parser;
        public FavoritesHandler FavHandler;

        /// <summary>
        /// Holds the raw trigger list of the last host looked up; GetTriggersArray overwrites it on
        /// every call.
        /// </summary>
        string searchString = "";
        public string LocationURL;

        /// <summary>
        /// Constructor
        /// </summary>
		public Common()
		{
            Logger = new Log();
            Reg = new RegistryHandler();
            Pool = new SmartThreadPool();
            Parser = new ResponseParser();
            // FavoritesHandler reads the favourites from the registry in its constructor, so Reg
            // must be built before it.
            FavHandler = new FavoritesHandler(Reg);
		}

        /// <summary>
        /// Reads the cookies that the browser holds for the given URL.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetGetCookie(string lpszUrlName,
        string lpszCookieName,
        System.Text.StringBuilder lpszCookieData,
        [MarshalAs(UnmanagedType.U4)] ref int lpdwSize);

        /// <summary>
        /// Builds a CookieContainer from the browser cookies stored for the given uri.
        /// </summary>
        /// <param name="uri">The uri whose cookies are read</param>
        /// <returns>The filled container, or null if there are no cookies</returns>
        public static System.Net.CookieContainer GetUriCookieContainer(Uri uri)
        {
            System.Net.CookieContainer cookies = null;
            
            // Determine the size of the cookie
            int datasize = 256;
            StringBuilder cookieData = new StringBuilder(datasize);
            // The first call uses a 256-character buffer; when it is too small the call fails and
            // datasize comes back with the length it needs.
            if (!InternetGetCookie(uri.ToString(), null, cookieData, ref datasize))
            {
                // A negative size after the failed call means nothing can be retried, so the
                // method gives up with no container.
                if (datasize < 0)
                    return null;
                // Allocate stringbuilder large enough to hold the cookie
                cookieData = new StringBuilder(datasize);
                if (!InternetGetCookie(uri.ToString(), null, cookieData, ref datasize))
                    return null;
            }
            // An empty cookie string yields null rather than an empty container, so a request then
            // goes out with no cookies at all.
            if (cookieData.Length > 0)
            {
                cookies = new CookieContainer();
                // The browser returns cookies as "a=1; b=2", but SetCookies splits its header on
                // commas, so each ';' becomes ',' first.
                cookies.SetCookies(uri, cookieData.ToString().Replace(';', ','));
            }
            return cookies;
        }

        /// <summary>
        /// Returns null when no favourite matches the host, and an array holding one empty string
        /// when the favourite's trigger is empty.
        /// </summary>
        public string[] GetTriggersArray(Uri uri)
        {
            searchString = FavHandler.GetFavoriteTrigger(uri.Host);

            char[] splitter = { ';' };
            string[] triggers = null;
            if (searchString != null)
            {
                triggers = searchString.Split(splitter);
            }

            return triggers;
        }

        public string BuildRegExString(Uri uri)
        {
            string[] triggers = null;
            try
            {
                 // Any lookup failure is swallowed and treated as "no triggers", so the result is
                 // then an empty pattern.
                 triggers = GetTriggersArray(uri);
            }
            catch { }

            StringBuilder sb = new StringBuilder("");
            if (triggers != null)
            {
                // Only the first entry is tested for emptiness; an empty first entry means the
                // site has no triggers.
                if (triggers[0] != "")
                {
                    for (int counter = 0; counter < triggers.Length; counter++)
                    {
                        // Each trigger is escaped so it is matched literally; for example
                        // "download.php;get" becomes "download\.php|get" once the trailing '|' is
                        // trimmed.
                        sb.Append(System.Text.RegularExpressions.Regex.Escape(triggers[counter]) + "|");
                    }
                }
            }

            return sb.ToString().TrimEnd(new Char[] { '|' });
        }

        /// <summary>
        /// Executes a WebRequest (after getting the appropriate CookieContainer) to
        /// determine if the file is a valid .torrent; if it is then continue, otherwise
        /// ignore.
        /// </summary>
        /// <param name="oURL">URL of the file to check (.torrent)</param>
        protected object CheckLink(object oURL)
        {
            // Runs as a SmartThreadPool work item, so the URL arrives boxed as object and a bool
            // comes back boxed as object.
            string sURL = (string) oURL;

            // Testing for straight .torrent file without cookies
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sURL);
            // The first request sends no cookies, so sites that serve the file without a login are
            // recognised with a single round trip.
            WebResponse response = request.GetResponse();
            string contentType = response.ContentType;
            // Each response is closed once its type is read, so its connection is free again.
            response.Close();

            // The link counts as a torrent only by its Content-Type header, whatever the URL looks
            // like.
            if (contentType == "application/x-bittorrent")
            {
                return true;
            }
            else
            {
                // Check for Cookie
                request = (HttpWebRequest)WebRequest.Create(sURL);
                Uri urlLink = new Uri(sURL);
                // Cookies are added only for hosts whose favourite has the cookie flag set;
                // otherwise the second request repeats the first one unchanged.
                if (FavHandler.GetFavoriteCookie(urlLink.Host))
                {
                    request.CookieContainer = GetUriCookieContainer(urlLink);
                }

                response = request.GetResponse();
                contentType = response.ContentType;
                response.Close();

                if (contentType == "application/x-bittorrent")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
