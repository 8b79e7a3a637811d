using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BandObjectLib
{
	/// <summary>
	/// The styles a band is registered with.
	/// </summary>
	[Flags]
	public enum BandObjectStyle : uint
	{
		Horizontal = 1,
		ExplorerToolbar = 2,
		InternetToolbar = 4
	}

	/// <summary>
	/// The site that the host hands the band in SetSite.
	/// </summary>
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352")]
	public interface IInputObjectSite
	{
	}

	/// <summary>
	/// The site's service provider, which hands out the hosting browser.
	/// </summary>
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
	public interface _IServiceProvider
	{
		void QueryService(ref Guid guid, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object Obj);
	}

	/// <summary>
	/// The base of a band: a UserControl that the host shows, closes and sites in its browser.
	/// </summary>
	public class BandObject : UserControl
	{
		/// <summary>
		/// The site the host handed in SetSite, and the browser that site serves.
		/// </summary>
		protected IInputObjectSite BandObjectSite;
		protected object Explorer;

		/// <summary>
		/// Raised once the band has its browser.
		/// </summary>
		public event EventHandler ExplorerAttached;

		public virtual void ShowDW(bool fShow)
		{
			if(fShow)
				Show();
			else
				Hide();
		}

		public virtual void CloseDW(uint dwReserved)
		{
			Dispose(true);
		}

		/// <summary>
		/// Keeps the site and asks its service provider for the browser. A COMException means
		/// there is no browser, and the band stays without one.
		/// </summary>
		public virtual void SetSite(object pUnkSite)
		{
			BandObjectSite = (IInputObjectSite)pUnkSite;
			Explorer = null;
			if(BandObjectSite == null)
				return;

			_IServiceProvider sp = (_IServiceProvider)BandObjectSite;
			Guid guidExplorer = ExplorerGUIDs.IID_IWebBrowserApp;
			Guid guidUnknown = ExplorerGUIDs.IID_IUnknown;
			try
			{
				object objBrowser;
				sp.QueryService(ref guidExplorer, ref guidUnknown, out objBrowser);
				Explorer = objBrowser;
				OnExplorerAttached(EventArgs.Empty);
			}
			catch(COMException) {}
		}

		protected virtual void OnExplorerAttached(EventArgs ea)
		{
			if(ExplorerAttached != null)
				ExplorerAttached(this, ea);
		}
	}
}
