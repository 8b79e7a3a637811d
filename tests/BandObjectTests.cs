using System;
using System.Runtime.InteropServices;
using BandObjectLib;
using Xunit;

namespace Tests
{
	/// <summary>
	/// BandObject's own SetSite, which the earlier library's band relies on: the site's service
	/// provider hands the browser, and a COMException means there is none.
	/// </summary>
	public class BandObjectTests
	{
		private class Site : IInputObjectSite, _IServiceProvider
		{
			public readonly object Browser;
			public Guid Asked;

			public Site(object browser)
			{
				Browser = browser;
			}

			public void QueryService(ref Guid guid, ref Guid riid, out object Obj)
			{
				Asked = guid;
				if(Browser == null)
					throw new COMException("no browser", unchecked((int)0x80004002));
				Obj = Browser;
			}
		}

		[Fact]
		public void SetSiteAttachesTheBrowserTheSiteServesAndNoneOnACOMException()
		{
			int attached = 0;
			using(BandObject band = new BandObject())
			{
				band.ExplorerAttached += delegate { attached++; };
				Site site = new Site(new object());
				band.SetSite(site);
				Assert.Equal(1, attached);
				Assert.Equal(new Guid("0002DF05-0000-0000-C000-000000000046"), site.Asked);

				band.SetSite(new Site(null));
				band.SetSite(null);
				Assert.Equal(1, attached);
			}
		}
	}
}
