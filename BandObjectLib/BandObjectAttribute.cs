/*
 * Attribute put on a class to give its band object a display name, a style and help text, set
 * either through the fields or through the constructor.
 */
using System;

namespace BandObjectLib
{
	/// <summary>
	/// Summary description for BandObjectAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class BandObjectAttribute: Attribute
	{
		public BandObjectStyle Style;
		public string Name;
		public string HelpText;

		public BandObjectAttribute()
		{
		}
		public BandObjectAttribute(string name, BandObjectStyle style)
		{
			Name = name;
			Style = style;
		}
	}
}
