/*
 * Declares a COM interface for a shell shortcut object so managed code can call it by dispatch ID.
 * Callers read the shortcut's full name, set its description, icon location and target path, then
 * call Save to persist them. The interface is marked ComImport and has no managed implementation,
 * so an instance has to come from a COM object that implements it.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{

	/// <summary>
	/// DefaultMember makes FullName the default property. The Guid must match the COM interface
	/// identifier, or casting a COM object to this type fails.
	/// </summary>
	[ComImport, DefaultMember("FullName"), Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
	public interface IWshShortcut
	{
		/// <summary>
		/// Each accessor is InternalCall with a runtime code type, so it has no managed body and
		/// the runtime forwards the call to the COM object. The DispId on the property and on its
		/// accessors must match, or the call reaches the wrong member.
		/// </summary>
		[DispId(0)]
		string FullName { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)] get; }
		[DispId(0x3e9)]
		string Description  { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3e9)]  get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3e9)]  set; }
		[DispId(0x3eb)]
		string IconLocation { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3eb)]  get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3eb)]  set; }
		[DispId(0x3ed)]
		string TargetPath  { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3ed)]  get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3ed)]  set; }
		/// <summary>
		/// Property setters only change the object in memory. Save has to be called after them for
		/// the changes to take effect.
		/// </summary>
		[DispId(0x7d1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void Save();
	}
}
