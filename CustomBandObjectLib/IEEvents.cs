using System;
using System.Threading;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SHDocVw;
using Amib.Threading;

namespace CustomBandObjectLib
{
	/// <summary>
	/// Fixed COM identity of the sink class.
	/// </summary>
	[GuidAttribute("47557A79-00EB-45af-98B3-7F2FAB317BCA")]
	public class IEEvents: Common, IMyWebBrowserEvents
	{
		public delegate void SpecialFileDownloadDelegate(SpecialFileDownloadEventArgs e);
		//Событие для bandobject
		public event SpecialFileDownloadDelegate SpecialFileDownLoadEvent;
		/// <summary>
		/// Arguments of the last BeforeNavigate2, read later by FileDownload and FollowURL.
		/// </summary>
		private object pDisp, URL, Flags, TargetFrameName, PostData, Headers;
		private bool Cancel, checkNextDownload=true;

		public IEEvents(){}

		/// <summary>
		/// A false checkNextDownload lets exactly one download pass untouched and is then reset to true.
		/// </summary>
		public void FileDownload(bool ActiveDocument, ref bool Cancel)
		{
			if(checkNextDownload)
			{
				//Строим регулярное выражение на основе списка избранного
				string sRegEx = BuildRegExString(new Uri((string)URL));
				// A trigger followed by a query without dots, or by the end of the URL. Trigger
				// ".php" makes "(?:\.php)(?:\?[^.]*|\z)" match "get.php?id=5".
				string sRegExTrigger = "(?:"+sRegEx+")(?:\\?[^.]*|\\z)";
				string sRegExTorrent = @"(?:\.torrent)(?:\?[^.]*|\z)";
				//Если совпадение есть, то запустим получение данных из всех перенаправлений
				if(Regex.IsMatch((string)URL,sRegExTrigger) && sRegEx!="")
				{
					Cancel = true;
					// The network check runs off the browser's event thread.
					ThreadPool.QueueUserWorkItem(new WaitCallback(FollowURL),URL);
				}
				//Если совпадения нет, то обработаем как torrent-файл
				else if(Regex.IsMatch((string)URL,sRegExTorrent))
				{
					Cancel = true;
					// A handler must be attached before downloads arrive.
					SpecialFileDownLoadEvent(new SpecialFileDownloadEventArgs((string)URL));
				}
				else
					return;
			}
			else
				checkNextDownload = true;
		}

		public void DocumentComplete(object pDisp, ref object URL)
		{
		}

		public void NewWindow3(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
		{
		}

		public void NewWindow2(ref object ppDisp, ref bool Cancel)
		{
		}

		public void OnQuit()
		{
		}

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
		/// Runs on the .NET thread pool, queues CheckLink on the SmartThreadPool and blocks until
		/// its result.
		/// </summary>
		private void FollowURL(object sURL)
		{
			bool isTor=false;
			//Запускаем проверку URL параметром являющимся полученной строкой URL (sURL)
			//т.е. нашим URL
			IWorkItemResult wir = Pool.QueueWorkItem(new WorkItemCallback(CheckLink), sURL);
			//Ждем результата операции во вернувший функции
			// A check that fails, such as one that can't reach its host, counts as no torrent.
			try { isTor = (bool)wir.GetResult(); }
			catch {}

			//Если CheckLink==true, то запускаем событие DownLoad
			if(isTor)
			{
				SpecialFileDownLoadEvent(new SpecialFileDownloadEventArgs((string)sURL));
				return;
			}
			//Иначе браузер снова переходит по той же ссылке, и её FileDownload пропускается
			checkNextDownload = false;
			((InternetExplorer)pDisp).Navigate2(ref URL, ref Flags, ref TargetFrameName, ref PostData, ref Headers);
			return;
		}

		public void NavigateComplete2(object pDisp, ref object URL)
		{
		}
		public void NavigateError(object pDisp, ref object URL, ref object TargetFrameName, ref object StatusCode, ref bool Cancel)
		{
		}
		public void OnVisible(bool Visible)
		{
		}
		public void OnToolBar(bool ToolBar)
		{
		}
		public void OnMenuBar(bool MenuBar)
		{
		}
		public void OnStatusBar(bool StatusBar)
		{
		}
		public void OnFullScreen(bool FullScreen)
		{
		}
		public void OnTheaterMode(bool TheaterMode)
		{
		}
		public void ClientToHostWindow(ref int x, ref int y)
		{
		}
		/// <summary>
		/// Overload with no Load argument; it ignores the event.
		/// </summary>
		public void FileDownload(ref bool Cancel)
		{
		}
		public void PrintTemplateInstantiation(object pDisp)
		{
		}
		public void PrintTemplateTeardown(object pDisp)
		{
		}
		public void PrivacyImpactedStateChange(bool bImpacted)
		{
		}
		public void SetSecureLockIcon(int SecureLockIcon)
		{
		}
		public void UpdatePageStatus(object pDisp, ref object nPage, ref object fDone)
		{
		}
		public void WindowClosing(bool bIsChildWindow, ref bool bCancel)
		{
		}
		public void WindowSetHeight(int Height)
		{
		}
		public void WindowSetWidth(int Width)
		{
		}
		public void WindowSetTop(int Top)
		{
		}
		public void WindowSetLeft(int Left)
		{
		}
		public void WindowSetResizable(bool bResizable)
		{
		}
		public void StatusTextChange(string Text)
		{
		}
		public void ProgressChange(int Progress, int ProgressMax)
		{
		}
		public void CommandStateChange(int Command, bool Enable)
		{
		}
		public void DownloadBegin()
		{
		}
		public void DownloadComplete()
		{
		}
		public void TitleChange(string Text)
		{
		}
		public void PropertyChange(string szProperty)
		{
		}
	}
}
