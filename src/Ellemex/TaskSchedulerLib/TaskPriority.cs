namespace Ellemex.TaskSchedulerLib
{
	public enum TaskPriority
	{
		/// <summary>
		/// Marks that a priority was never assigned
		/// </summary>
		Invalid = 0,
		/// <summary>
		/// Higher values are more urgent. Invalid is rejected by Add and Remove.
		/// </summary>
		ApplicationIdle,
		ThumbnailExtraction,
		BackgroundScanning,
		FolderWatching,
		Import,
		Render,
		Foreground,
	}
}
