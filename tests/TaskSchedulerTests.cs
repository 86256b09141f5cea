/*
 * xUnit tests that check a priority-based TaskScheduler from outside, through its Add, Remove,
 * Shutdown, Count and TaskCompleted members. Most tests first call Hold to occupy the scheduler
 * thread with a gated task, add more tasks while it is blocked, and then set the gate. Each test
 * waits on a task's Disposed event to know the work has finished. Completion reports are gathered
 * in lists or dictionaries under a lock, because the running task reports from another thread.
 * Most tests end with Shutdown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Ellemex.TaskSchedulerLib;
using Xunit;

namespace Ellemex.Tests
{
	public class TaskSchedulerTests
	{
		/// <summary>
		/// Bounds every wait, so a hung scheduler fails the test instead of blocking it.
		/// </summary>
		static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

		/// <summary>
		/// Counts its chunks; each chunk waits on the gate, if one is given.
		/// </summary>
		class TestTask : Task
		{
			readonly ManualResetEventSlim gate;
			/// <summary>
			/// ProcessChunk returns true while chunks remain, so with chunks 3 it returns true,
			/// true, false and runs three times. With int.MaxValue the task practically never ends.
			/// </summary>
			int chunksLeft;

			public TestTask(TaskPriority priority, int chunks = 1, ManualResetEventSlim gate = null)
				: base(priority)
			{
				chunksLeft = chunks;
				this.gate = gate;
			}

			public int Calls;
			public readonly ManualResetEventSlim Entered = new ManualResetEventSlim();
			public readonly ManualResetEventSlim Disposed = new ManualResetEventSlim();

			protected override bool ProcessChunk()
			{
				Calls++;
				// Entered is set before the gate wait, so Hold knows the chunk has started even
				// while the gate is still closed.
				Entered.Set();
				if (gate != null)
					gate.Wait();
				return --chunksLeft > 0;
			}

			protected override void Dispose(bool disposing)
			{
				base.Dispose(disposing);
				// Set after base.Dispose, so a waiter that wakes on Disposed sees the task fully
				// disposed.
				Disposed.Set();
			}
		}

		/// <summary>
		/// A type of its own, so its full name can be found in the trace text.
		/// </summary>
		class DroppedTask : TestTask
		{
			public DroppedTask() : base(TaskPriority.Import) { }
		}

		class Listener : TraceListener
		{
			public readonly StringBuilder Text = new StringBuilder();
			/// <summary>
			/// Locks because the finalizer thread may write here.
			/// </summary>
			public override void Write(string message) { lock (Text) Text.Append(message); }
			public override void WriteLine(string message) { Write(message + "\n"); }
		}

		static List<Task> RecordFinished(TaskScheduler scheduler)
		{
			var finished = new List<Task>();
			scheduler.TaskCompleted += (sender, e) => { lock (finished) finished.Add(e.Task); };
			return finished;
		}

		/// <summary>
		/// Adds a task, Foreground unless given, whose chunk holds the scheduler thread until gate is set.
		/// </summary>
		static TestTask Hold(TaskScheduler scheduler, ManualResetEventSlim gate, int chunks = 1, TaskPriority priority = TaskPriority.Foreground)
		{
			var holder = new TestTask(priority, chunks, gate);
			scheduler.Add(holder);
			// Once Entered is set, the holder is running rather than queued, so the order of later
			// tasks depends only on the queue.
			Assert.True(holder.Entered.Wait(Timeout));
			return holder;
		}

		[Fact]
		public void RunsMostUrgentFirstAndInOrderOfAddingWithinAPriority()
		{
			var scheduler = new TaskScheduler();
			var finished = RecordFinished(scheduler);
			var gate = new ManualResetEventSlim();
			var holder = Hold(scheduler, gate);

			var idle = new TestTask(TaskPriority.ApplicationIdle);
			var render = new TestTask(TaskPriority.Render, chunks: 3);
			var import = new TestTask(TaskPriority.Import);
			var render2 = new TestTask(TaskPriority.Render);
			foreach (var task in new[] { idle, render, import, render2 })
				scheduler.Add(task);
			// Five, not four: the count includes the running holder.
			Assert.Equal(5, scheduler.Count);

			gate.Set();
			// idle has the lowest priority and finishes last. Its completion report comes before
			// its disposal, so once it is disposed the list is complete.
			Assert.True(idle.Disposed.Wait(Timeout));

			// All three render chunks run before render2 finishes, and render2 runs before the
			// less urgent import.
			Assert.Equal(new Task[] { holder, render, render2, import, idle }, finished);
			Assert.Equal(3, render.Calls);
			Assert.Equal(0, scheduler.Count);
			scheduler.Shutdown();
		}

		[Fact]
		public void ReportsCompletionToTheTaskThenTheSchedulerOnceThenDisposes()
		{
			var scheduler = new TaskScheduler();
			var task = new TestTask(TaskPriority.Import);
			var log = new List<string>();
			task.Completed += (sender, e) => log.Add("task, disposed: " + task.Disposed.IsSet);
			scheduler.TaskCompleted += (sender, e) => log.Add("scheduler, disposed: " + task.Disposed.IsSet);

			scheduler.Add(task);
			Assert.True(task.Disposed.Wait(Timeout));
			// A second report after disposal adds nothing to the log.
			task.ReportTaskCompleted();

			// Both handlers saw Disposed unset, so the task's own event fires first, then the
			// scheduler's, and disposal comes after both.
			Assert.Equal(new[] { "task, disposed: False", "scheduler, disposed: False" }, log);
			scheduler.Shutdown();
		}

		[Fact]
		public void RemoveCancelsAQueuedTaskAtOnceAndTheRunningOneAfterItsChunk()
		{
			var scheduler = new TaskScheduler();
			var reportThreads = new Dictionary<Task, int>();
			scheduler.TaskCompleted += (sender, e) => { lock (reportThreads) reportThreads.Add(e.Task, Environment.CurrentManagedThreadId); };
			var gate = new ManualResetEventSlim();
			var holder = Hold(scheduler, gate, chunks: 2, priority: TaskPriority.Render);
			var queued = new TestTask(TaskPriority.Import);
			scheduler.Add(queued);

			scheduler.Remove(queued);
			Assert.True(queued.Disposed.IsSet);
			// A queued task is disposed and reported at once, on the thread that removed it.
			Assert.Equal(Environment.CurrentManagedThreadId, reportThreads[queued]);
			Assert.Equal(1, scheduler.Count);

			// A more urgent task heads the queue while the holder's chunk still runs.
			scheduler.Add(new TestTask(TaskPriority.Foreground));
			// The holder is mid-chunk, so removal can only take effect after that chunk returns.
			// Its second chunk never runs, which is why Calls ends at 1.
			scheduler.Remove(holder);
			Assert.False(holder.Disposed.IsSet);
			gate.Set();
			Assert.True(holder.Disposed.Wait(Timeout));

			Assert.Equal(0, queued.Calls);
			Assert.Equal(1, holder.Calls);
			// The running task is reported from the scheduler thread.
			Assert.NotEqual(Environment.CurrentManagedThreadId, reportThreads[holder]);
			scheduler.Shutdown();
		}

		[Fact]
		public void ChangingPriorityMovesAQueuedTaskAndLeavesAFinishedOneOut()
		{
			var scheduler = new TaskScheduler();
			var finished = RecordFinished(scheduler);
			var gate = new ManualResetEventSlim();
			Hold(scheduler, gate);
			var idle = new TestTask(TaskPriority.ApplicationIdle);
			var import = new TestTask(TaskPriority.Import);
			scheduler.Add(idle);
			scheduler.Add(import);

			// Raising a queued task's priority moves it ahead of import.
			idle.Priority = TaskPriority.Render;
			gate.Set();
			Assert.True(import.Disposed.Wait(Timeout));
			Assert.True(finished.IndexOf(idle) < finished.IndexOf(import));

			// Changing a finished task's priority does not queue it again. Count stays 0 and idle
			// still has only one call.
			idle.Priority = TaskPriority.Foreground;
			Assert.Equal(0, scheduler.Count);
			var later = new TestTask(TaskPriority.ApplicationIdle);
			scheduler.Add(later);
			Assert.True(later.Disposed.Wait(Timeout));

			Assert.Equal(1, idle.Calls);
			// Four reports: the holder, idle, import and later.
			Assert.Equal(4, finished.Count);
			scheduler.Shutdown();
		}

		[Fact]
		public void ShutdownDisposesQueuedTasksWithoutReportAndIgnoresLaterAdds()
		{
			var scheduler = new TaskScheduler();
			var finished = RecordFinished(scheduler);
			// Never finishes, so the queued task behind it never runs.
			var endless = new TestTask(TaskPriority.Foreground, int.MaxValue);
			var queued = new TestTask(TaskPriority.Import);
			scheduler.Add(endless);
			scheduler.Add(queued);

			scheduler.Shutdown();
			// A second Shutdown is tolerated.
			scheduler.Shutdown();
			var count = scheduler.Count;
			var late = new TestTask(TaskPriority.Import);
			scheduler.Add(late);
			// The scheduler ignores late, so the test disposes it itself.
			late.Dispose();

			// Shutdown disposes even the running endless task, and reports none of the tasks.
			Assert.True(endless.Disposed.IsSet);
			Assert.True(queued.Disposed.IsSet);
			Assert.Equal(0, queued.Calls);
			Assert.Empty(finished);
			Assert.Equal(count, scheduler.Count);
		}

		/// <summary>
		/// NoInlining keeps the only reference in a separate frame, so the object is unreachable
		/// when the caller collects.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void DropTask()
		{
			new DroppedTask();
		}

		[Fact]
		public void ReportsATaskThatWasNeverDisposed()
		{
			var listener = new Listener();
			Trace.Listeners.Add(listener);
			try
			{
				DropTask();
				GC.Collect();
				// Waits for finalizers so the trace is written before the assertion.
				GC.WaitForPendingFinalizers();
			}
			finally
			{
				// Removed in finally so the global listener list is restored even on failure.
				Trace.Listeners.Remove(listener);
			}

			Assert.Contains(typeof(DroppedTask).FullName, listener.Text.ToString());
		}

		[Fact]
		public void RejectsNullAndInvalidPriority()
		{
			var scheduler = new TaskScheduler();
			// The invalid task is never accepted, so using disposes it.
			using (var invalid = new TestTask(TaskPriority.Invalid))
			{
				Assert.Throws<ArgumentNullException>(() => scheduler.Add(null));
				Assert.Throws<ArgumentNullException>(() => scheduler.Remove(null));
				Assert.Throws<ArgumentException>(() => scheduler.Add(invalid));
				// Invalid priority is rejected by Remove as well as by Add.
				Assert.Throws<ArgumentException>(() => scheduler.Remove(invalid));
			}
			scheduler.Shutdown();
		}
	}
}
