using System;
using System.IO;
using CustomBandObjectLib;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Catching torrent links: the band navigates the stand-in browser, which raises its events on
	/// the IEEvents sink that MyWebBrowser advises; caught links reach the torrent server stand-in.
	/// </summary>
	public class IEEventsTests
	{
		private CustomBandObject Show(string favorites)
		{
			Support.Seed("listed");
			Support.Settings("localhost", "secret", "60", favorites);
			CustomBandObject band = Support.Attach(new CustomBandObject());
			band.XmlChangeEvent += delegate { };
			band.ShowDW(true);
			Assert.True(Support.WaitFor(() => Support.Listed("listed")));
			System.Threading.Thread.Sleep(300);
			return band;
		}

		/// <summary>
		/// Navigates and returns what the stand-in browser printed of it.
		/// </summary>
		private static string Navigate(CustomBandObject band, string url)
		{
			TextWriter output = Console.Out;
			StringWriter printed = new StringWriter();
			Console.SetOut(printed);
			try { band.DoNavigate(url); }
			finally { Console.SetOut(output); }
			return printed.ToString();
		}

		[Fact]
		public void ATorrentUrlIsHandedToTheServerAtOnce()
		{
			CustomBandObject band = Show("");

			Assert.Contains("taken by the sink", Navigate(band, Support.Web.Url("/files/plain.torrent")));
			Assert.Contains("taken by the sink", Navigate(band, Support.Web.Url("/files/queried.torrent?passkey=abc")));
			Assert.Contains("left to the browser", Navigate(band, Support.Web.Url("/files/plain.torrent.html")));
			Assert.True(Support.WaitFor(() => Support.Listed("plain") && Support.Listed("queried")));
		}

		[Fact]
		public void AFavoritesTriggerUrlIsHandedOnOnlyWhenItServesATorrent()
		{
			CustomBandObject band = Show("0,0,localhost,download.php");

			Assert.Contains("taken by the sink", Navigate(band, Support.Web.Url("/download.php?id=triggered")));
			Assert.Contains("taken by the sink", Navigate(band, Support.Web.Url("/private/download.php?id=refused")));
			Assert.Contains("left to the browser", Navigate(band, Support.Web.Url("/page.html")));
			// A check that can't reach its host goes back to the browser too.
			Assert.Contains("taken by the sink", Navigate(band, "http://localhost:" + Support.FreePort() + "/download.php?id=unreachable"));
			Assert.True(Support.WaitFor(() => Support.Listed("triggered")));
			Assert.True(Support.WaitFor(() => Support.Web.Cookies.Contains("/private/download.php?id=refused ")));
			System.Threading.Thread.Sleep(500);
			Assert.False(Support.Listed("refused"));
			Assert.DoesNotContain("/page.html ", Support.Web.Cookies);
			// The refused link went back to the browser, and the next torrent is caught again.
			Assert.Contains("taken by the sink", Navigate(band, Support.Web.Url("/files/next.torrent")));
			Assert.True(Support.WaitFor(() => Support.Listed("next")));
		}

		[Fact]
		public void ACookieFavoriteCarriesTheHostsCookiesAndIsFetchedHere()
		{
			string cookies = Path.GetTempFileName();
			File.WriteAllText(cookies, "example.org\tsession=other\nlocalhost\tsession=open\nlocalhost\tlang=en\n");
			Environment.SetEnvironmentVariable("TORRENTBAR_COOKIES", cookies);
			CustomBandObject band = Show("1,1,localhost,download.php");
			lock(Support.Server.Requests)
				Support.Server.Requests.Clear();

			Navigate(band, Support.Web.Url("/private/download.php?id=private"));
			Assert.True(Support.WaitFor(() => Support.Listed("private")));
			Assert.True(Support.Answered("createFromBEncodedData[byte[]]: ok"));
			// The check asks once without cookies and once with them, then the download here.
			Assert.Equal(2, Support.Web.Cookies.FindAll(c => c == "/private/download.php?id=private session=open; lang=en").Count);
			File.Delete(cookies);
		}
	}
}
