// Stand-in for the Amib.Threading thread-pool library, which no package registry serves here.
// It holds only the members that CustomBandObjectLib calls: QueueWorkItem, Shutdown and the
// work item's result.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Amib.Threading
{
	/// <summary>
	/// The work a queued item does; its return value is the item's result.
	/// </summary>
	public delegate object WorkItemCallback(object state);

	/// <summary>
	/// The result of a queued work item.
	/// </summary>
	public interface IWorkItemResult
	{
		bool IsCompleted { get; }
		object GetResult();
	}

	/// <summary>
	/// Runs queued work items on its own worker threads, started as the work needs them, up to
	/// MaxThreads, and ended by Shutdown.
	/// </summary>
	public class SmartThreadPool
	{
		public const int MaxThreads = 4;
		private readonly Queue<WorkItem> queue = new Queue<WorkItem>();
		private readonly List<Thread> threads = new List<Thread>();
		private int idle = 0;
		private bool shutdown = false;

		public IWorkItemResult QueueWorkItem(WorkItemCallback callback, object state)
		{
			WorkItem item = new WorkItem(callback, state);
			lock(queue)
			{
				if(shutdown)
					throw new InvalidOperationException("The pool has been shut down");
				queue.Enqueue(item);
				if(idle == 0 && threads.Count < MaxThreads)
				{
					Thread thread = new Thread(Work);
					thread.IsBackground = true;
					threads.Add(thread);
					thread.Start();
				}
				else
					Monitor.Pulse(queue);
			}
			return item;
		}

		/// <summary>
		/// Items still queued are dropped; the items running are left to end, then their threads end.
		/// </summary>
		public void Shutdown()
		{
			Thread[] running;
			lock(queue)
			{
				shutdown = true;
				queue.Clear();
				Monitor.PulseAll(queue);
				running = threads.ToArray();
			}
			foreach(Thread thread in running)
				if(thread != Thread.CurrentThread)
					thread.Join();
		}

		private void Work()
		{
			while(true)
			{
				WorkItem item;
				lock(queue)
				{
					while(queue.Count == 0 && !shutdown)
					{
						idle++;
						Monitor.Wait(queue);
						idle--;
					}
					if(shutdown)
					{
						threads.Remove(Thread.CurrentThread);
						return;
					}
					item = queue.Dequeue();
				}
				item.Run();
			}
		}

		private class WorkItem : IWorkItemResult
		{
			private readonly WorkItemCallback callback;
			private readonly object state;
			private readonly ManualResetEvent done = new ManualResetEvent(false);
			private object result;
			private Exception error;

			public WorkItem(WorkItemCallback callback, object state)
			{
				this.callback = callback;
				this.state = state;
			}

			public bool IsCompleted
			{
				get { return done.WaitOne(0); }
			}

			public void Run()
			{
				try
				{
					result = callback(state);
				}
				catch(Exception x)
				{
					error = x;
				}
				done.Set();
			}

			public object GetResult()
			{
				done.WaitOne();
				if(error != null)
					ExceptionDispatchInfo.Capture(error).Throw();
				return result;
			}
		}
	}
}
