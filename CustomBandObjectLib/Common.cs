/*
 * Shared state for the browser-event code: a logger, registry access, a thread pool, a parser and
 * a favorites table that is loaded through the same registry object. A URL's host is looked up in
 * the favorites to get a trigger pattern and a cookie flag, and CheckLink uses both when it tests
 * whether a link serves a torrent.
 */
using System;
using System.Net;
using System.IO;
using Amib.Threading;

namespace CustomBandObjectLib
{
	/// <summary>
	/// Summary description for Common.
	/// </summary>
	public class Common
	{
		public Log Logger;
		public RegistryHandler Reg;
		public SmartThreadPool Pool;
		public ResponseParser Parser;
		public FavoritesHandler FavHandler;
		public string LocationURL;
		[System.Runtime.InteropServices.DllImport("wininet.dll", SetLastError=true, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		public static extern bool InternetGetCookie(
			string lpszUrlName,
			string lpszCookieName,
			System.Text.StringBuilder lpszCookieData,
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] ref int lpdwSize);
		private string searchString="";

		public Common()
		{
			Logger = new Log();
			Reg = new RegistryHandler();
			Pool = new SmartThreadPool();
			Parser = new ResponseParser();
			FavHandler = new FavoritesHandler(Reg);
		}

		/// <summary>
		/// Returns WinInet's cookies for the URI, or null when there are none or a call fails. If
		/// 256 characters are too few, the retry uses the size that the first call reported.
		/// </summary>
		public static CookieContainer GetUriCookieContainer(Uri uri)
		{
			CookieContainer cookies=null;
			// Определить требуется ли размер буфера
			int datasize = 256;
			System.Text.StringBuilder cookieData = new System.Text.StringBuilder(datasize);
			if (!InternetGetCookie(uri.ToString(), null, cookieData, ref datasize))
			{
				if (datasize < 0)
					return null;
				// Выделить достаточный буфер
				cookieData = new System.Text.StringBuilder(datasize);
				if (!InternetGetCookie(uri.ToString(),null, cookieData, ref datasize))
					return null;
			}
			if (cookieData.Length > 0)
			{
				cookies = new CookieContainer();
				// SetCookies splits on commas, so "a=1; b=2" becomes "a=1, b=2".
				cookies.SetCookies(uri, cookieData.ToString().Replace(';', ','));
			}
			return cookies;
		}
		/// <summary>
		/// Returns null when the host has no favorite.
		/// </summary>
		public string[] GetTriggersArray(Uri uri)
		{
			searchString = FavHandler.GetFavoriteTrigger(uri.Host);
			string[] triggers=null;
			if(searchString != null)
				triggers = searchString.Split(';');
			return triggers;
		}
		/// <summary>
		/// Turns the host's triggers into an alternation, each escaped as literal text. For
		/// example, ".torrent;.php" gives "\.torrent|\.php". Lookup errors are swallowed, and the
		/// result is then "".
		/// </summary>
		public string BuildRegExString(Uri uri)
		{
			string[] triggers=null;
			try
			{
				triggers = GetTriggersArray(uri);
			}
			catch
			{
			}
			System.Text.StringBuilder sRegEx= new System.Text.StringBuilder("");
			// An empty trigger string splits into one empty entry, and the result then stays "".
			if (triggers != null && triggers[0] != "")
				for (int i=0; i<triggers.Length ;i++)
					sRegEx.Append(System.Text.RegularExpressions.Regex.Escape(triggers[i])+"|");
			return sRegEx.ToString().TrimEnd('|');
		}

		/// <summary>
		/// Returns true when a response's Content-Type is application/x-bittorrent. A second
		/// request is made only when the first one doesn't match, and it carries cookies if the
		/// host's favorite asks for them. Request failures propagate to the caller.
		/// </summary>
		protected object CheckLink(object oURL)
		{
			string sURL = (string)oURL;
			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(sURL);
			// get the response headers; each response is closed, so its connection is free again
			using (WebResponse server_response = request.GetResponse())
				if (server_response.ContentType=="application/x-bittorrent")
					return true;
			request = (HttpWebRequest) WebRequest.Create(sURL);
			if (FavHandler.GetFavoriteCookie(new Uri(sURL).Host))
				request.CookieContainer = GetUriCookieContainer(new Uri(sURL));
			using (WebResponse server_response = request.GetResponse())
				if (server_response.ContentType=="application/x-bittorrent")
					return true;
			return false;
		}
	}
}
