/*
 * Tests that drive DownloadsBand through its private controls, read by reflection. They check the
 * results through three things: the count of XmlChangeEvent raises, the list's rows, and the
 * server's Requests log of "method: ok" lines. Each test first stores settings and then attaches a
 * new band, so the band's boxes start from those settings.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using CustomBandObjectLib;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The band IE creates, attached and shown as IEHost does, against the torrent server stand-in.
	/// </summary>
	public class DownloadsBandTests
	{
		/// <summary>
		/// Counts every list XML the band is handed; xUnit makes a new test instance per test, so
		/// each test starts at 0.
		/// </summary>
		private int lists = 0;

		private DownloadsBand.DownloadsBand Show(string server, string refresh)
		{
			// Must come before Attach, because the band's OnExplorerAttached copies the stored
			// settings into its boxes.
			Support.Settings(server, "secret", refresh, "");
			DownloadsBand.DownloadsBand band = Support.Attach(new DownloadsBand.DownloadsBand());
			band.XmlChangeEvent += delegate { lists++; };
			band.ShowDW(true);
			return band;
		}

		private static T Part<T>(DownloadsBand.DownloadsBand band, string name)
		{
			// A renamed field makes GetField return null, and the test then fails with a
			// NullReferenceException.
			return (T)typeof(DownloadsBand.DownloadsBand).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(band);
		}

		[Fact]
		public void TheListShowsAndRefreshesWithTheSelectionKept()
		{
			Support.Seed("shown");
			Support.Seed("second");
			DownloadsBand.DownloadsBand band = Show("localhost", "1");
			myListView.myListView list = Part<myListView.myListView>(band, "list");

			// With a refresh of 1 second, waits for both seeded downloads to appear.
			Assert.True(Support.WaitFor(() => list.Items.Count >= 2));
			list.Items[1].Selected = true;
			int seen = lists;
			// Two more lists after the selection means at least one complete refresh happened
			// after it. DoEvents then runs the ReadXML calls the band queued with BeginInvoke.
			Assert.True(Support.WaitFor(() => lists >= seen + 2));
			Application.DoEvents();

			Assert.Equal(1, list.GetSelectedItem());
			Assert.True(list.Items[1].Selected);
			Assert.NotNull(list.FindItemWithText("shown", true, 0));
		}

		[Fact]
		public void ButtonsActOnTheSelectedDownloadOnly()
		{
			Support.Seed("clicked");
			DownloadsBand.DownloadsBand band = Show("localhost", "60");
			myListView.myListView list = Part<myListView.myListView>(band, "list");
			Assert.True(Support.WaitFor(() => list.Items.Count > 0));
			// Locked as the server locks it when adding; cleared so earlier getDownloads answers
			// don't count.
			lock(Support.Server.Requests)
				Support.Server.Requests.Clear();

			// With nothing selected, DoAction sends no stop. Refresh needs no selection, so
			// waiting for its answer gives a wrongly sent stop time to show up.
			Part<Button>(band, "stopButton").PerformClick();
			Part<Button>(band, "refreshButton").PerformClick();
			Assert.True(Support.WaitFor(() => Support.Answered("getDownloads: ok")));
			Assert.DoesNotContain("stop: ok", Support.Server.Requests);

			list.Items[list.Items.Count - 1].Selected = true;
			Part<Button>(band, "stopButton").PerformClick();
			Assert.True(Support.WaitFor(() => Support.Answered("stop: ok")));
			// Start is accepted here because the server refuses start only on a running download.
			Part<Button>(band, "startButton").PerformClick();
			Assert.True(Support.WaitFor(() => Support.Answered("start: ok")));
			Part<Button>(band, "deleteButton").PerformClick();
			Assert.True(Support.WaitFor(() => Support.Answered("remove: ok")));
		}

		[Fact]
		public void SettingsAreSavedAndShownAgain()
		{
			DownloadsBand.DownloadsBand band = Show("", "60");
			Label status = Part<Label>(band, "statusLine");
			Assert.True(Support.WaitFor(() => status.Text.StartsWith("Please, fill out the settings tab form")));

			Part<TabControl>(band, "tabs").SelectedIndex = 1;
			Part<TextBox>(band, "serverBox").Text = "localhost";
			Part<TextBox>(band, "refreshBox").Text = "5";
			Part<TextBox>(band, "favoritesBox").Text = "1,1,localhost,.php";
			Part<Button>(band, "saveButton").PerformClick();

			DownloadsBand.DownloadsBand next = Support.Attach(new DownloadsBand.DownloadsBand());
			Assert.Equal("localhost", Part<TextBox>(next, "serverBox").Text);
			// Port and login were never typed, so Save wrote back what Settings stored.
			Assert.Equal(Support.ServerPort.ToString(), Part<TextBox>(next, "portBox").Text);
			Assert.Equal("user", Part<TextBox>(next, "loginBox").Text);
			Assert.Equal("secret", Part<TextBox>(next, "passwordBox").Text);
			Assert.Equal("5", Part<TextBox>(next, "refreshBox").Text);
			Assert.Equal("1,1,localhost,.php", Part<TextBox>(next, "favoritesBox").Text);
			Assert.True(next.oCommon.FavHandler.GetFavoriteCookie("localhost"));
		}

		[Fact]
		public void RegisterFilesTheBandAsAnInternetExplorerBarAndUnregisterRemovesIt()
		{
			string key = "CLSID\\" + typeof(DownloadsBand.DownloadsBand).GUID.ToString("B");
			CustomBandObject.Register(typeof(DownloadsBand.DownloadsBand));

			using(RegistryKey clsid = Registry.ClassesRoot.OpenSubKey(key))
			{
				Assert.Equal("TorrentBar", clsid.GetValue(null));
				Assert.Equal("TorrentBar", clsid.GetValue("MenuText"));
				Assert.Equal("Shows the torrent server's downloads", clsid.GetValue("HelpText"));
				Assert.NotNull(clsid.OpenSubKey("Implemented Categories\\{00021494-0000-0000-C000-000000000046}"));
			}

			CustomBandObject.Unregister(typeof(DownloadsBand.DownloadsBand));
			// Unregister removes the whole CLSID key, not only its values.
			Assert.Null(Registry.ClassesRoot.OpenSubKey(key));
		}
	}
}
