/*
 * Holds fixed COM interface identifiers as static read-only Guid values; IID_IUnknown is the
 * standard identifier of the base COM interface.
 */
using System;

namespace BandObjectLib
{
	/// <summary>
	/// Summary description for ExplorerGUIDs.
	/// </summary>
	abstract internal class ExplorerGUIDs
	{
		public static readonly Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
		public static readonly Guid IID_IUnknown = new Guid("{00000000-0000-0000-C000-000000000046}");
	}
}
