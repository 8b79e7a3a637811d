using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using CustomBandObjectLib;
using BandObjectLib;
using System.Windows.Forms;
using SHDocVw;

namespace CustomBandObjectLib
{
	/// <summary>
	/// These IIDs are used to ask the site's service provider for the hosting browser.
	/// </summary>
	public abstract class ExplorerGUIDs
	{
		public static readonly Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
		public static readonly Guid IID_IUnknown = new Guid("{00000000-0000-0000-C000-000000000046}");
	}

	public class CustomBandObject : BandObjectLib.BandObject
	{
		#region Vars
		public MyWebBrowser IE;
		public PostThread Post;
		public Common oCommon;
		private System.Drawing.Color _backColor;
		#endregion

		#region Events & Delegates
		public delegate void XmlChangeDelegate(string xml);
		public event XmlChangeDelegate XmlChangeEvent;

		public delegate void ActionDelegate(int action, string objectID);
		public event ActionDelegate ActionEvent;

		public delegate void SpecialFileDownLoadEventHandler(SpecialFileDownloadEventArgs e);
		public delegate void SpecialFileDownloadDelegate(string url);
		public event SpecialFileDownloadDelegate SpecialFileDownloadEvent;
		#endregion

		#region Constructor and Init
		public CustomBandObject() 
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.BackColor = System.Drawing.SystemColors.Control;
			// 
			// BandObject
			// 
			this.Name = "BandObject";
		}
		#endregion

		#region Properties and Overrides
		[BrowsableAttribute(true), DefaultValueAttribute("")]
		public override System.Drawing.Color BackColor
		{
			get
			{
				return this._backColor;
			}
			set
			{
				this._backColor = value;
			}
		}

		/// <summary>
		/// A non-null Post doubles as the "already shown" flag, so repeated shows do nothing.
		/// Hiding detaches and clears it, and the next show creates a new PostThread.
		/// </summary>
		public override void ShowDW(bool fShow)
		{
			if(fShow)
			{
				if(this.Post == null)
				{
					base.Show();
					if(!IE.IsAdvised())
						IE.Advise();
					((IEEvents)IE.Sink).SpecialFileDownLoadEvent +=new IEEvents.SpecialFileDownloadDelegate(BandObject_SpecialFileDownLoadEvent);
					Post = new PostThread(this, this.oCommon);
					Post.XmlChangeEvent += new PostThread.XmlChangeDelegate(post_XmlChangeEvent);
				}
			}
			else
			{
				base.Hide();
				IE.Unadvise();
				if(Post != null)
					Post.Detach();
				Post = null;
			}
		}

		/// <summary>
		/// The pool is shut down before oCommon is dropped, because the pool is reached through it.
		/// </summary>
		public override void CloseDW(uint dwReserved)
		{
			this.Dispose(true);
			IE.Unadvise();
			this.oCommon.Pool.Shutdown();
			this.oCommon = null;
		}

		/// <summary>
		/// The previous site and browser are released first. A null site only detaches.
		/// </summary>
		public override void SetSite(object pUnkSite)
		{
			if(this.BandObjectSite != null)
				Marshal.ReleaseComObject(this.BandObjectSite);

			if(Explorer != null)
			{
				Marshal.ReleaseComObject(Explorer);
				Explorer = null;
			}

			this.BandObjectSite = (IInputObjectSite)pUnkSite;

			if(this.BandObjectSite != null)
			{
				_IServiceProvider sp = this.BandObjectSite as _IServiceProvider;

				Guid guidExplorer = ExplorerGUIDs.IID_IWebBrowserApp;
				Guid guidUnknown = ExplorerGUIDs.IID_IUnknown;

				try
				{
					Object objBrowser;
					sp.QueryService(ref guidExplorer, ref guidUnknown, out objBrowser);
					// If the service query throws a COMException, IE stays unset and
					// OnExplorerAttached is never called, so oCommon is not created.
					this.IE = (MyWebBrowser) Marshal.CreateWrapperOfType(objBrowser as InternetExplorer, typeof(MyWebBrowser));
					this.OnExplorerAttached(EventArgs.Empty);
				}
				catch(COMException) {}
			}
		}

		protected override void OnExplorerAttached(EventArgs ea)
		{
			// oCommon exists before the base class raises its attach notification.
			this.oCommon = new Common();
			base.OnExplorerAttached(ea);
		}

