using System;

namespace CustomBandObjectLib
{
	/// <summary>
	/// Summary description for TorrentException.
	/// </summary>
	public class TorrentException : Exception 
	{
		private string ErrorMessage="";

		/// <summary>
		/// Конструктор: Создание нового экземпляра TorrentException 
		/// с описанием ошибки
		/// <param name="message">Описание ошибки произшедшей с классом</param>
		/// </summary>
		public TorrentException (string message) 
		{
			ErrorMessage = message;
		}

		/// <summary>
		/// Переопределяемый метод для получения описания ошибки
		/// </summary>
		public override string Message 
		{
			get {
				return ErrorMessage;
			}
		}
	}
}
