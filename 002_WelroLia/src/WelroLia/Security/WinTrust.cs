/*
 * Checks a file's Authenticode signature by calling WinVerifyTrust from Wintrust.dll with the
 * generic verify action. The private overload builds the file info and trust data structures. It
 * copies the action GUID and the trust data into HGlobal blocks owned by UnmanagedPointer
 * wrappers, then returns the raw result. IsTrusted turns that result into a bool. The call passes
 * no window handle, and the trust data asks for no UI.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;

namespace WelroLia.Security
{
    /// <summary>
    /// This class is used to determine trust relationship of Authenticode signed files.
    /// </summary>
    public static class WinTrust
    {
        [DllImport("Wintrust.dll", PreserveSig=true, SetLastError=false)]
        private static extern uint WinVerifyTrust( IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData );

        /// <summary>
        /// Call the Win32 WinVerifyTrust function to verify an Authenticode file signature.
        /// </summary>
        /// <param name="fileName">The path of the file to be trusted.</param>
        /// <returns>An unsigned integer representing the WinVerifyTrust return value.</returns>
        // http://www.pinvoke.net/default.aspx/wintrust.WinVerifyTrust
        private static uint WinVerifyTrust( string fileName )
        {
            // The action GUID is copied into unmanaged memory below, because the API takes a
            // pointer to it.
            Guid wintrust_action_generic_verify_v2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
            uint result = 0;
            // Guid.Empty means no known subject type is given, so WINTRUST_FILE_INFO allocates
            // nothing for it. The using blocks free both HGlobal blocks when the call returns or
            // throws.
            using( WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty) )
            using( UnmanagedPointer guidPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))), AllocMethod.HGlobal ))
            using( UnmanagedPointer wvtDataPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))), AllocMethod.HGlobal ))
            {
                WINTRUST_DATA wvtData = new WINTRUST_DATA( fileInfo );
                IntPtr pGuid = (IntPtr) guidPtr;
                IntPtr pWVTData = (IntPtr) wvtDataPtr;
                Marshal.StructureToPtr( wintrust_action_generic_verify_v2, pGuid, true );
                Marshal.StructureToPtr( wvtData, pWVTData, true );
                // Passes IntPtr.Zero as the window handle; the NoUI choice set in WINTRUST_DATA
                // keeps any dialog from being shown.
                result = WinVerifyTrust( IntPtr.Zero, pGuid, pWVTData );
            }
            return result;
        }

        /// <summary>
        /// Verify that the file has a valid Authenticode signature.
        /// </summary>
        /// <param name="fileName">Path to the file to be verified.</param>
        /// <returns>True if the signature is valid and the signer is trusted. Otherwise, false.</returns>
        public static bool IsTrusted( string fileName )
        {
            bool result = false;
            uint rc = WinVerifyTrust( fileName );
            // Only a zero return counts as trusted; any nonzero code gives false.
            if( rc == 0 )
            {
                result = true;
            }
            return result;
        }

    }
}
