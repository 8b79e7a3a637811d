using System;
using System.Runtime.InteropServices;
namespace CustomBandObjectLib
{
    /// <summary>
    /// Defines the events that should be handled by
    /// the handlers.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch),
    Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D")]
    public interface IMyWebBrowserEvents
    {

        /// <summary>
        /// Defines the event handler's signature for
        /// the FileDownload event
        /// </summary>
        [DispId(270)]
        void FileDownload(bool ActiveDocument, ref bool Cancel);

        /// <summary>
        /// Defines the event handler's signature for
        /// the BeforeNavigate2 event
        /// </summary>   
        [DispId(250)]
        void BeforeNavigate2(
            object pDisp,
            ref object URL,
            ref object Flags,
            ref object TargetFrameName,
            ref object PostData,
            ref object Headers,
            ref bool Cancel);

        /// <summary>
        /// Defines the event handler's signature for
        /// the NavigateComplete2 event
        /// </summary>
        [DispId(252)]
        void NavigateComplete2(object pDisp, ref object URL);


        /// <summary>
        /// Defines the event handler's signature for
        /// the DocumentComplete event
        /// </summary>
        [DispId(259)]
        void DocumentComplete(object pDisp, ref object URL);
    }

    #region Log
    /// <summary>
    /// Signature for handlers that receive log messages. The sender is the raising object and
    /// LogEventArgs carries the message; that type's members are defined elsewhere.
    /// </summary>
    public delegate void LogEventHandler(object sender, LogEventArgs e);



    #endregion

    /// <summary>
    /// Signature for handlers notified of special file downloads, separate from the FileDownload
    /// COM event, whose Cancel and Load flags are passed by reference.
    /// </summary>
    public delegate void SpecialFileDownloadEventHandler(object sender, SpecialFileDownloadEventArgs e);

}
