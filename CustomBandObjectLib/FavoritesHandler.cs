/*
 * Keeps the favorites read from the registry and answers lookups by exact string match on each
 * entry's Url; when several entries match, the first one wins.
 */
using System;

namespace CustomBandObjectLib
{
	/// <summary>
	/// Summary description for FavoritesHandler.
	/// </summary>
	public class FavoritesHandler
	{
		private Object[] aFavorites;
		private RegistryHandler Reg;
		public FavoritesHandler(RegistryHandler Reg)
		{
			this.Reg = Reg;
			LoadFavorites();
		}
		public void LoadFavorites()
		{
			string sFavorites = Reg.GetFavorites();
			// The stored value is a flat comma-separated list with four fields per entry: cookie
			// flag, download flag, URL and trigger. For example, "1,0,host,.torrent" gives one
			// entry. Fields left over past a multiple of four are ignored, and an empty value
			// gives no entries.
			string[] aLine = sFavorites.Split(',');
			aFavorites = new Object[aLine.Length / 4];
			for(int i=0; i<(aLine.Length / 4); i++)
				aFavorites[i] = new Favorite(aLine[i * 4], aLine[i * 4 + 1], aLine[i * 4 + 2], aLine[i * 4 + 3]);
		}

		public bool GetFavoriteCookie(string url)
		{
			foreach(Favorite FavoriteEntry in aFavorites)
				if(FavoriteEntry.Url == url)
					return FavoriteEntry.Cookie;
			return false;
		}

		public bool GetFavoriteDownLoad(string url)
		{
			foreach(Favorite FavoriteEntry in aFavorites)
				if(FavoriteEntry.Url == url)
					return FavoriteEntry.DownLoad;
			return false;
		}

		public string GetFavoriteUrl(string url)
		{
			foreach(Favorite FavoriteEntry in aFavorites)
				if(FavoriteEntry.Url == url)
					return FavoriteEntry.Url;
			return null;
		}

		public string GetFavoriteTrigger(string url)
		{
			foreach(Favorite FavoriteEntry in aFavorites)
				if(FavoriteEntry.Url == url)
					return FavoriteEntry.Trigger;
			return null;
		}
	}
}
