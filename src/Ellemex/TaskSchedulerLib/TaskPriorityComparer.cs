/*
 * Orders task priorities from highest to lowest value.
 */
using System.Collections.Generic;

namespace Ellemex.TaskSchedulerLib
{
	class TaskPriorityComparer : IComparer<TaskPriority>
	{
		#region IComparer<TaskPriority> Members

		public int Compare(TaskPriority x, TaskPriority y)
		{
			// Negation puts Foreground before ApplicationIdle.
			return -((int)x).CompareTo((int)y);
		}

		#endregion
	}
}
