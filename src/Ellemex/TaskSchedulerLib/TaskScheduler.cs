using System;
using System.Threading;
using SuppressMessageAttribute = System.Diagnostics.CodeAnalysis.SuppressMessageAttribute;

namespace Ellemex.TaskSchedulerLib
{
	/// <summary>
	/// A scheduler based on a thread and a queue of tasks. Once Shutdown() is called,
	/// calling any other methods of this class is illegal.
	/// If this class is garbage collected, it will not destroy the scheduler thread.
	/// Although Shutdown() is idempotent, other methods are not guaranteed to function
	/// correctly if called concurrently.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Does not apply to singletons")]
	public class TaskScheduler
	{
		readonly TaskList activeTasks = new TaskList();
		readonly Thread schedulerThread;
		int numberOfCallsToShutdown;
		// The task whose chunk the scheduler thread runs, or ran last. Set and read under sync.
		Task currentTask;

		/// <summary>
		/// Syncs access so tasksAvailableEvent will not be Closed while it is fired.
		/// Used to read inner state of the scheduler, but several methods are not synchronized
		/// (only Shutdown and Add synchronize access to tasksAvailableEvent).
		/// </summary>
		readonly Object sync = new Object();

		// Not readonly because this field is closed on shutdown
		ManualResetEvent tasksAvailableEvent = new ManualResetEvent(initialState: false);
		
		public event EventHandler<TaskCompletedEventArgs> TaskCompleted;
		
		public TaskScheduler()
		{
			// Lowest priority keeps chunks from competing with other threads, and a background
			// thread does not keep the process alive.
			schedulerThread = new Thread(SchedulerThread)
				{
					Priority = ThreadPriority.Lowest,
					IsBackground = true,
					Name = GetType().Name
				};
			schedulerThread.Start();
		}

		bool ShouldTerminate
		{
			get { return numberOfCallsToShutdown != 0; }
		}

		void SchedulerThread()
		{
			// WaitOne blocks until Add or Shutdown sets the event. ShouldTerminate lets a Shutdown
			// wake-up end the loop.
			while (!ShouldTerminate && tasksAvailableEvent.WaitOne())
			{
				// Reset before draining, so a Set from an Add during the drain is kept and the
				// loop runs again.
				tasksAvailableEvent.Reset();

				Task task;
				// Peek is repeated after every chunk, so a more urgent task added meanwhile goes
				// next.
				while (!ShouldTerminate && activeTasks.Peek(out task))
				{
					lock (sync)
						currentTask = task;
					bool hasMoreCalculations = task.InternalProcessChunk();

					// Remove succeeds once, so the report and Dispose happen only once per task.
					if (!hasMoreCalculations && activeTasks.Remove(task, task.Priority))
					{
						ReportTaskCompleted(task);
						task.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Should be called only once before destroying this instance.
		/// Stops the internal thread and disposes of all remaining tasks.
		/// Calling Shutdown multiple times, or when not needed is legal.
		/// It is not legal, however, to call Shutdown concurrently.
		/// </summary>
		public void Shutdown()
		{
			// Only the first call tears down; later calls return at once.
			if (Interlocked.Increment(ref numberOfCallsToShutdown) == 1)
			{
				tasksAvailableEvent.Set();
				// Join before Close, so the thread never waits on a closed handle.
				schedulerThread.Join();
				lock (sync)
				{
					// Under sync, so Add and Remove never see a closed event. Null marks shutdown.
					tasksAvailableEvent.Close();
					tasksAvailableEvent = null;
				}
				// Runs after the thread has stopped. Remaining tasks are disposed without a
				// completion report.
				activeTasks.Shutdown();
			}
		}

		/// <summary>
		/// Adds a task for processing. All task's properties must be set
		/// BEFORE adding it, since processing may start immediately and
		/// setting some properties may not be legal.
		/// Accessing the task after adding it here is also undefined.
		/// </summary>
		/// <param name="item">Task to add</param>
		public void Add(Task item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			if (item.Priority == TaskPriority.Invalid)
				throw new ArgumentException("Invalid Priority", "item");

			lock (sync)
			{
				// Check if application is shutting down
				if (tasksAvailableEvent == null)
					return;
				// Owner is set before queuing, so later priority changes reach this list.
				item.Owner = this;
				activeTasks.Add(item, item.Priority);

				tasksAvailableEvent.Set();
			}
		}

		/// <summary>
		/// Most often called from the task's Dispose.
		/// </summary>
		/// <param name="item"></param>
		public void Remove(Task item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			if (item.Priority == TaskPriority.Invalid)
				throw new ArgumentException("Invalid Priority", "item");

			// We can't remove the task while processing it.
			// Instead, just mark it as aborted. The scheduler thread will
			// remove it and dispose when encountering the task next.
			item.Abort();

			bool shouldReportAbortion = false;
			lock (sync)
			{
				// Check if application is shutting down
				if (tasksAvailableEvent != null)
				{
					// Check if item is not the current task
					// That one is left to the thread, which sees IsAborted, even when a more urgent
					// task now heads the list.
					if (item != currentTask)
					{
						// Item is not currently processed, so we can safely remove it and dispose it
						shouldReportAbortion = activeTasks.Remove(item, item.Priority);
					}
				}
			}

			// if the task is not going to be removed by the scheduler thread, we must report a cancellation
			if (shouldReportAbortion)
			{
				// Runs outside the lock, so handlers never hold sync.
				ReportTaskCompleted(item);
				item.Dispose();
			}
		}

		void ReportTaskCompleted(Task task)
		{
			// The task's own subscribers are called before the scheduler's TaskCompleted.
			task.ReportTaskCompleted();

			var handler = TaskCompleted;
			if (handler != null)
				handler(this, new TaskCompletedEventArgs(task));
		}

		/// <summary>
		/// Called from the Priority setter on the caller's thread.
		/// </summary>
		internal void ChangeTaskPriority(Task task, TaskPriority oldValue, TaskPriority newValue)
		{
			// Changing the priority will take effect only after the remaining chunks of the task
			// are processed. This may take some time if the owner is low priority.
			activeTasks.ChangeTaskPriority(task, oldValue, newValue);
		}

		public int Count
		{
			get { return activeTasks.Count; }
		}
	}
}