		private void BandObject_SpecialFileDownLoadEvent(SpecialFileDownloadEventArgs e)
		{
			// SpecialFileDownloadEvent needs a handler attached before any download is caught. The
			// same holds for XmlChangeEvent and ActionEvent below.
			SpecialFileDownloadEvent(e.Url);
		}

		private void post_XmlChangeEvent(string xml)
		{
			this.XmlChangeEvent(xml);
		}

		public void Action(int action, string objectID)
		{
			this.ActionEvent(action, objectID);
		}
		#endregion

		#region Navigate
		/// <summary>
		/// Navigate2 takes every argument by ref. Null flags, frame, post data and headers give a
		/// plain navigation.
		/// </summary>
		public void DoNavigate(object URL)
		{
			object flags = null;
			object targetFrameName = null;
			object postData = null;
			object headers = null;
			this.IE.Navigate2(ref URL, ref flags, ref targetFrameName, ref postData, ref headers);
		}

		#endregion

		#region COM Registration/Unregistration
		/// <summary>
		/// Name, menu text and help text fall back to the type name when no BandObjectAttribute is
		/// present.
		/// </summary>
		[ComRegisterFunction]
		public static void Register(Type t)
		{
			// Get the System.Guid of the class.
			Guid clsid = t.GUID;

			// Format the GUID as a string, surrounded by curly braces.
			string bandGuid = clsid.ToString("B");

			// Create the BandObject key.
			RegistryKey rk = Registry.ClassesRoot.CreateSubKey("CLSID\\" + bandGuid);

			// Create the Implemented Categories subkey.
			RegistryKey catKey = rk.CreateSubKey("Implemented Categories");

			// Get any custom data attached to the BandObjectAttribute.
			BandObjectAttribute[] boa = (BandObjectAttribute[]) t.GetCustomAttributes(typeof(BandObjectAttribute), false);
			String bandObjectName = t.Name;
			String bandObjectHelpText = t.Name;
			BandObjectStyle bandObjectStyle = 0;

			if( boa.Length == 1 ) 
			{
				// The programmer supplied a BandObjectAttribute, so pull the data out of it.
				if( boa[0].Name != null )
					bandObjectName = boa[0].Name;
				if( boa[0].HelpText != null )
					bandObjectHelpText = boa[0].HelpText;
				bandObjectStyle = boa[0].Style;
			}

			rk.SetValue(null , bandObjectName);
			rk.SetValue("MenuText" , bandObjectName);
			rk.SetValue("HelpText" , bandObjectHelpText);

			// Register Internet Explorer toolbar category.
			if( ( bandObjectStyle & BandObjectStyle.InternetToolbar ) != 0 )
				catKey.CreateSubKey("{00021494-0000-0000-C000-000000000046}").Close();
			catKey.Close();
			rk.Close();
		}

		/// <summary>
		/// A class key that is already gone is left as it is.
		/// </summary>
		[ComUnregisterFunction]
		public static void Unregister(Type t)
		{
			// Get the System.Guid of the class.
			Guid clsid = t.GUID;

			// Format the GUID as a string, surrounded by curly braces.
			string bandGuid = clsid.ToString("B");

			// Get any custom data attached to the BandObjectAttribute.
			BandObjectAttribute[] boa = (BandObjectAttribute[]) t.GetCustomAttributes(typeof(BandObjectAttribute), false);
			BandObjectStyle bandObjectStyle = 0;

			if( boa.Length == 1 )
				// The programmer supplied a BandObjectAttribute, so pull the data out of it.
				bandObjectStyle = boa[0].Style;
        
			// If this is an Explorer Bar, remove the key that tells Windows to load up a BandObject as an explorer bar.
			// The reason we don't want to always remove this key is because some BandObject's which can be used as an explorer bar
			// may also be used in some other way.  This key tells Windows that it is OK to automatically run the code in our
			// DLL on start-up so we should make sure that the project really is an explorer bar before removing the key.
			if( ( bandObjectStyle & BandObjectStyle.ExplorerToolbar ) != 0 )
			{
				RegistryKey ieToolbarKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Toolbar");
				ieToolbarKey.DeleteValue(bandGuid, false);
				ieToolbarKey.Close();
			}

			using(RegistryKey clsidKey = Registry.ClassesRoot.CreateSubKey("CLSID"))
				clsidKey.DeleteSubKeyTree(bandGuid, false);
		}
		#endregion
	}
}
