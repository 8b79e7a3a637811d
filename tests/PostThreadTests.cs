using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using CustomBandObjectLib;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The band library's jobs against the torrent server stand-in, through PostThread as
	/// CustomBandObject joins it.
	/// </summary>
	public class PostThreadTests
	{
		/// <summary>
		/// The band fills this from its own thread, so the handler and Last lock it.
		/// </summary>
		private readonly List<string> lists = new List<string>();

		private CustomBandObject Show(string server, string password, string refresh, string favorites)
		{
			Support.Settings(server, password, refresh, favorites);
			CustomBandObject band = Support.Attach(new CustomBandObject());
			band.XmlChangeEvent += delegate(string xml) { lock(lists) lists.Add(xml); };
			return band;
		}

		private string Last()
		{
			// Last is null until the first list arrives, and Field returns null for a null list,
			// so waits can poll from the start.
			lock(lists)
				return lists.Count == 0 ? null : lists[lists.Count - 1];
		}

		[Fact]
		public void PollingRaisesTheListEveryRefresh()
		{
			string name = Support.Seed("polled");
			// A refresh of 1 should raise at least two lists within WaitFor's ten seconds. Seed's
			// 2500000 bytes are expected as "2.5 MB".
			CustomBandObject band = Show("localhost", "secret", "1", "");
			band.ShowDW(true);

			Assert.True(Support.WaitFor(() => lists.Count >= 2));
			Assert.Equal("2.5 MB", Support.Field(Last(), name, "Size"));
			Assert.Equal("Downloading", Support.Field(Last(), name, "Status"));
			Assert.Contains("<ObjectID show=\"0\">", Last());
			Assert.Contains("<Health show=\"0\">3</Health>", Last());
		}

		[Fact]
		public void WithoutAServerTheUserIsAskedToFillOutTheSettings()
		{
			CustomBandObject band = Show("", "secret", "1", "");
			List<string> log = Support.Log(band);
			band.ShowDW(true);

			Assert.True(Support.WaitFor(() => log.Contains("Please, fill out the settings tab form and then restart Internet Explorer.")));
			System.Threading.Thread.Sleep(1500);
			// An empty server setting is expected to raise no list at all.
			Assert.Empty(lists);
		}

		[Fact]
		public void ActionsReachTheServer()
		{
			string name = Support.Seed("acted");
			Support.Seed("kept");
			CustomBandObject band = Show("localhost", "secret", "60", "");
			band.ShowDW(true);
			Assert.True(Support.WaitFor(() => Support.Field(Last(), name, "ObjectID") != null));
			string id = Support.Field(Last(), name, "ObjectID");

			// Two actions given at once each reach their own download.
			lock(Support.Server.Requests)
				Support.Server.Requests.Clear();
			band.Action((int)BandObjectAction.Type.Stop, id);
			band.Action((int)BandObjectAction.Type.Stop, Support.Field(Last(), "kept", "ObjectID"));
			// Both replies read "stop: ok", and Answered can't tell one from two, so they are
			// counted.
			Assert.True(Support.WaitFor(() => { lock(Support.Server.Requests) return Support.Server.Requests.FindAll(r => r == "stop: ok").Count == 2; }));
			band.Action((int)BandObjectAction.Type.Refresh, null);
			// Both statuses are read from the same list raised by the Refresh.
			Assert.True(Support.WaitFor(() => Support.Field(Last(), "kept", "Status") == "Stopped"));
			Assert.Equal("Stopped", Support.Field(Last(), name, "Status"));
			Act(band, BandObjectAction.Type.Start, id, "start: ok");
			Assert.Equal("Downloading", Support.Field(Last(), name, "Status"));
			// The server refuses to start a running download, and Start falls back to restart.
			Act(band, BandObjectAction.Type.Start, id, "restart: ok");
			// The refused start is recorded as the server's reason text, which names the id.
			Assert.Contains("start: Download " + id + " is not stopped", Support.Server.Requests);
			Act(band, BandObjectAction.Type.Delete, id, "remove: ok");
			Assert.Null(Support.Field(Last(), name, "ObjectID"));
			Assert.NotNull(Support.Field(Last(), "kept", "ObjectID"));
		}

		[Fact]
		public void DeletingTheLastDownloadEmptiesTheList()
		{
			Support.Seed("last");
			CustomBandObject band = Show("localhost", "secret", "60", "");
			band.ShowDW(true);
			Assert.True(Support.WaitFor(() => lists.Count > 0));
			// The ids come from one list taken before any delete, so every download the server
			// held is removed.
			XmlDocument list = new XmlDocument();
			list.LoadXml(Last());

			// The server is shared by every test: each download it holds is deleted, the last one last.
			foreach(XmlNode id in list.SelectNodes("/LIST/table/ObjectID"))
				Act(band, BandObjectAction.Type.Delete, id.InnerText, "remove: ok");
			Assert.DoesNotContain("<table>", Last());
		}

		/// <summary>
		/// Sends the action, waits for the server's answer, then refreshes the list.
		/// </summary>
		private void Act(CustomBandObject band, BandObjectAction.Type action, string id, string answer)
		{
			lock(Support.Server.Requests)
				Support.Server.Requests.Clear();
			band.Action((int)action, id);
			Assert.True(Support.WaitFor(() => Support.Answered(answer)));
			// seen is taken after the answer, so the wait needs a list raised after the action,
			// such as the one from the Refresh.
			int seen = lists.Count;
			band.Action((int)BandObjectAction.Type.Refresh, null);
			Assert.True(Support.WaitFor(() => lists.Count > seen));
		}

		[Fact]
		public void UploadsGoByUrlOrAsDataForADownloadFavorite()
		{
			Support.Seed("listed");
			CustomBandObject band = Show("localhost", "secret", "60", "0,1,localhost,");
			band.ShowDW(true);
			Assert.True(Support.WaitFor(() => lists.Count > 0));
			lock(Support.Server.Requests)
				Support.Server.Requests.Clear();

			// 127.0.0.1 is the same site under a host that is no favourite: the server fetches it.
			band.DoNavigate("http://127.0.0.1:" + Support.Web.Port + "/files/byurl.torrent");
			Assert.True(Support.WaitFor(() => Support.Answered("download: ok")));
			band.DoNavigate(Support.Web.Url("/files/asdata.torrent"));
			Assert.True(Support.WaitFor(() => Support.Answered("createFromBEncodedData[byte[]]: ok")));
			// Both the fetch by URL and the upload as data end in an addDownload, so two are
			// expected.
			Assert.True(Support.WaitFor(() => { lock(Support.Server.Requests) return Support.Server.Requests.FindAll(r => r == "addDownload[Torrent]: ok").Count == 2; }));

			int seen = lists.Count;
			band.Action((int)BandObjectAction.Type.Refresh, null);
			Assert.True(Support.WaitFor(() => lists.Count > seen));
			// The Site serves 1536000 bytes, which is expected as "1.54 MB": 1536000 / 1000000
			// rounded to two decimals.
			Assert.Equal("1.54 MB", Support.Field(Last(), "byurl", "Size"));
			Assert.Equal("1.54 MB", Support.Field(Last(), "asdata", "Size"));
		}

		[Fact]
		public void BeforeAnyReplyAnActionIsLoggedAndATorrentIsSentWithItsData()
		{
			CustomBandObject band = Show("", "secret", "60", "0,1,localhost,");
			List<string> log = Support.Log(band);
			band.ShowDW(true);
			// With no server set, the first log entry is the request to fill out the settings.
			Assert.True(Support.WaitFor(() => log.Count > 0));

			band.Action((int)BandObjectAction.Type.Stop, "1001");
			Assert.True(Support.WaitFor(() => log.Count > 1));
			// The server is set only after the band started, and the torrent is still expected to
			// be listed.
			new RegistryHandler().SetServer("localhost");
			band.DoNavigate(Support.Web.Url("/files/first.torrent"));
			Assert.True(Support.WaitFor(() => Support.Listed("first")));
		}

		[Fact]
		public void ARepliesElementsNeedNoWhitespaceBetweenThem()
		{
			string stats = "<stats><downloaded>0</downloaded><uploaded>0</uploaded><status>Stopped</status><eta>1m</eta><share_ratio>0</share_ratio><download_average>0</download_average><upload_average>0</upload_average><health>1</health></stats>";
			// Both entries reuse one stats block, and no whitespace separates any elements.
			string reply = "<RESPONSE><ENTRY><_object_id>7</_object_id><torrent><name>a</name><size>1000000</size></torrent>" + stats
				+ "</ENTRY><ENTRY><_object_id>8</_object_id><torrent><name>b</name><size>2000000</size></torrent>" + stats + "</ENTRY></RESPONSE>";
			Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(reply));

			string list = new ResponseParser().DoParse(ref stream, Protocol.Commands.getDownloads).List;

			foreach(string name in new[] { "a", "b" })
			{
				// Size 1000000 is expected as "1 MB" and 2000000 as "2 MB", with no decimals.
				Assert.Equal(name == "a" ? "7" : "8", Support.Field(list, name, "ObjectID"));
				Assert.Equal(name == "a" ? "1 MB" : "2 MB", Support.Field(list, name, "Size"));
				Assert.Equal("Stopped", Support.Field(list, name, "Status"));
				Assert.Equal("1", Support.Field(list, name, "Health"));
			}
		}

		[Fact]
		public void AWrongPasswordIsLoggedAndNothingElse()
		{
			CustomBandObject band = Show("localhost", "wrong", "60", "");
			List<string> log = Support.Log(band);
			band.ShowDW(true);

			Assert.True(Support.WaitFor(() => log.Count > 0));
			// The server's 401 refusal of the login is expected as the first log entry, and no
			// list is raised.
			Assert.Contains("401", log[0]);
			Assert.Empty(lists);
		}

		[Fact]
		public void AnErrorReplyIsLoggedAsTheServersReason()
		{
			Support.Seed("listed");
			CustomBandObject band = Show("localhost", "secret", "60", "");
			List<string> log = Support.Log(band);
			band.ShowDW(true);
			Assert.True(Support.WaitFor(() => lists.Count > 0));

			band.Action((int)BandObjectAction.Type.Stop, "999999");
			Assert.True(Support.WaitFor(() => log.Count > 0));
			// An unknown id is expected to log the server's error reason as its whole text.
			Assert.Equal("Unknown object 999999", log[0]);
		}
	}
}
