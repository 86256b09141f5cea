/*
 * Declares the IUnknown-based COM interface that sets the computer being scheduled, enumerates
 * work items, and opens, creates, adds, deletes or type-checks tasks by name. As with ITask,
 * PreserveSig turns each result into an HResult to check, and members must stay in vtable order.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Runtime = System.Diagnostics;
using CalmeDor.Utilities.Unmanaged;
using CalmeDor.Utilities.Unmanaged.ComHelpers;
using HResult = CalmeDor.Utilities.Unmanaged.ComHelpers.HResult;

namespace CalmeDor.Utilities.TaskSchedulers.Interop
{
	[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "System")]
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("148BD527-A2AB-11CE-B11F-00AA00530503")]
	[CoClass(typeof(TaskSchedulerClass))]
	internal interface ITaskScheduler {
		[PreserveSig]
		HResult SetTargetComputer([MarshalAs(UnmanagedType.LPWStr)] string name);
		
		[PreserveSig]
		HResult GetTargetComputer([MarshalAs(UnmanagedType.SysInt)] out IntPtr name);
		
		[PreserveSig]
		HResult Enum([MarshalAs(UnmanagedType.Interface)] out IEnumWorkItems items);

		/// <summary>
		/// riid is passed by ref so COM receives a pointer to the GUID, and the object returned is
		/// wrapped as ITask.
		/// </summary>
		[PreserveSig]
		HResult Activate([MarshalAs(UnmanagedType.LPWStr)] string name,
				  [In, MarshalAs(UnmanagedType.Struct)] ref System.Guid riid, [MarshalAs(UnmanagedType.Interface)] out ITask activated);

		[PreserveSig]
		HResult Delete([MarshalAs(UnmanagedType.LPWStr)] string name);

		[PreserveSig]
		HResult NewWorkItem([MarshalAs(UnmanagedType.LPWStr)] string taskName,
					 [In, MarshalAs(UnmanagedType.Struct)] ref System.Guid clsid,
					 [In, MarshalAs(UnmanagedType.Struct)] ref System.Guid riid,
					 [MarshalAs(UnmanagedType.Interface)] out ITask activated);

		[PreserveSig]
		HResult AddWorkItem([MarshalAs(UnmanagedType.LPWStr)] string taskName, [MarshalAs(UnmanagedType.Interface)] ITask workItem);

		/// <summary>
		/// With no out value, the answer is carried in the HResult itself, such as OK or False.
		/// </summary>
		[PreserveSig]
		HResult IsOfType([MarshalAs(UnmanagedType.LPWStr)] string name, [In, MarshalAs(UnmanagedType.Struct)] ref System.Guid riid);
	}
}
