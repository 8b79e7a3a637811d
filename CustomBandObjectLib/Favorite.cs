/*
 * One favorites entry: a URL string, a trigger string and two flags. The constructor takes all
 * four as strings and sets a flag only when its value is exactly "1"; any other value, including
 * null, leaves the flag false.
 */
namespace CustomBandObjectLib
{
	/// <summary>
	/// Summary description for Favorite.
	/// </summary>
	public class Favorite
	{
		private bool	cookie;
		private bool dwnLoad;
		private string URL, trigger;

		public Favorite(
			string cookie,
			string dwnLoad,
			string URL,
			string trigger
			)
		{
			if(cookie=="1")
				Cookie = true;
			else
				Cookie = false;
			if(dwnLoad=="1")
				DownLoad = true;
			else
				DownLoad = false;
			Url = URL;
			Trigger = trigger;
		}

		public bool  Cookie
		{
			get { return cookie;}
			set { cookie = value; }
		}
		public bool  DownLoad
		{
			get { return dwnLoad;}
			set { dwnLoad = value; }
		}
		public string  Url
		{
			get { return URL;}
			set { URL = value; }
		}
		public string  Trigger
		{
			get { return trigger;}
			set { trigger = value; }
		}
	}
}
