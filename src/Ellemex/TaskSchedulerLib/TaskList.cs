using System.Collections.Generic;
using System.Linq;

namespace Ellemex.TaskSchedulerLib
{
	class TaskList
	{
		readonly object sync = new object();

		/// <summary>
		/// Keys are kept in descending priority. Each list is first in, first out.
		/// </summary>
		readonly SortedList<TaskPriority, List<Task>> priorityQueues =
			new SortedList<TaskPriority, List<Task>>(new TaskPriorityComparer());

		internal void Add(Task task, TaskPriority priority)
		{
			lock (sync)
			{
				GetPriorityQueue(priority).Add(task);
			}
		}

		internal bool Remove(Task task, TaskPriority priority)
		{
			bool success;
			lock (sync)
			{
				// The other lists are searched too, since a Priority set on another thread is
				// stored before the task is moved. Returns false when the task is in no list.
				success = GetPriorityQueue(priority).Remove(task) || priorityQueues.Values.Any(queue => queue.Remove(task));
			}
			return success;
		}

		internal void ChangeTaskPriority(Task task, TaskPriority oldValue, TaskPriority newValue)
		{
			lock (sync)
			{
				// The lock is reentrant, so the move is atomic. A task that is no longer queued
				// under oldValue (finished or removed) is not added back.
				if (Remove(task, oldValue))
					Add(task, newValue);
			}
		}

		internal bool Peek(out Task task)
		{
			lock (sync)
			{
				// First task of the most urgent non-empty list. Empty lists stay and are skipped.
				task = Tasks.FirstOrDefault();
				return task != null;
			}
		}

		IEnumerable<Task> Tasks
		{
			get { return from queue in priorityQueues.Values from task in queue select task; }
		}

		List<Task> GetPriorityQueue(TaskPriority priority)
		{
			List<Task> queue = null;
			if (!priorityQueues.TryGetValue(priority, out queue))
			{
				queue = new List<Task>();
				priorityQueues.Add(priority, queue);
			}
			return queue;
		}

		public void Shutdown()
		{
			// Not locked, since the scheduler thread has already stopped.
			foreach (var task in Tasks)
				task.Dispose();
		}

		internal int Count
		{
			get
			{
				lock (sync)
				{
					return priorityQueues.Sum(queue => queue.Value.Count);
				}
			}
		}
	}
}
