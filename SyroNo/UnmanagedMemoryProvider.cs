using System.Runtime.InteropServices;

namespace SyroNo
{
    /// <summary>A wrapper class for <see cref="Marshal.AllocHGlobal(int)"/> and <see cref="Marshal.FreeHGlobal(IntPtr)"/>.</summary>
    public class UnmanagedMemoryProvider : IDisposable
    {
        /// <summary>The pointer to the unmanaged memory.</summary>
        public IntPtr Pointer { get; }

        /// <summary>
        /// This shared flag stops the memory from being freed twice by Dispose and the finalizer.
        /// </summary>
        private bool m_Disposed;

        /// <summary>Allocates the given number of bytes of unmanaged memory.</summary>
        public UnmanagedMemoryProvider(int size)
        {
            Pointer = Marshal.AllocHGlobal(size);
        }

        /// <summary>Releases the unmanaged memory.</summary>
        public void Dispose()
        {
            if (!m_Disposed)
            {
                Marshal.FreeHGlobal(Pointer);
                m_Disposed = true;
            }
        }

        /// <summary>Releases the unmanaged memory if it has not been released yet.</summary>
        ~UnmanagedMemoryProvider()
        {
            // The finalizer still runs after Dispose, but the flag turns it into a no-op.
            if (!m_Disposed)
            {
                Marshal.FreeHGlobal(Pointer);
                m_Disposed = true;
            }
        }
    }
}
