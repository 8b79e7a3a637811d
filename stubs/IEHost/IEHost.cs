// Stand-in for Internet Explorer the program, hosting the band: a window with an address box and
// DownloadsBand. It attaches the band as SetSite would after its COM wrapping (which can't run on
// Mono), shows it, and navigates through the band's DoNavigate to each URL on its command line and
// to what is typed into the address box. It never hides or closes the band (ShowDW(false), CloseDW):
// their Unadvise releases a COM object, which Mono can't make.
// Start: mono IEHost.exe [URL ...]
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using BandObjectLib;
using CustomBandObjectLib;

namespace IEHost
{
	public class IEHost : Form
	{
		private readonly TextBox address = new TextBox();
		private readonly DownloadsBand.DownloadsBand band = new DownloadsBand.DownloadsBand();
		private readonly string[] urls;

		[STAThread]
		public static void Main(string[] args)
		{
			Application.Run(new IEHost(args));
		}

		public IEHost(string[] urls)
		{
			this.urls = urls;
			Text = "IEHost";
			Size = new Size(720, 300);
			address.Dock = DockStyle.Top;
			address.KeyDown += new KeyEventHandler(address_KeyDown);
			band.Dock = DockStyle.Fill;
			Controls.Add(band);
			Controls.Add(address);

			band.IE = new MyWebBrowser();
			typeof(BandObject).GetMethod("OnExplorerAttached", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(band, new object[] { EventArgs.Empty });
			band.ShowDW(true);
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			foreach(string url in urls)
				Navigate(url);
		}

		private void address_KeyDown(object sender, KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Enter)
				Navigate(address.Text);
		}

		private void Navigate(string url)
		{
			address.Text = url;
			Console.WriteLine("Navigate " + url);
			band.DoNavigate(url);
		}
	}
}
