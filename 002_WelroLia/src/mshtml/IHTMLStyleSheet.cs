/*
 * Declares a minimal COM interop view of an MSHTML style sheet interface exposing only cssText as
 * a BSTR, matched to the full interface by its Guid.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

#pragma warning disable 1591

namespace mshtml
{
	[ComImport, CompilerGenerated, TypeIdentifier, Guid("3050F2E3-98B5-11CF-BB82-00AA00BDCE0B")]
	public interface IHTMLStyleSheet
	{
		[SpecialName]
		void _VtblGap1_18();

		[DispId(1014)]
		string cssText
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1014)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(1014)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}
	}
}

#pragma warning restore 1591
