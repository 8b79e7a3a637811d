/*
 * Turns the comma-separated favorites string from the registry into Favorite records of four
 * fields each (cookie flag, download flag, host, triggers) and answers per-host questions about
 * them. The constructor loads the list once; calling LoadFavorites again replaces it. Each lookup
 * scans the entries in order and returns the first one whose Url equals the given string, or false
 * or null when no entry matches.
 */
using System;

namespace CustomBandObjectLib
{
    public class Favorite
    {
        private bool cookie;
        private bool dwnLoad;       
        private string URL;
        private string trigger;

        public Favorite(string cookie, string dwnLoad, string URL, string trigger)
        {
            // Only the exact text "1" sets a flag; "0", "true" or any other text gives false.
            if (cookie == "1")
            {
                this.Cookie = true;
            }
            else
            {
                this.Cookie = false;
            }

            if (dwnLoad == "1")
            {
                this.DownLoad = true;
            }
            else
            {
                this.DownLoad = false;
            }

            this.Url = URL;
            this.Trigger = trigger;
        }

        public bool Cookie
        {
            get { return cookie; }
            set { cookie = value; }
        }
        public bool DownLoad
        {
            get { return dwnLoad; }
            set { dwnLoad = value; }
        }
        public string Url
        {
            get { return URL; }
            set { URL = value; }
        }
        public string Trigger
        {
            get { return trigger; }
            set { trigger = value; }
        }
    }

    public class FavoritesHandler
    {

        object[] aFavorites;
        RegistryHandler Reg;

        public FavoritesHandler(RegistryHandler Reg)
        {

            this.Reg = Reg;
            LoadFavorites();

        }

        public void LoadFavorites()
        {

            char[] arSeparator = { ',' };

            string strFavorites = Reg.GetFavorites();

            string[] arFavs = strFavorites.Split(arSeparator);

            // Integer division drops leftover fields: "1,0,a.com,x,y" splits into five parts and
            // gives one favorite, and an empty registry string splits into one empty part and
            // gives zero favorites.
            aFavorites = new System.Object[arFavs.Length / 4];

            for (int i = 0; i < (arFavs.Length / 4); i++)
            {

                aFavorites[i] = new Favorite(arFavs[i * 4], arFavs[i * 4 + 1], arFavs[i * 4 + 2], arFavs[i * 4 + 3]);

            }

        }

        public bool GetFavoriteCookie(string url)
        {

            foreach (Favorite fav in aFavorites)
            {

                // This is an exact, case-sensitive string comparison, so with duplicate hosts only
                // the first entry is ever seen.
                if (fav.Url == url)
                {
                    return fav.Cookie;
                }

            }

            return false;

        }



        public bool GetFavoriteDownLoad(string url)
        {

            foreach (Favorite fav in aFavorites)
            {
                if (fav.Url == url)
                {
                    return fav.DownLoad;
                }
            }

            return false;
        }

        /// <summary>
        /// The returned Url always equals the argument, so this only tells whether the host is
        /// listed.
        /// </summary>
        public string GetFavoriteUrl(string url)
        {

            foreach (Favorite fav in aFavorites)
            {

                if (fav.Url == url)
                {
                    return fav.Url;
                }

            }

            return null;

        }

        /// <summary>
        /// Null means no entry for the host; a listed host with an empty trigger field returns "",
        /// which BuildRegExString turns into an empty pattern.
        /// </summary>
        public string GetFavoriteTrigger(string url)
        {
            foreach (Favorite fav in aFavorites)
            {

                if (fav.Url == url)
                {
                    return fav.Trigger;
                }

            }

            return null;

        }

    }
}
