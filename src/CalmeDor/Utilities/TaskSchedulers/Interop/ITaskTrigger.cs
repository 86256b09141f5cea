/*
 * Declares the IUnknown-based interface for one trigger obtained from ITask; settings travel as a
 * TaskTrigger instance passed by pointer, and the text description comes back as a raw pointer for
 * the caller to release.
 */
using System;
using System.Runtime.InteropServices;
using CalmeDor.Utilities.Unmanaged;
using CalmeDor.Utilities.Unmanaged.ComHelpers;
using HResult=CalmeDor.Utilities.Unmanaged.ComHelpers.HResult;

namespace CalmeDor.Utilities.TaskSchedulers.Interop
{
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("148BD52B-A2AB-11CE-B11F-00AA00530503")]
	internal interface ITaskTrigger {
		[PreserveSig]
		HResult SetTrigger([In][MarshalAs(UnmanagedType.LPStruct)] TaskTrigger trigger);
		[PreserveSig]
		HResult GetTrigger([Out][MarshalAs(UnmanagedType.LPStruct)] TaskTrigger trigger);
		[PreserveSig]
		HResult GetTriggerString([MarshalAs(UnmanagedType.SysInt)] out IntPtr trigger);
	}
}
