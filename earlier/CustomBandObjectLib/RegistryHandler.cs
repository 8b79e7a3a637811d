/*
 * Keeps the toolbar settings as string values under Software\TorrentBar in HKEY_LOCAL_MACHINE. The
 * constructor makes sure the key exists, creating it with six empty values when missing, so the
 * getters later find every value they read. Favorites is the only value written back here.
 */
using Microsoft.Win32;

namespace CustomBandObjectLib
{
	/// <summary>
	/// Reads and writes the toolbar settings kept in the registry.
	/// </summary>
	public class RegistryHandler
	{

		public RegistryHandler()
		{
			CheckReg();
		}

		private void CheckReg() 
		{
			RegistryKey key;
			key = Registry.LocalMachine.OpenSubKey(@"Software\TorrentBar",true);
			// The values are written only when the whole key is new; an existing key is left
			// exactly as it is.
			if( key == null ) 
			{
				key = Registry.LocalMachine.CreateSubKey(@"Software\TorrentBar");
				key.SetValue("Server","");
				key.SetValue("Port","");
				key.SetValue("Login","");
				key.SetValue("Password","");
				key.SetValue("Refresh","");
				key.SetValue("Favorites","");

			}
			key.Close();
		}

		public string GetServer() 
		{
			// Each getter reopens the key read-only, closes it again and returns the stored string;
			// an empty string means the setting was never set.
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\TorrentBar"))
				return key.GetValue("Server").ToString();
		}

		public string GetPort() 
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\TorrentBar"))
				return key.GetValue("Port").ToString();
		}

		public string GetLogin() 
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\TorrentBar"))
				return key.GetValue("Login").ToString();
		}

		public string GetPassword() 
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\TorrentBar"))
				return key.GetValue("Password").ToString();
		}

		public string GetRefresh() 
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\TorrentBar"))
				return key.GetValue("Refresh").ToString();
		}

		public string GetFavorites()
		{
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\TorrentBar"))
				return key.GetValue("Favorites").ToString();
		}

		/// <summary>
		/// The whole favorites string is overwritten; a FavoritesHandler sees the change only after
		/// its LoadFavorites runs again.
		/// </summary>
		public void SetFavorites(string favs)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\TorrentBar",true))
				key.SetValue("Favorites", favs);
		}

	}
}
