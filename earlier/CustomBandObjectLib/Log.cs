/*
 * Passes log entries to whoever subscribes to EntryWrittenEvent, wrapping the message and its
 * LogType in a LogEventArgs; Log itself keeps nothing.
 */
using System;

namespace CustomBandObjectLib
{
    public class LogEventArgs : EventArgs
    {
        private string _message;
        private Log.LogType _type;

        public LogEventArgs(string Message, Log.LogType Type)
        {
            this.Message = Message;
            this.Type = Type;
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public Log.LogType Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }

    public class Log
    {
        public enum LogType
        {
            Information = 1,
            Error = 2
        }

        public event LogEventHandler EntryWrittenEvent;

        public Log() { }

        /// <summary>
        /// With no subscribers the entry is dropped; being virtual, a subclass can also record it.
        /// </summary>
        public virtual void WriteLog(string Message, LogType Type)
        {
            if (EntryWrittenEvent != null)
            {
                EntryWrittenEvent(this, new LogEventArgs(Message, Type));
            }
        }
    }
}
