/*
 * Reads and writes the toolbar's string settings under one key in HKEY_LOCAL_MACHINE. The
 * constructor creates the key with six empty values when it is missing, and each getter and setter
 * opens the key for that one call and closes it afterwards.
 */
using Microsoft.Win32;

namespace CustomBandObjectLib
{
	/// <summary>
	/// Summary description for RegistryHandler.
	/// </summary>
	public class RegistryHandler
	{
		public RegistryHandler()
		{
			CheckReg();
		}
		/// <summary>
		/// Opening the key for writing needs write access to HKEY_LOCAL_MACHINE. A key that already
		/// exists is left as it is, and values missing from it aren't added.
		/// </summary>
		private void CheckReg()
		{
			RegistryKey RKey = Registry.LocalMachine.OpenSubKey("Software\\TorrentBar", true);
			if(RKey==null){
				RKey = Registry.LocalMachine.CreateSubKey("Software\\TorrentBar");
				RKey.SetValue("Server","");
				RKey.SetValue("Port","");
				RKey.SetValue("Login","");
				RKey.SetValue("Password","");
				RKey.SetValue("Refresh","");
				RKey.SetValue("Favorites","");
			}
			RKey.Close();
		}
		public string GetServer()
		{
			// Each getter expects its value to exist, which CheckReg's empty defaults ensure for a
			// newly created key; the value is returned in its string form.
			using(RegistryKey RKey = Registry.LocalMachine.OpenSubKey("Software\\TorrentBar"))
				return RKey.GetValue("Server").ToString();
		}
		public string GetPort()
		{
			using(RegistryKey RKey = Registry.LocalMachine.OpenSubKey("Software\\TorrentBar"))
				return RKey.GetValue("Port").ToString();
		}
		public string GetLogin()
		{
			using(RegistryKey RKey = Registry.LocalMachine.OpenSubKey("Software\\TorrentBar"))
				return RKey.GetValue("Login").ToString();
		}
		public string GetPassword()
		{
			using(RegistryKey RKey = Registry.LocalMachine.OpenSubKey("Software\\TorrentBar"))
				return RKey.GetValue("Password").ToString();
		}
		public string GetRefresh()
		{
			using(RegistryKey RKey = Registry.LocalMachine.OpenSubKey("Software\\TorrentBar"))
				return RKey.GetValue("Refresh").ToString();
		}
		public string GetFavorites()
		{
			using(RegistryKey RKey = Registry.LocalMachine.OpenSubKey("Software\\TorrentBar"))
				return RKey.GetValue("Favorites").ToString();
		}
		/// <summary>
		/// Each setter writes a string value, creating it when absent, and needs write access to
		/// the key.
		/// </summary>
		public void SetServer(string server)
		{
			using(RegistryKey RKey = Registry.LocalMachine.OpenSubKey("Software\\TorrentBar", true))
				RKey.SetValue("Server", server);
		}
		public void SetPort(string port)
		{
			using(RegistryKey RKey = Registry.LocalMachine.OpenSubKey("Software\\TorrentBar", true))
				RKey.SetValue("Port", port);
		}
		public void SetLogin(string login)
		{
			using(RegistryKey RKey = Registry.LocalMachine.OpenSubKey("Software\\TorrentBar", true))
				RKey.SetValue("Login", login);
		}
		public void SetPassword(string password)
		{
			using(RegistryKey RKey = Registry.LocalMachine.OpenSubKey("Software\\TorrentBar", true))
				RKey.SetValue("Password", password);
		}
		public void SetRefresh(string refresh)
		{
			using(RegistryKey RKey = Registry.LocalMachine.OpenSubKey("Software\\TorrentBar", true))
				RKey.SetValue("Refresh", refresh);
		}
		public void SetFavorites(string favs)
		{
			using(RegistryKey RKey = Registry.LocalMachine.OpenSubKey("Software\\TorrentBar", true))
				RKey.SetValue("Favorites", favs);
		}
	}
}
