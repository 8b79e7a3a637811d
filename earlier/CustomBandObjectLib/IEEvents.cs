using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Amib.Threading;
using SHDocVw;

namespace CustomBandObjectLib
{
    /// <summary>
    /// Class that manages IE events and custom event handlers.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("47557A79-00EB-45af-98B3-7F2FAB317BCA")]
    public class IEEvents : Common, IMyWebBrowserEvents
    {
        /// <summary>
        /// Declare a delegate event handler
        /// </summary>
        /// <param name="e"> Needed to pass the url to dispatch.</param>
        public delegate void SpecialFileDownloadDelegate(SpecialFileDownloadEventArgs e);

        /// <summary>
        /// Custom event that gets triggered when a torrent file download is detected
        /// </summary>
        public event SpecialFileDownloadDelegate SpecialFileDownLoadEvent;
        
        /// <summary>
        /// Copies of the last BeforeNavigate2 arguments, kept so FollowURL can navigate there again
        /// after a failed check.
        /// </summary>
        private object pDisp;
        private object URL;
        private object Flags;
        private object TargetFrameName;
        private object PostData;
        private object Headers;
        private bool Cancel;
       
        /// <summary>
        /// When false, the next FileDownload does no matching and only sets the flag back to true,
        /// so exactly one download event goes unexamined.
        /// </summary>
        bool checkNextDownload = true;

        /// <summary>
        /// Gets called when the browser encounters some type of torrent specific file
        /// i.e. .torrent file or a search.php?search=torrentType where downloads are allowed.
        /// </summary>
        /// <param name="ActiveDocument">Whether the browser would show the file itself</param>
        /// <param name="Cancel">Whether or not to cancel the browser's download of this file</param>
        public void FileDownload(bool ActiveDocument, ref bool Cancel)
        {
            if (checkNextDownload)
            {
                // URL is the address stored by the last BeforeNavigate2, so that event must fire
                // before this one.
                string torrentTypes = BuildRegExString(new Uri((string)URL));

                // The trigger must be followed by a query string with no dot in it, or by the end
                // of the URL.
                string myExpressionSearch = @"(?:" + torrentTypes + @")(?:\?[^.]*|\z)";
                // Matches ".torrent" only at the end of the URL or before a dot-free query, so
                // "x.torrent?id=5" matches and "x.torrent.html" does not.
                string myExpressionfile = @"(?:\.torrent)(?:\?[^.]*|\z)";


                Regex regSearch = new Regex(myExpressionSearch);
                Regex regFile = new Regex(myExpressionfile);

                // An empty trigger list yields the pattern "(?:)(?:...)", which matches almost any
                // URL, so the non-empty test is what keeps it from firing.
                if (regSearch.IsMatch((string)URL) && torrentTypes != "")
                {
                    Cancel = true;
                    // Site triggers need a network check first, so it runs off the browser thread
                    // and the event is raised later from FollowURL.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(FollowURL), URL);
                }
                else if (regFile.IsMatch((string)URL))
                {
                    Cancel = true;
                    // A direct ".torrent" link is taken on its name alone and raised at once with
                    // no content-type check.
                    SpecialFileDownLoadEvent(new SpecialFileDownloadEventArgs((string)URL));
                }
            }
            else
            {
                checkNextDownload = true;
            }
        }

        /// <summary>
        /// Ignore the IE documentcomplete event
        /// </summary>
        /// <param name="pDisp">Object that exposes Automation interfaces that are implemented by this type</param>
        /// <param name="URL">An object that contains the URL that has been completely loaded</param>
        public void DocumentComplete(object pDisp, ref object URL)
        {
        }

        #region CustomEvents

