using System;
using System.Runtime.Serialization;

namespace Amib.Threading
{
	/// <summary>
	/// The exception that is thrown when an work item has been cancelled
	/// </summary>
	[Serializable]
	public sealed class WorkItemCancelException : ApplicationException
	{
		public WorkItemCancelException() {}
		public WorkItemCancelException(string message) : base(message) {}
		public WorkItemCancelException(string message, Exception e) : base(message, e) {}
		/// <summary>
		/// Serialization constructor used when the exception is deserialized, for example across
		/// app domains.
		/// </summary>
		public WorkItemCancelException(SerializationInfo si, StreamingContext sc) : base(si, sc) {}
	}


	/// <summary>
	/// The exception that is thrown when an work item has been timed out
	/// </summary>
	[Serializable]
	public sealed class WorkItemTimeoutException : ApplicationException
	{
		public WorkItemTimeoutException() {}
		public WorkItemTimeoutException(string message) : base(message) {}
		public WorkItemTimeoutException(string message, Exception e) : base(message, e) {}
		/// <summary>
		/// Serialization constructor used when the exception is deserialized, for example across
		/// app domains.
		/// </summary>
		public WorkItemTimeoutException(SerializationInfo si, StreamingContext sc) : base(si, sc) {}
	}
}
