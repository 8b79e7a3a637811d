namespace CustomBandObjectLib
{
	/// <summary>
	/// The actions the band asks of PostThread. Start, Stop, Delete and Refresh keep the codes that
	/// the earlier library's PostThread gives the same actions; Play and Pause do nothing.
	/// </summary>
	public class BandObjectAction
	{
		public enum Type
		{
			Start = 0,
			Stop = 1,
			Delete = 2,
			Play = 3,
			Refresh = 4,
			Pause = 5
		}
	}
}