        public void NewWindow3(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
        {
        }

        public void NewWindow2(ref object ppDisp, ref bool Cancel)
        {
        }

        public void OnQuit()
        {
        }

        #endregion

        /// <summary>
        /// Only records the navigation arguments; it neither cancels nor changes the navigation.
        /// </summary>
        public void BeforeNavigate2(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel)
        {
            this.pDisp = pDisp;
            this.URL = URL;
            this.Flags = Flags;
            this.TargetFrameName = TargetFrameName;
            this.PostData = PostData;
            this.Headers = Headers;
            this.Cancel = Cancel;
        }

        /// <summary>
        /// Executes a WebRequest to determine if the trigger file is a .torrent
        /// based on Content-type; if it is, continue to call the CheckLink to
        /// be sure it is a real .torrent.
        /// </summary>
        /// <param name="sURL">URL of the file to check</param>
        private void FollowURL(object sURL)
        {

            bool bgood = false;

            // Queue the check link work item
            IWorkItemResult wir = Pool.QueueWorkItem(new WorkItemCallback(CheckLink), sURL);
            try
            {
                // GetResult blocks until CheckLink returns, and rethrows here if the web request
                // failed; a failed check leaves bgood false, as for a link that is no torrent.
                bgood = (Boolean) wir.GetResult();
            }
            catch { }

            if (bgood)
            {
                // Raised from a pool thread, so handlers that touch UI controls must marshal back
                // to the UI thread themselves.
                SpecialFileDownLoadEvent(new SpecialFileDownloadEventArgs((string)sURL));
            }
            else
            {       
                // The browser navigates to the link again. Clearing checkNextDownload makes its
                // FileDownload skip the matching, so the same link is not checked again in a loop.
                checkNextDownload = false;
                ((InternetExplorer)pDisp).Navigate2(ref URL, ref Flags, ref TargetFrameName, ref PostData, ref Headers);
            }

        }

        /// <summary>
        /// Ignore the IE NavigationComplete2 event
        /// </summary>
        /// <param name="pDisp">Object that exposes Automation interfaces that are implemented by this type</param>
        /// <param name="URL">An object that contains the URL that has been completely loaded</param>
        public void NavigateComplete2(object pDisp, ref object URL)
        {
        }

        /// <summary>
        /// Ignore the IE NavigateError event
        /// </summary>
        /// <param name="pDisp">Object that exposes Automation interfaces that are implemented by this type</param>
        /// <param name="URL">The URL being navigated to</param>
        /// <param name="TargetFrameName">The frame being navigated to (if null, the event isn't associated with navigating a frame)</param>
        /// <param name="StatusCode">The status code (contains an errocode prefixed with 0x8007)</param>
        /// <param name="Cancel">Whether or not to cancel the navigation</param>
        public void NavigateError(object pDisp, ref object URL, ref object TargetFrameName, ref object StatusCode, ref bool Cancel)
        {
        }

        /// <summary>
        /// Ignore the IE onvisible event
        /// </summary>
        /// <param name="Visible">Visible/Invisible state</param>
        public void OnVisible(bool Visible)
        {
        }

        /// <summary>
        /// Ignore the IE ontoolbar event
        /// </summary>
        /// <param name="ToolBar">ToolBar state</param>
        public void OnToolBar(bool ToolBar)
        {
        }

        /// <summary>
        /// Ignore the IE onmenubar event
        /// </summary>
        /// <param name="MenuBar">MenuBar state</param>
        public void OnMenuBar(bool MenuBar)
        {
        }

        /// <summary>
        /// Ignore the IE onstatusbar event
        /// </summary>
        /// <param name="StatusBar">StatusBar state</param>
        public void OnStatusBar(bool StatusBar)
        {
        }

        /// <summary>
        /// Ignore the IE onfullscreen event
        /// </summary>
        /// <param name="FullScreen">FullScreen state</param>
        public void OnFullScreen(bool FullScreen)
        {
        }

        /// <summary>
        /// Ignore the IE ontheatermode event
        /// </summary>
        /// <param name="TheaterMode">TheaterMode state</param>
        public void OnTheaterMode(bool TheaterMode)
        {
        }

        /// <summary>
        /// Ignore the IE clienttohostwindow event
        /// </summary>
        /// <param name="x">Client-to-host transformer X value</param>
        /// <param name="y">Client-to-host transformer Y value</param>
        public void ClientToHostWindow(ref int x, ref int y)
        {
        }

        /// <summary>
        /// Ignore the IE filedownload event
        /// </summary>
        /// <param name="Cancel">Whether or not to cancel the download of this file</param>
        public void FileDownload(ref bool Cancel)
        {
        }

        /// <summary>
        /// Ignore the IE printtemplateinstantiation event
        /// </summary>
        /// <param name="pDisp">Object that exposes Automation interfaces that are implemented by this type</param>
        public void PrintTemplateInstantiation(object pDisp)
        {
        }

        /// <summary>
        /// Ignore the IE printtemplateteardown event
        /// </summary>
        /// <param name="pDisp">Object that exposes Automation interfaces that are implemented by this type</param>
        public void PrintTemplateTeardown(object pDisp)
        {
        }

        /// <summary>
        /// Ignore the IE privacyimpactedstatechange event
        /// </summary>
        /// <param name="bImpacted">A flag set to VARIANT_TRUE if the privacy impacted state has changed</param>
        public void PrivacyImpactedStateChange(bool bImpacted)
        {
        }

        /// <summary>
        /// Ignore the IE securelockcon event
        /// </summary>
        /// <param name="SecureLockIcon">Zone secure lock icon</param>
        public void SetSecureLockIcon(int SecureLockIcon)
        {
        }

        /// <summary>
        /// Ignore the IE updatepagestatus event
        /// </summary>
        /// <param name="pDisp">Object that exposes Automation interfaces that are implemented by this type</param>
        /// <param name="nPage">page count</param>
        /// <param name="fDone">variable value indicating all pages loaded</param>
        public void UpdatePageStatus(object pDisp, ref object nPage, ref object fDone)
        {
        }

        /// <summary>
        /// Ignore the IE windowclosing event
        /// </summary>
        /// <param name="bIsChildWindow">The currently open window</param>
        /// <param name="bCancel">Whether or not to cancel the window being opened</param>
        public void WindowClosing(bool bIsChildWindow, ref bool bCancel)
        {
        }

        /// <summary>
        /// Ignore the IE windowsethight event
        /// </summary>
        /// <param name="Height">Height of window</param>
        public void WindowSetHeight(int Height)
        {
        }

        /// <summary>
        /// Ignore the IE windowsetwidth event
        /// </summary>
        /// <param name="Width">Width of window</param>
        public void WindowSetWidth(int Width)
        {
        }

        /// <summary>
        /// Ignore the IE windowsettop event
        /// </summary>
        /// <param name="Top">Top of window</param>
        public void WindowSetTop(int Top)
        {
        }

        /// <summary>
        /// Ignore the IE windowsetleft event
        /// </summary>
        /// <param name="Left">Left of window</param>
        public void WindowSetLeft(int Left)
        {
        }

        /// <summary>
        /// Ignore the IE windowsetresizable event
        /// </summary>
        /// <param name="bResizable">Resize state</param>
        public void WindowSetResizable(bool bResizable)
        {
        }

        /// <summary>
        /// Ignore the IE statustextchange event
        /// </summary>
        /// <param name="Text">Status text</param>
        public void StatusTextChange(string Text)
        {
        }

        /// <summary>
        /// Ignore the IE progresschange event
        /// </summary>
        /// <param name="Progress">Progress value</param>
        /// <param name="ProgressMax">Maximum value of progress</param>
        public void ProgressChange(Int32 Progress, Int32 ProgressMax)
        {
        }

        /// <summary>
        /// Ignore the IE commandstatechange event
        /// </summary>
        /// <param name="Command">Command identifier</param>
        /// <param name="Enable">Whether or not the command is enabled</param>
        public void CommandStateChange(Int32 Command, Boolean Enable)
        {
        }

        /// <summary>
        /// Ignore the IE downloadbegin event
        /// </summary>
        public void DownloadBegin()
        {
        }

        /// <summary>
        /// Ignore the IE downloadcomplete event
        /// </summary>
        public void DownloadComplete()
        {
        }

        /// <summary>
        /// Ignore the IE titlechange event
        /// </summary>
        /// <param name="Text">Title</param>
        public void TitleChange(string Text)
        {
        }

        /// <summary>
        /// Ignore the IE propertychange event
        /// </summary>
        /// <param name="szProperty">Name of the property</param>
        public void PropertyChange(string szProperty)
        {
        }
    }
}
