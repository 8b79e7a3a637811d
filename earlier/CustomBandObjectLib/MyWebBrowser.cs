using System;
using System.Runtime.InteropServices;

using SHDocVw;
using CustomBandObjectLib;

namespace CustomBandObjectLib
{
    /// <summary>
    /// Custom Connectionpoint helper class
    /// </summary>
    public class ConnectionPointHelperClass
    {
        /// <summary>
        /// Tracks one connection point; m_Count makes Advise and Unadvise reference-counted.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIConnectionPoint m_ConnectionPoint = null;
        private int m_Cookie = 0;
        private int m_Count = 0;
        private System.Guid m_IID = System.Guid.Empty;

        /// <summary>
        /// Method of the ConnectionPointHelperClass
        /// </summary>
        ///<param name="i_IID"> IID of the event interface to connect to</param>
        public ConnectionPointHelperClass(ref System.Guid i_IID)
        {
            this.m_IID = i_IID;
        }

        /// <summary>
        /// Sink the events we want. 
        /// </summary>
        ///<param name="i_Source"> Object that exposes Automation interfaces that are implemented by this type</param>
        ///<param name="i_Sink"> Object that receives the events</param> 
        public void Advise(ref object i_Source, ref object i_Sink)
        {
            System.Runtime.InteropServices.UCOMIConnectionPointContainer l_ConnectionPointContainer;

            // Only the first Advise connects; later calls only raise the count, so the first sink
            // stays attached.
            if ((this.m_Count = this.m_Count + 1) == 1)
            {
                l_ConnectionPointContainer =
                    (System.Runtime.InteropServices.UCOMIConnectionPointContainer)i_Source;
                l_ConnectionPointContainer.FindConnectionPoint(ref this.m_IID,
                    out this.m_ConnectionPoint);

                // The cookie returned here is the one needed to disconnect in Unadvise.
                this.m_ConnectionPoint.Advise(i_Sink, out this.m_Cookie);

            }

        }

        /// <summary>
        /// Unadvise the connection point..
        /// </summary>
        public void Unadvise()
        {
            // Only disconnects when the count drops back to zero, and calling it with no prior
            // Advise leaves m_ConnectionPoint null.
            if ((this.m_Count = this.m_Count - 1) == 0)
            {
                this.m_ConnectionPoint.Unadvise(this.m_Cookie);
                this.m_Cookie = 0;
                // Releases the COM reference here instead of waiting for the garbage collector.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(
                this.m_ConnectionPoint);
                this.m_ConnectionPoint = null;
            }
        }

    }

    /// <summary>
    /// An Internet Explorer instance that hooks its own DWebBrowserEvents2 events to a new IEEvents
    /// sink on construction.
    /// </summary>
    public class MyWebBrowser : InternetExplorerClass
    {
        public object Source;
        public object Sink;
        ConnectionPointHelperClass pnt;

        bool _advised = false;

        /// <summary>
        /// MyWebBrowser class contructor method
        /// </summary>
        public MyWebBrowser()
        {
            Advise();
        }

        /// <summary>
        /// Advise the connection points... 
        /// </summary>
        public void Advise()
        {
            // The IID of DWebBrowserEvents2 picks which connection point of the browser receives
            // the sink.
            Guid iidSink = typeof(SHDocVw.DWebBrowserEvents2).GUID;
            pnt = new ConnectionPointHelperClass(ref iidSink);
            this.Source = this;
            // Every Advise call creates a fresh helper and a fresh sink, so calling it twice
            // without Unadvise leaves the first connection unreachable.
            this.Sink = new IEEvents();
            pnt.Advise(ref this.Source, ref this.Sink);
            this._advised = true; 
        }

        /// <summary>
        /// UnAdvise the connection point
        /// </summary>
        public void Unadvise()
        {
            pnt.Unadvise();
            this._advised = false; 
        }

        /// <summary>
        /// Check if the current connection point is adived or not
        /// </summary>
        /// <returns> return true if advised and false otherwise</returns>
        public bool IsAdvised()
        {
            return this._advised;
        }
    }

    /// <summary>
    /// Needed for the delegate handler so it can pass the url with the event dispatch.
    /// </summary>
    public class SpecialFileDownloadEventArgs
    {
        protected string url;

        public SpecialFileDownloadEventArgs(string url)
        {
            this.url = url;
        }

        public string Url
        {
            get
            {
                return this.url;
            }
        }
    }
}
