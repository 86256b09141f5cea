using System.Diagnostics;

namespace Ellemex.Library.Extensions
{
	public static class CustomExtensions
	{
		/// <summary>
		/// Reports an object whose Dispose was never called. Runs on the finalizer thread,
		/// so it only traces and never throws.
		/// </summary>
		public static void ObjectNotDisposedError(this object obj)
		{
			Trace.TraceError("An object of type {0} was never disposed.", obj.GetType().FullName);
		}
	}
}
