// Stand-in for Internet Explorer's automation interop (SHDocVw), which no package registry serves
// and which can't run here. InternetExplorerClass keeps the sinks advised on its DWebBrowserEvents2
// connection point, and Navigate2 raises on each of them what IE raises for a navigation:
// BeforeNavigate2 and then, unless that cancelled, FileDownload.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SHDocVw
{
	/// <summary>
	/// The browser's event interface; only its GUID is used, to find the connection point.
	/// </summary>
	[Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface DWebBrowserEvents2
	{
	}

	public interface InternetExplorer
	{
		void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
	}

	public class InternetExplorerClass : InternetExplorer, UCOMIConnectionPointContainer
	{
		public const int DISPID_BEFORENAVIGATE2 = 250;
		public const int DISPID_FILEDOWNLOAD = 270;
		private readonly ConnectionPoint events;

		public InternetExplorerClass()
		{
			events = new ConnectionPoint(this, typeof(DWebBrowserEvents2).GUID);
		}

		/// <summary>
		/// Navigates to URL: every sink is told BeforeNavigate2, then FileDownload unless a sink
		/// cancelled. What a sink's FileDownload says of the download is printed.
		/// </summary>
		public virtual void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			object[] before = { this, URL, Flags, TargetFrameName, PostData, Headers, false };
			foreach(object sink in events.Sinks())
				events.Invoke(sink, DISPID_BEFORENAVIGATE2, before);
			if((bool)before[6])
			{
				Console.WriteLine("Navigate2 " + URL + ": cancelled");
				return;
			}
			foreach(object sink in events.Sinks())
			{
				object[] download = { false, false };
				events.Invoke(sink, DISPID_FILEDOWNLOAD, download);
				Console.WriteLine("FileDownload " + URL + ": " + ((bool)download[1] ? "taken by the sink" : "left to the browser"));
			}
		}

		public void FindConnectionPoint(ref Guid riid, out UCOMIConnectionPoint ppCP)
		{
			if(riid != events.Iid)
				throw new COMException("No connection point for " + riid, unchecked((int)0x80040200));
			ppCP = events;
		}

		public void EnumConnectionPoints(out UCOMIEnumConnectionPoints ppEnum)
		{
			throw new NotImplementedException();
		}
	}

	/// <summary>
	/// Keeps the advised sinks under their cookies and calls them as IDispatch would: through the
	/// sink's interface whose GUID is the connection's, by the DispId of its methods.
	/// </summary>
	internal class ConnectionPoint : UCOMIConnectionPoint
	{
		public readonly Guid Iid;
		private readonly UCOMIConnectionPointContainer container;
		private readonly Dictionary<int, object> sinks = new Dictionary<int, object>();
		private int lastCookie = 0;

		public ConnectionPoint(UCOMIConnectionPointContainer container, Guid iid)
		{
			this.container = container;
			Iid = iid;
		}

		public object[] Sinks()
		{
			lock(sinks)
				return new List<object>(sinks.Values).ToArray();
		}

		public void Invoke(object sink, int dispId, object[] args)
		{
			foreach(Type face in sink.GetType().GetInterfaces())
			{
				if(face.GUID != Iid)
					continue;
				foreach(MethodInfo method in face.GetMethods())
				{
					DispIdAttribute id = (DispIdAttribute)Attribute.GetCustomAttribute(method, typeof(DispIdAttribute));
					if(id != null && id.Value == dispId)
					{
						// A sink's failure goes back to the browser as an HRESULT, which IE ignores.
						try { method.Invoke(sink, args); }
						catch(TargetInvocationException x) { Console.WriteLine(method.Name + " failed: " + x.InnerException.Message); }
						return;
					}
				}
			}
		}

		public void Advise(object pUnkSink, out int pdwCookie)
		{
			lock(sinks)
			{
				pdwCookie = ++lastCookie;
				sinks.Add(pdwCookie, pUnkSink);
			}
		}

		public void Unadvise(int dwCookie)
		{
			lock(sinks)
				if(!sinks.Remove(dwCookie))
					throw new COMException("No connection for cookie " + dwCookie, unchecked((int)0x80040200));
		}

		public void GetConnectionInterface(out Guid pIID)
		{
			pIID = Iid;
		}

		public void GetConnectionPointContainer(out UCOMIConnectionPointContainer ppCPC)
		{
			ppCPC = container;
		}

		public void EnumConnections(out UCOMIEnumConnections ppEnum)
		{
			throw new NotImplementedException();
		}
	}
}
