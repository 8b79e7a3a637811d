using System;
namespace CustomBandObjectLib
{
	/// <summary>
	/// Summary description for Log.
	/// </summary>
	public class Log 
	{
		 /// <summary>
		 /// Handlers run synchronously on the thread that calls WriteLog.
		 /// </summary>
		 public event LogEventHandler EntryWrittenEvent;   //Делегат для обработки события "Запись данных в журнал"

		/// <summary>
		/// Does nothing when nobody subscribes.
		/// </summary>
		public virtual void WriteLog(string Message,LogType Type)
		{
			if (EntryWrittenEvent != null) 
				EntryWrittenEvent(this,new LogEventArgs(Message, Type));
		}
		/// <summary>
		/// Explicit values start at 1, so a default zero LogType is neither member.
		/// </summary>
		public enum LogType {
			Information = 1,
			Error = 2
		}
	}
	/// <summary>
	/// Класс аргументов для события LogEvent
	/// </summary>
	public class LogEventArgs : EventArgs {
		private string _message;
		private Log.LogType _type;
		public LogEventArgs(string Message, Log.LogType Type){
			this.Message = Message;
			this.Type = Type;
		}
		public string Message {
			get {
				return _message;
			}
			set {
				_message = value;
			}
		}
		public Log.LogType Type {
			get {
				return _type;
			}
			set {
				_type = value;
			}
		}
	}
}
