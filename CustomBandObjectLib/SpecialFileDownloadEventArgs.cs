namespace CustomBandObjectLib
{
	/// <summary>
	/// Summary description for SpecialFileDownloadEventArgs.
	/// </summary>
	public class SpecialFileDownloadEventArgs
	{
		/// <summary>
		/// The link to hand on, set once and read-only from outside.
		/// </summary>
		protected string url;
		public SpecialFileDownloadEventArgs(string url){this.url = url;}
		public string Url{get{return url;}}
	}
}
