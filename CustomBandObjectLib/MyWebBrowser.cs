/*
 * An Internet Explorer object that subscribes a fresh IEEvents sink to its own DWebBrowserEvents2
 * events as soon as it is constructed. Each Advise call builds a new helper and a new sink, so
 * Unadvise detaches only the most recent one; IsAdvised reports the flag that both calls set.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using BandObjectLib;
using SHDocVw;

namespace CustomBandObjectLib
{
	/// <summary>
	/// Summary description for MyWebBrowser.
	/// </summary>
	public class MyWebBrowser: InternetExplorerClass
	{
		public  object Source, Sink;
		private ConnectionPointHelperClass pnt=null;
		private bool _advised=false;

		public MyWebBrowser()
		{
			Advise();
		}

		public void Advise()
		{
			Guid IID_DWebBrowserEvent2 = typeof(DWebBrowserEvents2).GUID;
			pnt =  new ConnectionPointHelperClass(ref IID_DWebBrowserEvent2);
			Source = this;
			Sink = new IEEvents();
			pnt.Advise(ref Source, ref Sink);
			_advised = true;
		}
		public void Unadvise()
		{
			pnt.Unadvise();
			_advised = false;
		}
		public bool IsAdvised()
		{
			return _advised;
		}
	}
}
