using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using BandObjectLib;
using SHDocVw;


namespace CustomBandObjectLib
{
    public abstract class ExplorerGUIDs
    {
        public static readonly Guid IID_IWebBrowserApp = new Guid("{0002DF05-0000-0000-C000-000000000046}");
        public static readonly Guid IID_IUnknown = new Guid("{00000000-0000-0000-C000-000000000046}");
    }


    /// <summary>
    /// IE hosts the toolbar band. It relays browser downloads and UI actions to PostThread, and
    /// relays list updates back to the UI.
    /// </summary>
    public class CustomBandObject : BandObject
    {
        public MyWebBrowser IE;
        public PostThread Post;
        public Common oCommon;
        public event XmlChangeDelegate XmlChangeEvent;
        public event ActionDelegate ActionEvent;
        public event SpecialFileDownloadDelegate SpecialFileDownloadEvent;
        private Color _backColor;

        public CustomBandObject()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Name = "BandObject";
        }

        [Browsable(true), DefaultValue("")]
        public override System.Drawing.Color BackColor
        {
            get
            {
                return _backColor;
            }
            set
            {
                _backColor = value;
            }
        }
 
        public override void ShowDW(bool fShow)
        {
            if (fShow)
            {
                // A single PostThread is created per show. Hiding discards it, and showing again
                // builds a new one that polls on a new thread.
                if (Post == null)
                {
                    Show();

                    if (IE.IsAdvised() == false)
                    {
                        IE.Advise();
                    }

                    // IE must be advised first, because the sink is what raises the download
                    // event.
                    ((IEEvents)IE.Sink).SpecialFileDownLoadEvent += new IEEvents.SpecialFileDownloadDelegate(this.BandObject_SpecialFileDownLoadEvent);
                    Post = new PostThread(this, oCommon);
                    Post.XmlChangeEvent += new PostThread.XmlChangeDelegate(this.post_XmlChangeEvent);
                }
            }
            else
            {
                Hide();
                IE.Unadvise();
                // The old PostThread leaves ActionEvent and SpecialFileDownloadEvent and stops
                // polling, so showing again leaves only the new one's handlers.
                if (Post != null)
                {
                    Post.Detach();
                }
                Post = null;
            }
        }

        public override void CloseDW(uint dwReserved)
        {
            Dispose(true);

            IE.Unadvise();
            // Shuts down the shared pool before Common is dropped. CloseDW is the final call, so
            // Common is not used afterwards.
            oCommon.Pool.Shutdown();
            oCommon = null;
        }

        protected override void OnExplorerAttached(EventArgs ea)
        {
            // Common has to exist before the base attach and before ShowDW, which passes it to
            // PostThread.
            oCommon = new Common();

            base.OnExplorerAttached(ea);
        }

        private void BandObject_SpecialFileDownLoadEvent(SpecialFileDownloadEventArgs e)
        {
            // scrap SpecialFileDownLoadEvent and make own delegate 
            SpecialFileDownloadEvent(e.Url);
        }

        private void post_XmlChangeEvent(string xml)
        {
            // direct flow from PostThread > CustomBandObject
            XmlChangeEvent(xml);
        }

        public void Action(int action, string objectID)
        {
            ActionEvent(action, objectID);
        }

        /// <summary>
        /// Navigate2 takes every argument by ref, so each optional argument needs its own null
        /// variable.
        /// </summary>
        public void DoNavigate(object URL)
        {
            Object flags = null;
            Object targetFrameName = null;
            Object postData = null;
            Object headers = null;

            IE.Navigate2(ref URL, ref flags, ref targetFrameName, ref postData, ref headers);
        }

        // (de)register BHO and Band Object
        [ComRegisterFunction]
        public static void Register(Type t)
        {
            // get CLSID as string and create CLSID key
            RegistryKey regKey = Registry.ClassesRoot;
            string clsid = t.GUID.ToString("B");
            RegistryKey clsidKey = regKey.CreateSubKey("CLSID\\" + clsid);

            // add subkey to mark us as a Band Object
            RegistryKey impCats = clsidKey.CreateSubKey("Implemented Categories");


            // set toolbar default styles
            BandObjectAttribute[] attrs =
                (BandObjectAttribute[])t.GetCustomAttributes(
                typeof(BandObjectAttribute), false);

            string Name = t.Name;
            string HelpText = t.Name;
            BandObjectStyle Styles = 0;

            if (attrs.Length == 1)
            {
                if (attrs[0].Name != null)
                    Name = attrs[0].Name;

                if (attrs[0].HelpText != null)
                    HelpText = attrs[0].HelpText;

                Styles = attrs[0].Style;
            }

            clsidKey.SetValue(null, Name);
            clsidKey.SetValue("MenuText", Name);
            clsidKey.SetValue("HelpText", HelpText);

            // If BandObjectStyle.Horizontal is included in the style, add a subkey to the
            // Implemented Categories key to reflect support for CATID_CommBand
            if ((Styles & BandObjectStyle.Horizontal) != 0)
            {
                // String value of CATID_CommBand is {00021494-0000-0000-C000-000000000046}
                impCats.CreateSubKey("{00021494-0000-0000-C000-000000000046}").Close();
            }

            impCats.Close();
            clsidKey.Close();
        }

        [ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            // get CLSID as string
            RegistryKey regKey = Registry.ClassesRoot;
            string clsid = t.GUID.ToString("B");

            // remove button from IE explorer
            BandObjectAttribute[] attrs =
                (BandObjectAttribute[])t.GetCustomAttributes(
                typeof(BandObjectAttribute), false);

            BandObjectStyle Styles = 0;

            if (attrs.Length == 1)
                Styles = attrs[0].Style;

            // Only explorer-toolbar styles had a Toolbar registry value to remove.
            if ((Styles & BandObjectStyle.ExplorerToolbar) != 0)
            {
                RegistryKey explorerKey = Registry.LocalMachine.CreateSubKey(
                    "SOFTWARE\\Microsoft\\Internet Explorer\\Toolbar");

                // delete value with CLSID as string, no exception if it doesn't exist
                explorerKey.DeleteValue(clsid, false);
                explorerKey.Close();
            }

            // delete CLSID settings tree (nuke recursively)
            RegistryKey clsidKey = regKey.CreateSubKey("CLSID");
            // No exception if the CLSID key is absent, for example on a second unregister.
            clsidKey.DeleteSubKeyTree(clsid, false);
            clsidKey.Close();
        }

        public delegate void XmlChangeDelegate(string xml);
        public delegate void ActionDelegate(int action, string objectID);
        public delegate void SpecialFileDownLoadEventHandler(SpecialFileDownloadEventArgs e);
        public delegate void SpecialFileDownloadDelegate(string url);
    }
}
