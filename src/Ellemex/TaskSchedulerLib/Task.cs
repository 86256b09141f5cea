/*
 * Defines work that a scheduler runs in chunks: the scheduler calls InternalProcessChunk
 * repeatedly, which skips ProcessChunk once Abort is called. A subclass fires Completed once
 * through ReportTaskCompleted. Setting Priority passes old and new values to the owning scheduler
 * so it can requeue the task.
 */
using System;
using Ellemex.Library.Extensions;

namespace Ellemex.TaskSchedulerLib
{
	public class TaskCompletedEventArgs : EventArgs
	{
		public TaskCompletedEventArgs(Task task)
		{
			Task = task;
		}

		public Task Task { get; private set; }
	}

	public abstract class Task : IDisposable
	{
		public event EventHandler<TaskCompletedEventArgs> Completed;

		TaskPriority priority;

		protected Task(TaskPriority priority)
		{
			this.priority = priority;
		}

		public TaskScheduler Owner { get; internal set; }

		public TaskPriority Priority
		{
			get { return priority; }
			set
			{
				// Equal values return early, so the owner is not asked to requeue.
				if (priority != value)
				{
					var oldPriority = priority;
					priority = value;

					if (Owner != null)
						Owner.ChangeTaskPriority(this, oldPriority, value);
				}
			}
		}

		public bool IsAborted { get; private set; }

		public void Abort()
		{
			IsAborted = true;
		}

		/// <summary>
		/// Called by the scheduler and should not be called otherwise
		/// </summary>
		internal bool InternalProcessChunk()
		{
			if (IsAborted) return false;

			return ProcessChunk();
		}

		/// <summary>
		/// Should only be called once by an inheriting class after finishing processing
		/// </summary>
		public void ReportTaskCompleted()
		{
			var handler = Completed;
			// Clearing the event before invoking makes a second call fire no handlers.
			Completed = null;

			if (handler != null)
				handler(this, new TaskCompletedEventArgs(this));
		}

		protected abstract bool ProcessChunk();

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Reached only from the finalizer, meaning Dispose was never called.
			if (!disposing)
				this.ObjectNotDisposedError();
		}

		~Task()
		{
			Dispose(false);
		}
		#endregion
	}
}
