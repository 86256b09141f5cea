/*
 * Declares an IUnknown-based COM interface for reading and changing one scheduled task: its
 * triggers, run times, idle wait, retries, flags, account, program, parameters, working directory,
 * priority and maximum run time, plus running and stopping it. Every method carries PreserveSig,
 * so failures come back as an HResult value rather than as exceptions, and the caller must check
 * each result. Strings and arrays handed back arrive as raw pointers that the caller reads and
 * releases. Triggers are handled as separate ITaskTrigger objects fetched by index.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Runtime = System.Diagnostics;
using CalmeDor.Utilities.Unmanaged;
using CalmeDor.Utilities.Unmanaged.ComHelpers;
using HResult=CalmeDor.Utilities.Unmanaged.ComHelpers.HResult;

namespace CalmeDor.Utilities.TaskSchedulers.Interop
{
	/// <summary>
	/// Together with ComImport, the CoClass attribute lets C# code write new ITask(), which creates
	/// a TaskClass instance and returns it cast to this interface.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "System")]
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("148BD524-A2AB-11CE-B11F-00AA00530503")]
	[CoClass(typeof(TaskClass))]
	internal interface ITask {
		/// <summary>
		/// Methods are bound to vtable slots in declaration order, so reordering, inserting or
		/// removing any member here makes calls land on the wrong native method.
		/// </summary>
		[PreserveSig]
		HResult CreateTrigger([MarshalAs(UnmanagedType.I2)] out short newTriggerIndex, [MarshalAs(UnmanagedType.Interface)] out ITaskTrigger newTrigger);
		[PreserveSig]
		HResult DeleteTrigger([MarshalAs(UnmanagedType.I2)] short triggerIndex);
		[PreserveSig]
		HResult GetTriggerCount([MarshalAs(UnmanagedType.I2)] out short count);
		[PreserveSig]
		HResult GetTrigger([MarshalAs(UnmanagedType.I2)] short triggerIndex, [MarshalAs(UnmanagedType.Interface)] out ITaskTrigger trigger);
		/// <summary>
		/// Returned as a raw pointer rather than a string, so the marshaler neither copies nor
		/// frees the text; the caller converts it and owns the memory.
		/// </summary>
		[PreserveSig]
		HResult GetTriggerString([MarshalAs(UnmanagedType.I2)] short triggerIndex, [MarshalAs(UnmanagedType.SysInt)] out IntPtr triggerDescription);
		/// <summary>
		/// Both bounds are passed by pointer; count goes in by reference and may come back changed,
		/// and taskTimes points to native memory the caller must read and release.
		/// </summary>
		[PreserveSig]
		HResult GetRunTimes([In][MarshalAs(UnmanagedType.LPStruct)] SystemTimeClass begin, [In][MarshalAs(UnmanagedType.LPStruct)] SystemTimeClass end, [In][Out][MarshalAs(UnmanagedType.I2)] ref short count, [MarshalAs(UnmanagedType.SysInt)] out IntPtr taskTimes);
		/// <summary>
		/// nextRunTime is an instance the caller allocates; the Out attribute makes the marshaler
		/// copy the native fields back into it after the call.
		/// </summary>
		[PreserveSig]
		HResult GetNextRunTime([Out][MarshalAs(UnmanagedType.LPStruct)] SystemTimeClass nextRunTime);
		[PreserveSig]
		HResult SetIdleWait([MarshalAs(UnmanagedType.I2)] short idleMinutes, [MarshalAs(UnmanagedType.I2)] short deadlineMinutes);
		[PreserveSig]
		HResult GetIdleWait([MarshalAs(UnmanagedType.I2)] out short idleMinutes, [MarshalAs(UnmanagedType.I2)] out short deadlineMinutes);
		[PreserveSig]
		HResult Run();
		[PreserveSig]
		HResult Terminate();
		[PreserveSig]
		HResult EditWorkItem([MarshalAs(UnmanagedType.SysInt)] IntPtr parentWindow, [MarshalAs(UnmanagedType.I4)] int reserved);
		[PreserveSig]
		HResult GetMostRecentRunTime([Out][MarshalAs(UnmanagedType.LPStruct)] SystemTimeClass lastRunTime);
		[PreserveSig]
		HResult GetStatus([MarshalAs(UnmanagedType.I4)] out TaskStatus status);
		[PreserveSig]
		HResult GetExitCode([MarshalAs(UnmanagedType.I4)] out int exitCode);
		[PreserveSig]
		HResult SetComment([MarshalAs(UnmanagedType.LPWStr)] string comment);
		[PreserveSig]
		HResult GetComment([MarshalAs(UnmanagedType.SysInt)] out IntPtr comment);
		[PreserveSig]
		HResult SetCreator([MarshalAs(UnmanagedType.LPWStr)] string creator);
		[PreserveSig]
		HResult GetCreator([MarshalAs(UnmanagedType.SysInt)] out IntPtr creator);
		/// <summary>
		/// dataSize is passed separately and is not taken from the array, so it must match data's
		/// length, and as a short it stays at most 32767.
		/// </summary>
		[PreserveSig]
		HResult SetWorkItemData([MarshalAs(UnmanagedType.I2)] short dataSize, [In][MarshalAs(UnmanagedType.LPArray)] byte[] data);
		[PreserveSig]
		HResult GetWorkItemData([MarshalAs(UnmanagedType.I2)] out short dataSize, [MarshalAs(UnmanagedType.SysInt)] out IntPtr data);
		[PreserveSig]
		HResult SetErrorRetryCount([MarshalAs(UnmanagedType.I2)] short retryCount);
		[PreserveSig]
		HResult GetErrorRetryCount([MarshalAs(UnmanagedType.I2)] out short retryCount);
		[PreserveSig]
		HResult SetErrorRetryInterval([MarshalAs(UnmanagedType.I2)] short retryInterval);
		[PreserveSig]
		HResult GetErrorRetryInterval([MarshalAs(UnmanagedType.I2)] out short retryInterval);
		/// <summary>
		/// SetFlags takes the TaskFlags enum while SetTaskFlags below takes a plain int; they are
		/// separate vtable slots, so one cannot stand in for the other.
		/// </summary>
		[PreserveSig]
		HResult SetFlags([MarshalAs(UnmanagedType.I4)] TaskFlags flags);
		[PreserveSig]
		HResult GetFlags([MarshalAs(UnmanagedType.I4)] out TaskFlags flags);
		[PreserveSig]
		HResult SetAccountInformation([MarshalAs(UnmanagedType.LPWStr)] string accountName, [MarshalAs(UnmanagedType.LPWStr)] string password);
		[PreserveSig]
		HResult GetAccountInformation([MarshalAs(UnmanagedType.SysInt)] out IntPtr accountName);
		[PreserveSig]
		HResult SetApplicationName([MarshalAs(UnmanagedType.LPWStr)] string appName);
		[PreserveSig]
		HResult GetApplicationName([MarshalAs(UnmanagedType.SysInt)] out IntPtr appName);
		[PreserveSig]
		HResult SetParameters([MarshalAs(UnmanagedType.LPWStr)] string parameters);
		[PreserveSig]
		HResult GetParameters([MarshalAs(UnmanagedType.SysInt)] out IntPtr parameters);
		[PreserveSig]
		HResult SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string workingDirectory);
		[PreserveSig]
		HResult GetWorkingDirectory([MarshalAs(UnmanagedType.SysInt)] out IntPtr workingDirectory);
		[PreserveSig]
		HResult SetPriority([MarshalAs(UnmanagedType.I4)] Runtime::ProcessPriorityClass priority);
		[PreserveSig]
		HResult GetPriority([MarshalAs(UnmanagedType.I4)] out Runtime::ProcessPriorityClass priority);
		[PreserveSig]
		HResult SetTaskFlags([MarshalAs(UnmanagedType.I4)] int taskFlags);
		[PreserveSig]
		HResult GetTaskFlags([MarshalAs(UnmanagedType.I4)] out int taskFlags);
		[PreserveSig]
		HResult SetMaxRunTime([MarshalAs(UnmanagedType.I4)] int maxRunTime);
		[PreserveSig]
		HResult GetMaxRunTime([MarshalAs(UnmanagedType.I4)] out int maxRunTime);
	}
}
