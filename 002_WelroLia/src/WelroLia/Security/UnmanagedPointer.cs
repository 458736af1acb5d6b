/*
 * Wraps a native pointer together with the method used to allocate it, and frees it with the
 * matching Marshal call when it is disposed or finalized. Dispose sets the pointer to zero, so a
 * second call or a later finalizer does nothing. The implicit conversion to IntPtr lets the
 * wrapper be passed straight to interop calls inside a using block.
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
    internal sealed class UnmanagedPointer : IDisposable
    {
        IntPtr m_ptr;
        AllocMethod m_meth;

        internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
        {
            m_meth = method;
            m_ptr = ptr;
        }
        ~UnmanagedPointer()
        {
            Dispose(false);
        }

        void Dispose(bool disposing)
        {
            if (m_ptr != IntPtr.Zero)
            {
                // Allocation methods other than HGlobal and CoTaskMem are not freed, but the
                // pointer is still cleared.
                if (m_meth == AllocMethod.HGlobal)
                {
                    Marshal.FreeHGlobal(m_ptr);
                }
                else if (m_meth == AllocMethod.CoTaskMem)
                {
                    Marshal.FreeCoTaskMem(m_ptr);
                }
                m_ptr = IntPtr.Zero;
            }
            if (disposing)
            {
                // After an explicit dispose the memory is already freed, so the finalizer is no
                // longer needed.
                GC.SuppressFinalize(this);
            }
        }


        public void Dispose()
        {
            Dispose(true);
        }

        public static implicit operator IntPtr(UnmanagedPointer ptr)
        {
            return ptr.m_ptr;
        }
    }
}
