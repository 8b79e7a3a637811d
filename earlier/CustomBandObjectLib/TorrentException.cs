using System;

namespace CustomBandObjectLib
{
	/// <summary>
	/// Exception that carries a custom error message.
	/// </summary>
	public class TorrentException : System.Exception
	{

		/// <summary>
		/// Message is overridden to return this text, since the message is not passed to the base
		/// constructor.
		/// </summary>
		string ErrorMessage="";

		public TorrentException(string message)
		{
			ErrorMessage = message;
		}

		public override string Message
		{
			get
			{
				return ErrorMessage;
			}
		}
	}
}
