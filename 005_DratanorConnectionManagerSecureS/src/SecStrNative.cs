using System;

namespace Dratanor.ConnectionManager.SecureStrings
{
    /// <summary>
    /// P/Invoke declarations for platform-specific secure string implementations.
    /// </summary>
    public static class SecStrNative
    {
        /// <summary>
        /// Link to the platform-specific secure string libraries.
        /// </summary>
        private const string LibName = "secstr";

        /// <summary>
        /// Allocates unmanaged memory for a secure string.
        /// </summary>
        /// <param name="len">The length of memory to allocate in bytes.</param>
        /// <returns>Pointer to allocated memory or IntPtr.Zero on failure.</returns>
        [System.Runtime.InteropServices.DllImport(LibName, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern IntPtr secstr_alloc(int len);

        /// <summary>
        /// Frees unmanaged memory.
        /// </summary>
        /// <param name="buffer">Pointer to memory to free.</param>
        /// <param name="len">Number of bytes to free.</param>
        [System.Runtime.InteropServices.DllImport(LibName, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void secstr_free(IntPtr buffer, int len);

        /// <summary>
        /// Copies memory from source to destination.
        /// </summary>
        /// <param name="dest">Destination pointer.</param>
        /// <param name="src">Source pointer.</param>
        /// <param name="len">Number of bytes to copy.</param>
        [System.Runtime.InteropServices.DllImport(LibName, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void secstr_copy(IntPtr dest, IntPtr src, int len);

        /// <summary>
        /// Obfuscates the memory.
        /// </summary>
        /// <param name="buffer">Pointer to data to obfuscate.</param>
        /// <param name="len">Number of bytes to obfuscate.</param>
        [System.Runtime.InteropServices.DllImport(LibName, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void secstr_obfuscate(IntPtr buffer, int len);

        /// <summary>
        /// Restores (deobfuscates) the memory.
        /// </summary>
        /// <param name="buffer">Pointer to obfuscated data.</param>
        /// <param name="len">Number of bytes to restore.</param>
        /// <remarks>
        /// Calling this on non-obfuscated memory will corrupt the data.
        /// </remarks>
        [System.Runtime.InteropServices.DllImport(LibName, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void secstr_restore(IntPtr buffer, int len);

        /// <summary>
        /// Clears memory (secure memset alternative).
        /// </summary>
        /// <param name="buffer">Pointer to memory to clear.</param>
        /// <param name="len">Number of bytes to clear.</param>
        [System.Runtime.InteropServices.DllImport(LibName, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void secstr_clear(IntPtr buffer, int len);
    }
}
