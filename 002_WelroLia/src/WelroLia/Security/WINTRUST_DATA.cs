/*
 * Sequential Unicode layout of the trust data passed to WinVerifyTrust. The constructor copies a
 * WINTRUST_FILE_INFO into a new HGlobal block stored in pFile, marks the union choice as File, and
 * fills the remaining fields for a silent verify with no revocation checks. Dispose reads the file
 * info back from pFile to release its subject GUID, destroys the marshaled copy and frees the
 * block.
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
    /// <summary>
    /// The structure used to pass information between the application and trust provider when verifying
    /// whether the system trusts a digital certificate, or extracting information from a digitally signed 
    /// object.
    /// </summary>
    /// <remarks>
    ///   http://msdn2.microsoft.com/en-us/library/aa388461.aspx
    /// </remarks>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct WINTRUST_DATA : IDisposable
    {
        /// <summary>
        /// Size, in bytes, of this structure. 
        /// </summary>
        public uint cbStruct;

        /// <summary>
        /// A pointer to a WINTRUST_INFO_STRUCT structure that specifies information about the subject. 
        /// </summary>
        public IntPtr pPolicyCallbackData;

        /// <summary>
        /// A pointer to a structure that includes client-supplied callback functions for success and failure
        /// evaluations. It is optional and can be set to NULL. 
        /// </summary>
        public IntPtr pSIPClientData;

        /// <summary>
        /// Determines how the user interface is to be displayed to the user. 
        /// </summary>
        public UiChoice dwUIChoice;

        /// <summary>
        /// Determines whether revocation checking will occur on the certificate chain, and, if so, whether 
        /// revocation checking will be done for the end certificate only or the entire chain.
        /// </summary>
        public RevocationCheckFlags fdwRevocationChecks;

        /// <summary>
        /// Determines the portion of the WINTRUST_DATA structure that is used.
        /// </summary>
        public UnionChoice dwUnionChoice;

        /// <summary>
        /// IntPtr for one of the following structures:
        ///     WINTRUST_FILE_INFO.cs
        ///     WINTRUST_CATALOG_INFO.cs   (not used)
        ///     WINTRUST_BLOB_INFO.cs (not used)
        ///     WINTRUST_SGNR_INFO.cs (not used)
        ///     WINTRUST_CERT_INFO.cs (not used)
        /// </summary>
        public IntPtr pFile;

        /// <summary>
        /// A DWORD value that is used to determine under what conditions the function will verify the file 
        /// trust and based on ActionIDs that are passed in.
        /// </summary>
        public StateAction dwStateAction;

        /// <summary>
        /// Not used in this interop.
        /// </summary>
        public IntPtr hWVTStateData;

        /// <summary>
        /// Optional value that is not used in this interop.
        /// </summary>
        private IntPtr pwszURLReference;

        /// <summary>
        /// DWORD value that, when combined with the policy GUID that is provided in ActionID, determines 
        /// the policy of the verification action. 
        /// </summary>
        public TrustProviderFlags dwProvFlags;

        /// <summary>
        /// Determines what, if any, user interface is displayed. Sometimes, UIContext is a function of the 
        /// function that is being called.
        /// </summary>
        public UIContext dwUIContext;

        // http://www.pinvoke.net/default.aspx/Structures/WINTRUST_DATA.html
        public WINTRUST_DATA( WINTRUST_FILE_INFO fileInfo )
        {
            // Set to the marshaled size so the native side knows how large a structure it was
            // given.
            this.cbStruct = (uint) Marshal.SizeOf( typeof( WINTRUST_DATA ) );
            // This structure owns pFile, and only Dispose frees it.
            pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            // Passes false because the block was just allocated and holds no earlier structure to
            // release. StructureToPtr also makes a native copy of the path string, which
            // DestroyStructure in Dispose releases.
            Marshal.StructureToPtr( fileInfo, pFile, false );
            // File tells the API that pFile points to a WINTRUST_FILE_INFO; Dispose checks the
            // same value to decide how to release it.
            this.dwUnionChoice = UnionChoice.File;
            // Default stuff :
            pPolicyCallbackData = IntPtr.Zero;
            pSIPClientData = IntPtr.Zero;
            // No dialog is shown, and revocation of the signing certificates is not checked.
            dwUIChoice = UiChoice.NoUI;
            fdwRevocationChecks = RevocationCheckFlags.None;
            dwStateAction = StateAction.Verify;
            hWVTStateData = IntPtr.Zero;
            pwszURLReference = IntPtr.Zero;
            dwProvFlags = TrustProviderFlags.Safer;
            dwUIContext = UIContext.Execute;
        }

        public void Dispose()
        {
            Dispose( true );
        }

        void Dispose( bool disposing )
        {
            // Only a File union holds a WINTRUST_FILE_INFO that may own a subject GUID.
            if( this.dwUnionChoice == UnionChoice.File )
            {
                WINTRUST_FILE_INFO info = (WINTRUST_FILE_INFO) Marshal.PtrToStructure( this.pFile, typeof( WINTRUST_FILE_INFO ) );
                info.Dispose();
                // Releases the native path string inside the marshaled copy before the block
                // itself is freed.
                Marshal.DestroyStructure(this.pFile, typeof( WINTRUST_FILE_INFO ) );
            }
            // Freed for every union choice, since the constructor always allocates pFile.
            Marshal.FreeHGlobal( this.pFile );
        }

    }
}
