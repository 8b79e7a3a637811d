using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BandObjectLib;
using CustomBandObjectLib;

namespace DownloadsBand
{
	/// <summary>
	/// The band Internet Explorer creates: the server's downloads in a grid with buttons that act on
	/// the selected one, a status line with the log, and a settings tab.
	/// </summary>
	[ComVisible(true), Guid("F5C97C54-B77E-4BD8-AFC1-F597BCF633D7")]
	[BandObject("TorrentBar", BandObjectStyle.Horizontal | BandObjectStyle.InternetToolbar, HelpText = "Shows the torrent server's downloads")]
	public class DownloadsBand : CustomBandObject
	{
		private TabControl tabs;
		private TabPage downloadsPage, settingsPage;
		private myListView.myListView list;
		private FlowLayoutPanel buttons;
		private Button startButton, stopButton, deleteButton, refreshButton, saveButton;
		private Label statusLine;
		private TableLayoutPanel settings;
		private TextBox serverBox, portBox, loginBox, passwordBox, refreshBox, favoritesBox;

		public DownloadsBand()
		{
			InitializeComponent();
			XmlChangeEvent += new XmlChangeDelegate(band_XmlChangeEvent);
		}

		private void InitializeComponent()
		{
			tabs = new TabControl();
			downloadsPage = new TabPage("Downloads");
			settingsPage = new TabPage("Settings");
			list = new myListView.myListView();
			buttons = new FlowLayoutPanel();
			startButton = NewButton("Start", BandObjectAction.Type.Start);
			stopButton = NewButton("Stop", BandObjectAction.Type.Stop);
			deleteButton = NewButton("Delete", BandObjectAction.Type.Delete);
			refreshButton = NewButton("Refresh", BandObjectAction.Type.Refresh);
			statusLine = new Label();
			settings = new TableLayoutPanel();
			serverBox = NewSetting("Server");
			portBox = NewSetting("Port");
			loginBox = NewSetting("Login");
			passwordBox = NewSetting("Password");
			passwordBox.UseSystemPasswordChar = true;
			refreshBox = NewSetting("Refresh (seconds)");
			favoritesBox = NewSetting("Favorites (cookie,download,host,trigger for each site)");
			saveButton = new Button();

			buttons.Dock = DockStyle.Right;
			buttons.FlowDirection = FlowDirection.TopDown;
			buttons.Width = 90;
			buttons.Controls.AddRange(new Control[] { startButton, stopButton, deleteButton, refreshButton });
			list.Dock = DockStyle.Fill;
			downloadsPage.Controls.Add(list);
			downloadsPage.Controls.Add(buttons);

			settings.Dock = DockStyle.Fill;
			settings.ColumnCount = 2;
			settings.AutoScroll = true;
			saveButton.Text = "Save";
			saveButton.Click += new EventHandler(saveButton_Click);
			settings.Controls.Add(saveButton);
			settingsPage.Controls.Add(settings);

			tabs.Dock = DockStyle.Fill;
			tabs.TabPages.Add(downloadsPage);
			tabs.TabPages.Add(settingsPage);
			statusLine.Dock = DockStyle.Bottom;
			statusLine.Height = 20;
			Controls.Add(tabs);
			Controls.Add(statusLine);
			Size = new Size(640, 220);
			Name = "DownloadsBand";
		}

		private Button NewButton(string text, BandObjectAction.Type action)
		{
			Button button = new Button();
			button.Text = text;
			button.Click += delegate { DoAction(action); };
			return button;
		}

		private TextBox NewSetting(string text)
		{
			Label label = new Label();
			label.Text = text;
			label.AutoSize = true;
			TextBox box = new TextBox();
			box.Width = 300;
			settings.Controls.Add(label);
			settings.Controls.Add(box);
			return box;
		}

		/// <summary>
		/// The Common that the log and the settings live in is made here, so the status line
		/// listens from here on and the boxes show the stored settings.
		/// </summary>
		protected override void OnExplorerAttached(EventArgs ea)
		{
			base.OnExplorerAttached(ea);
			// The list and the log are marshalled to the thread that attaches the band.
			if(!IsHandleCreated)
				CreateHandle();
			oCommon.Logger.EntryWrittenEvent += new LogEventHandler(Logger_EntryWrittenEvent);
			serverBox.Text = oCommon.Reg.GetServer();
			portBox.Text = oCommon.Reg.GetPort();
			loginBox.Text = oCommon.Reg.GetLogin();
			passwordBox.Text = oCommon.Reg.GetPassword();
			refreshBox.Text = oCommon.Reg.GetRefresh();
			favoritesBox.Text = oCommon.Reg.GetFavorites();
		}

		/// <summary>
		/// Start, Stop and Delete act on the selected download, whose ObjectID is the row's text;
		/// with none selected they send nothing.
		/// </summary>
		private void DoAction(BandObjectAction.Type action)
		{
			if(action == BandObjectAction.Type.Refresh)
			{
				Action((int)action, null);
				return;
			}
			int selected = list.GetSelectedItem();
			if(selected != -1)
				Action((int)action, list.Items[selected].Text);
		}

		private void saveButton_Click(object sender, EventArgs e)
		{
			oCommon.Reg.SetServer(serverBox.Text);
			oCommon.Reg.SetPort(portBox.Text);
			oCommon.Reg.SetLogin(loginBox.Text);
			oCommon.Reg.SetPassword(passwordBox.Text);
			oCommon.Reg.SetRefresh(refreshBox.Text);
			oCommon.Reg.SetFavorites(favoritesBox.Text);
		}

		/// <summary>
		/// The list and the log arrive on pool threads; the grid and the status line are changed
		/// on the band's own thread.
		/// </summary>
		private void band_XmlChangeEvent(string xml)
		{
			BeginInvoke(new MethodInvoker(delegate { list.ReadXML(xml); }));
		}

		private void Logger_EntryWrittenEvent(object sender, LogEventArgs e)
		{
			BeginInvoke(new MethodInvoker(delegate { statusLine.Text = e.Message; }));
		}
	}
}
