/*
 * Sequential Unicode layout of the native file-info structure that WinVerifyTrust reads through
 * WINTRUST_DATA. The constructor records the structure's own marshaled size and the file path. It
 * allocates an HGlobal copy of the subject GUID only when the GUID is not empty, and Dispose frees
 * that copy.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

//
// Provide Win32 structures and constants needed for Authenticode verification.
//
namespace WelroLia.Security
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct WINTRUST_FILE_INFO : IDisposable
    {
        public uint cbStruct;
        [MarshalAs(UnmanagedType.LPTStr)] public string pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;

        public WINTRUST_FILE_INFO(string fileName, Guid subject)
        {
            // Uses the marshaled size rather than the managed one, since the native side reads
            // this value.
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            pcwszFilePath = fileName;
            if (subject != Guid.Empty)
            {
                pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, pgKnownSubject, true);
            }
            else
            {
                pgKnownSubject = IntPtr.Zero;
            }
            hFile = IntPtr.Zero;
        }
        public void Dispose()
        {
            Dispose( true );
        }

        void Dispose( bool disposing )
        {
            // Nothing is freed when no subject GUID was allocated, as happens for Guid.Empty.
            if( this.pgKnownSubject != IntPtr.Zero )
            {
                Marshal.DestroyStructure( this.pgKnownSubject, typeof( Guid ) );
                Marshal.FreeHGlobal( this.pgKnownSubject );
            }
        }

    }
}
