using System;
using System.Buffers;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratanor.ConnectionManager.SecureStrings
{
    /// <summary>
    /// Platform-agnostic encrypted string wrapper that never exposes content as CLR strings.
    /// All content scopes are zero-allocation with automatic cleanup.
    /// </summary>
    public sealed class SecStr : IDisposable, IEquatable<SecStr>
    {
        /// <summary>
        /// Maximum stack allocation for zero-allocation hot path
        /// </summary>
        private const int StackAllocThreshold = 256;

        /// <summary>
        /// Pointer to encrypted buffer in unmanaged memory (native returns IntPtr)
        /// </summary>
        private IntPtr _buffer;
        
        /// <summary>
        /// Length of the encrypted content
        /// </summary>
        private int _length;

        /// <summary>
        /// Cached hash code computed from original content (before encryption)
        /// </summary>
        private int _contentHash;

        /// <summary>
        /// Disposal flag
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Gets the length of the encrypted content in bytes
        /// </summary>
        public int Length => _length;

        /// <summary>
        /// Lock object for thread-safety during Use* operations and disposal
        /// </summary>
        private readonly object _lock = new();

        /// <summary>
        /// Creates a new SecStr from a plain text string.
        /// The plain text is immediately encrypted and can optionally be cleared by the caller.
        /// </summary>
        /// <param name="plainText">The plain text to encrypt</param>
        /// <exception cref="OutOfMemoryException">If memory allocation fails</exception>
        public SecStr(ReadOnlySpan<char> plainText)
        {
            // Empty input allocates no native buffer and leaves the hash at 0, so every method
            // checks _length == 0 before touching _buffer.
            if (plainText.IsEmpty)
            {
                _length = 0;
                _buffer = IntPtr.Zero;
                return;
            }

            unsafe
            {
                fixed (char* ptr = &plainText.GetPinnableReference())
                {
                    // _length counts UTF-8 bytes, not chars: a 5-char string with one accented
                    // letter needs 6 bytes, and Length reports 6.
                    _length = Encoding.UTF8.GetByteCount(ptr, plainText.Length);
                }
            }

            // The buffer is sized to exactly the measured byte count, so the encode below fills it
            // with no slack.
            _buffer = SecStrNative.secstr_alloc(_length);
            if (_buffer == IntPtr.Zero)
            {
                throw new OutOfMemoryException("Failed to allocate unmanaged memory");
            }

            unsafe
            {
                fixed (char* ptr = &plainText.GetPinnableReference())
                {
                    Encoding.UTF8.GetBytes(ptr, plainText.Length, (byte*)_buffer, _length);
                }
            }

            // Compute and cache hash from original content before obfuscation
            _contentHash = ComputeContentHash(_buffer, _length);

            // Encrypt
            SecStrNative.secstr_obfuscate(_buffer, _length);
        }

        /// <summary>
        /// Creates a new SecStr from a string (convenience overload)
        /// For maximum security, prefer the ReadOnlySpan&lt;char&gt; constructor
        /// </summary>
        public SecStr(string plainText) : this(plainText.AsSpan())
        {
        }

        /// <summary>
        /// Executes an action with the decrypted content as a character span.
        /// The span is only valid for the duration of the action - do not store references.
        /// Zero heap allocations for content <= 256 characters.
        /// </summary>
        /// <param name="action">Action to execute with the decrypted content</param>
        /// <exception cref="ObjectDisposedException">If the SecStr has been disposed</exception>
        public void UseSpan(SecStrSpanAction action)
        {
            // Empty instances have no buffer, so they skip the lock and native calls, but a
            // disposed one must still throw like any other.
            if (_length == 0)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(SecStr));
                }
                action(ReadOnlySpan<char>.Empty);
                return;
            }

            IntPtr tempBuffer;
            // The lock covers only copying and restoring into a private buffer; the action runs
            // outside it, so a slow action never blocks Dispose or other readers.
            lock (_lock)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(SecStr));
                }

                tempBuffer = SecStrNative.secstr_alloc(_length);
                if (tempBuffer == IntPtr.Zero)
                {
                    throw new OutOfMemoryException("Failed to allocate unmanaged memory");
                }

                SecStrNative.secstr_copy(tempBuffer, _buffer, _length);
                SecStrNative.secstr_restore(tempBuffer, _length);
            }

            try
            {
                unsafe
                {
                    byte* bytes = (byte*)tempBuffer;
                    int charCount = Encoding.UTF8.GetCharCount(bytes, _length);

                    // The threshold counts decoded chars, not bytes: 256 chars take 512 bytes of
                    // stack.
                    if (charCount <= StackAllocThreshold)
                    {
                        char* chars = stackalloc char[charCount];
                        Encoding.UTF8.GetChars(bytes, _length, chars, charCount);

                        var span = new ReadOnlySpan<char>(chars, charCount);
                        // The span points into this stack frame and must not be kept after the
                        // action returns.
                        action(span);

                        // Explicit clear before stack is released
                        for (int i = 0; i < charCount; i++)
                        {
                            // Zeroed by hand because stack memory is not cleared when the frame is
                            // released.
                            chars[i] = '\0';
                        }
                    }
                    else
                    {
                        // Fallback for large secrets (rare)
                        char[] charArray = new char[charCount];
                        // The finally clears the heap copy even when the action throws.
                        try
                        {
                            fixed (char* ptr = charArray)
                            {
                                Encoding.UTF8.GetChars(bytes, _length, ptr, charCount);
                            }
                            action(charArray);
                        }
                        finally
                        {
                            // Guaranteed clear on heap path
                            Array.Clear(charArray, 0, charArray.Length);
                        }
                    }
                }
            }
            finally
            {
                // The temporary holds restored plain bytes, so it is freed whether decoding or the
                // action succeeds or throws.
                SecStrNative.secstr_free(tempBuffer, _length);
            }
        }

        /// <summary>
        /// Executes a function with the decrypted content as a character span.
        /// The span is only valid for the duration of the function - do not store references.
        /// Zero heap allocations for content <= 256 characters.
        /// </summary>
        /// <typeparam name="T">Return type</typeparam>
        /// <param name="func">Function to execute with the decrypted content</param>
        /// <returns>Result from the function</returns>
        /// <exception cref="ObjectDisposedException">If the SecStr has been disposed</exception>
        public T UseSpan<T>(SecStrSpanFunc<T> func)
        {
            T result = default!;
            // The generic form only captures the result, so it shares the void overload's locking,
            // disposal checks and cleanup.
            UseSpan(span => { result = func(span); });
            return result;
        }

        /// <summary>
        /// Provides the decrypted content as a System.String for legacy interop.
        /// The string is only valid within the scope of the action delegate.
        /// This allocates managed memory - use UseSpan when possible to avoid this.
        /// </summary>
        /// <param name="action">Action to execute with the decrypted content</param>
        /// <exception cref="ObjectDisposedException">If the SecStr has been disposed</exception>
        public void UseString(Action<string> action)
        {
            // Same empty-instance rule as UseSpan: no buffer, but a disposed instance still
            // throws.
            if (_length == 0)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(SecStr));
                }
                action(string.Empty);
                return;
            }

            IntPtr tempBuffer;
            lock (_lock)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(SecStr));
                }

                tempBuffer = SecStrNative.secstr_alloc(_length);
                if (tempBuffer == IntPtr.Zero)
                {
                    throw new OutOfMemoryException("Failed to allocate unmanaged memory");
                }

                SecStrNative.secstr_copy(tempBuffer, _buffer, _length);
                SecStrNative.secstr_restore(tempBuffer, _length);
            }

            try
            {
                // Copy encrypted (now restored) buffer to managed array
                var managedArray = new byte[_length];
                // The native copy was sized to _length, so exactly _length bytes are copied.
                Marshal.Copy(tempBuffer, managedArray, 0, _length);

                // UTF-8 → string (managed allocation - unavoidable)
                string result = Encoding.UTF8.GetString(managedArray);

                // Clear managed copy (string remains alive - unavoidable leak)
                Array.Clear(managedArray, 0, managedArray.Length);

                // Runs after the byte array is cleared; the string passed in cannot be cleared and
                // lives until collected.
                action(result);
            }
            finally
            {
                SecStrNative.secstr_free(tempBuffer, _length);
            }
        }

        /// <summary>
        /// Executes a function with the decrypted content as a System.String.
        /// </summary>
        /// <typeparam name="T">Return type</typeparam>
        /// <param name="func">Function to execute with the decrypted content</param>
        /// <returns>Result from the function</returns>
        /// <exception cref="ObjectDisposedException">If the SecStr has been disposed</exception>
        public T UseString<T>(Func<string, T> func)
        {
            T result = default!;
            UseString(s => { result = func(s); });
            return result;
        }

        /// <summary>
        /// Gets the plain text by decrypting the encrypted content.
        /// Returns an empty string if the content is empty.
        /// Does NOT clear the returned string (strings are immutable)
        /// </summary>
        /// <returns>Plain text string</returns>
        /// <exception cref="ObjectDisposedException">If the SecStr has been disposed</exception>
        public string? GetPlainText()
        {
            // Never null in practice: empty content yields string.Empty and decoding always
            // returns a string.
            return UseString<string?>(s => s);
        }

        /// <summary>
        /// Gets a handle to a newly allocated copy of the encrypted buffer for interop with native APIs.
        /// This is provided for platforms that need to pass the buffer to native code
        /// without exposing the raw pointer in the public API.
        /// 
        /// SECURITY WARNING:
        /// Use only with trusted, security-reviewed native code.
        /// 
        /// USAGE:
        /// - Call GetHandle() to get the handle and length
        /// - Pass both to your native code (e.g., via P/Invoke)
        /// - Release the handle with FreeHandle() when finished
        /// </summary>
        /// <returns>Tuple containing the opaque handle and length</returns>
        /// <exception cref="ObjectDisposedException">If the SecStr has been disposed</exception>
        public (IntPtr Pointer, int Length) GetHandle()
        {
            // Empty content gives a zero handle instead of a zero-length allocation; FreeHandle
            // accepts this pair and does nothing.
            if (_length == 0 || _buffer == IntPtr.Zero)
            {
                return (IntPtr.Zero, 0);
            }

            // Lock to ensure the buffer doesn't disappear during native access
            lock (_lock)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(nameof(SecStr));
                }

                // Copy the encrypted buffer into newly allocated native memory
                IntPtr nativeHandle = SecStrNative.secstr_alloc(_length);
                if (nativeHandle == IntPtr.Zero)
                {
                    throw new OutOfMemoryException("Failed to allocate unmanaged memory");
                }

                SecStrNative.secstr_copy(nativeHandle, _buffer, _length);
                return (nativeHandle, _length);
            }
        }

        /// <summary>
        /// Releases a handle allocated by GetHandle()
        /// Use this to clean up successful native operations
        /// </summary>
        /// <param name="pointer">Handle to free</param>
        /// <param name="length">Length of content to free</param>
        public static void FreeHandle(IntPtr pointer, int length)
        {
            // A zero pointer is ignored so the empty pair from GetHandle can be passed back
            // unchanged.
            if (pointer != IntPtr.Zero)
            {
                SecStrNative.secstr_free(pointer, length);
            }
        }

        /// <summary>
        /// Creates a SecStr from a native handle (does not take ownership of handle)
        /// The handle content is copied into the SecStr
        /// </summary>
        /// <param name="pointer">Native pointer to content</param>
        /// <param name="length">Length of content</param>
        /// <returns>New SecStr with copied content</returns>
        public static SecStr? FromHandle(IntPtr pointer, int length)
        {
            // A zero pointer or non-positive length yields an empty instance, not null.
            if (pointer == IntPtr.Zero || length <= 0)
            {
                return new SecStr(string.Empty);
            }

            var secStr = new SecStr
            {
                _length = length,
                _buffer = SecStrNative.secstr_alloc(length)
            };

            if (secStr._buffer == IntPtr.Zero)
            {
                throw new OutOfMemoryException("Failed to allocate unmanaged memory");
            }

            SecStrNative.secstr_copy(secStr._buffer, pointer, length);

            // Cache hash from the handle content (already encrypted)
            secStr._contentHash = ComputeHashFromEncrypted(secStr._buffer, length);

            return secStr;
        }

        /// <summary>
        /// Compares this SecStr with another SecStr for equality
        /// Uses cached hash for fast rejection of different secrets
        /// Only does full comparison if hashes match
        /// Fully thread-safe for concurrent read-only comparisons
        /// </summary>
        public unsafe bool Equals(SecStr? other)
        {
            // Checks run cheapest first; decryption happens only when lengths and cached hashes
            // both match.
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Quick reject: different lengths
            if (_length != other._length)
            {
                return false;
            }

            // Quick accept: both empty
            if (_length == 0)
            {
                return true;
            }

            // Fast reject: use cached hash
            if (_contentHash != other._contentHash)
            {
                return false;
            }

            // Hash matches - do full comparison
            IntPtr thisTemp = IntPtr.Zero;
            // Both temporaries start at zero so the finally frees only those actually allocated,
            // including when the second lock throws.
            IntPtr otherTemp = IntPtr.Zero;

            // The two locks are taken one after the other, never nested, so a.Equals(b) and
            // b.Equals(a) on different threads cannot deadlock.
            try
            {
                // Lock and copy this buffer
                lock (_lock)
                {
                    if (_disposed)
                    {
                        throw new ObjectDisposedException(nameof(SecStr));
                    }

                    thisTemp = SecStrNative.secstr_alloc(_length);
                    if (thisTemp == IntPtr.Zero)
                    {
                        throw new OutOfMemoryException();
                    }

                    SecStrNative.secstr_copy(thisTemp, _buffer, _length);
                    SecStrNative.secstr_restore(thisTemp, _length);
                }

                // Lock and copy other buffer
                lock (other._lock)
                {
                    if (other._disposed)
                    {
                        throw new ObjectDisposedException(nameof(SecStr));
                    }

                    otherTemp = SecStrNative.secstr_alloc(other._length);
                    if (otherTemp == IntPtr.Zero)
                    {
                        throw new OutOfMemoryException();
                    }

                    SecStrNative.secstr_copy(otherTemp, other._buffer, other._length);
                    SecStrNative.secstr_restore(otherTemp, other._length);
                }

                // Compare bytes in unmanaged memory
                var thisBytes = new ReadOnlySpan<byte>((byte*)thisTemp, _length);
                var otherBytes = new ReadOnlySpan<byte>((byte*)otherTemp, other._length);

                // Compares restored bytes, so two instances with the same text are equal
                // regardless of how each was created.
                return thisBytes.SequenceEqual(otherBytes);
            }
            finally
            {
                if (thisTemp != IntPtr.Zero)
                {
                    SecStrNative.secstr_free(thisTemp, _length);
                }
                if (otherTemp != IntPtr.Zero)
                {
                    SecStrNative.secstr_free(otherTemp, other._length);
                }
            }
        }

        /// <summary>
        /// Compares this SecStr with another object for equality
        /// </summary>
        public override bool Equals(object? obj)
        {
            return Equals(obj as SecStr);
        }

        /// <summary>
        /// Gets the hash code for this SecStr
        /// </summary>
        public override int GetHashCode()
        {
            // Both the constructor and FromHandle hash restored content, so equal texts give equal
            // hashes; empty instances hash to 0.
            return _contentHash;
        }

        /// <summary>
        /// Equality operator for SecStr
        /// Uses cached hash for fast rejection of different secrets
        /// </summary>
        public static bool operator ==(SecStr? left, SecStr? right)
        {
            // Two nulls are equal; null against a non-null instance is not.
            if (left is null)
            {
                return right is null;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Inequality operator for SecStr
        /// </summary>
        public static bool operator !=(SecStr? left, SecStr? right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Cross-platform hash function for pre-encrypted buffers
        /// Uses FNV-1a for consistent hashing across platforms
        /// Deterministic (same result on all platforms)
        /// </summary>
        private static unsafe int ComputeContentHash(IntPtr buffer, int length)
        {
            if (buffer == IntPtr.Zero || length == 0)
            {
                return 0;
            }

            // 32-bit FNV-1a constants; uint multiplication is unchecked by default and wraps
            // modulo 2^32.
            const uint offsetBasis = 2166136261u;
            const uint prime = 16777619u;

            uint hash = offsetBasis;
            byte* bytes = (byte*)buffer;

            for (int i = 0; i < length; i++)
            {
                // XOR before multiply is what makes this FNV-1a; swapping the two steps gives a
                // different hash.
                hash ^= bytes[i];
                hash *= prime;
            }

            // The cast keeps the bits, so hashes above int.MaxValue come out negative.
            return (int)hash;
        }

        /// <summary>
        /// Compute hash from encrypted buffer (used when restoring from native handle)
        /// </summary>
        private static int ComputeHashFromEncrypted(IntPtr encryptedBuffer, int length)
        {
            // On allocation failure the hash falls back to 0 instead of throwing.
            IntPtr temp = SecStrNative.secstr_alloc(length);
            if (temp == IntPtr.Zero)
            {
                return 0;
            }

            try
            {
                SecStrNative.secstr_copy(temp, encryptedBuffer, length);
                // Restored before hashing so the result matches ComputeContentHash over the
                // original plain bytes.
                SecStrNative.secstr_restore(temp, length);

                return ComputeContentHash(temp, length);
            }
            finally
            {
                SecStrNative.secstr_free(temp, length);
            }
        }

        /// <summary>
        /// Private constructor for creating empty SecStr instances
        /// </summary>
        private SecStr()
        {
            _length = 0;
            _buffer = IntPtr.Zero;
            _disposed = false;
        }

        /// <summary>
        /// Destructor to ensure cleanup if Dispose is not called explicitly.
        /// </summary>
        ~SecStr()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the SecStr and securely frees unmanaged memory.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppressed only after native memory is freed, so the finalizer does not run a second
            // free.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes resources, with the option to clear managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release managed resources and unmanaged memory; 
        /// <c>false</c> to only release unmanaged memory.
        /// </param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Taking the lock makes Dispose wait for any copy in progress in the Use* methods,
                // Equals or GetHandle.
                lock (_lock)
                {
                    if (_disposed)
                    {
                        return;
                    }

                    // Set before freeing so any caller that takes the lock next sees the flag and
                    // throws.
                    _disposed = true;

                    // Empty instances never allocated, so there is nothing to free.
                    if (_buffer != IntPtr.Zero)
                    {
                        SecStrNative.secstr_free(_buffer, _length);
                        // Zeroed so a repeated Dispose or a later finalizer cannot free the same
                        // pointer twice.
                        _buffer = IntPtr.Zero;
                    }
                }
            }
            else
            {
                // Finalizer doesn't have lock access safely; just dispose without lock
                // (already disposed if Dispose() was called; if not, best-effort cleanup)
                if (_buffer != IntPtr.Zero)
                {
                    // Finalizer path: runs without taking the lock.
                    SecStrNative.secstr_free(_buffer, _length);
                    _buffer = IntPtr.Zero;
                }

                _disposed = true;
            }
        }
    }

    /// <summary>
    /// Extension methods for converting between SecStr and other types
    /// </summary>
    public static class SecStrExtensions
    {
        /// <summary>
        /// Converts a SecStr to a SecureString (.NET only, may throw on non-.NET)
        /// </summary>
        /// <exception cref="PlatformNotSupportedException">If SecureString is not supported</exception>
        public static SecureString ToSecureString(this SecStr secStr)
        {
            // A null receiver returns null instead of throwing.
            if (secStr == null)
            {
                return null!;
            }

            // Convert via span action to avoid allocation
            var secureString = new SecureString();
            // Characters are appended inside the scope, so the decrypted span is cleared once the
            // loop ends.
            secStr.UseSpan(chars =>
            {
                foreach (char c in chars)
                {
                    secureString.AppendChar(c);
                }
            });
            // Read-only so the caller cannot append to or change the converted value.
            secureString.MakeReadOnly();
            return secureString;
        }

        /// <summary>
        /// Converts a SecureString to a SecStr (.NET only)
        /// </summary>
        public static SecStr? ToSecStr(this SecureString secureString)
        {
            // A null or empty SecureString yields null, not an empty SecStr.
            if (secureString == null || secureString.Length == 0)
            {
                return null;
            }

            IntPtr ptr = IntPtr.Zero;
            try
            {
                // Copies into unmanaged UTF-16; the finally zeroes and frees it even if the
                // constructor throws.
                ptr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                
                unsafe
                {
                    // SecureString.Length counts UTF-16 chars, which matches this char span.
                    return new SecStr(new ReadOnlySpan<char>(ptr.ToPointer(), secureString.Length));
                }
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                }
            }
        }

        /// <summary>
        /// Converts a string to a SecStr (convenience method)
        /// </summary>
        public static SecStr? ToSecStr(this string value)
        {
            if (value == null)
            {
                return null;
            }

            return new SecStr(value);
        }

        /// <summary>
        /// Converts a GC-managed char[] to a SecStr (convenience method)
        /// </summary>
        public static SecStr? ToSecStr(this char[] chars)
        {
            // A null or empty array yields null, and the array is left untouched.
            if (chars == null || chars.Length == 0)
            {
                return null;
            }

            try
            {
                return new SecStr(chars.AsSpan());
            }
            finally
            {
                // The caller's array is wiped after copying, even if construction fails, so its
                // content is gone afterwards.
                Array.Clear(chars, 0, chars.Length);
            }
        }

        /// <summary>
        /// Returns <c>true</c> if the SecStr is null or has zero length.
        /// Null-safe: does not throw if <paramref name="secStr"/> is null.
        /// </summary>
        public static bool IsNullOrEmpty(this SecStr? secStr) => secStr is null || secStr.Length == 0;

        /// <summary>
        /// Returns <c>true</c> if the SecStr is null, has zero length, or consists entirely
        /// of whitespace characters. Decrypts content but never exposes it as a CLR string.
        /// </summary>
        public static bool IsNullOrWhiteSpace(this SecStr? secStr)
        {
            // Uses the byte length, so no decryption is needed for empty content.
            if (secStr is null || secStr.Length == 0)
            {
                return true;
            }

            bool isWhiteSpace = true;

            secStr.UseSpan(chars =>
            {
                foreach (char c in chars)
                {
                    if (!char.IsWhiteSpace(c))
                    {
                        isWhiteSpace = false;
                        // break exits only the foreach; the result leaves the lambda through the
                        // captured local.
                        break;
                    }
                }
            });

            return isWhiteSpace;
        }
    }

    /// <summary>
    /// System.Text.Json converter for SecStr
    /// Serializes SecStr to JSON string, deserializes to SecStr
    /// </summary>
    public class SecStrJsonConverter : JsonConverter<SecStr>
    {
        public override SecStr? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }

            if (reader.TokenType != JsonTokenType.String)
            {
                throw new JsonException("Expected string value for SecStr");
            }

            ReadOnlySpan<byte> utf8Bytes;
            if (reader.HasValueSequence || reader.ValueIsEscaped)
            {
                // Unescaping never lengthens a value, so the raw length is enough; written may be
                // smaller.
                byte[] temp = new byte[reader.HasValueSequence ? reader.ValueSequence.Length : reader.ValueSpan.Length];
                int written = reader.CopyString(temp);
                utf8Bytes = temp.AsSpan(0, written);
            }
            else
            {
                utf8Bytes = reader.ValueSpan;
            }

            // An empty JSON string gives an empty SecStr; only a JSON null gives null.
            if (utf8Bytes.Length == 0)
            {
                return new SecStr(ReadOnlySpan<char>.Empty);
            }

            int charCount;
            unsafe
            {
                fixed (byte* ptr = &utf8Bytes.GetPinnableReference())
                {
                    charCount = Encoding.UTF8.GetCharCount(ptr, utf8Bytes.Length);
                }
            }

            char[] chars = new char[charCount];
            try
            {
                unsafe
                {
                    fixed (byte* src = &utf8Bytes.GetPinnableReference())
                    fixed (char* dst = chars)
                    {
                        Encoding.UTF8.GetChars(src, utf8Bytes.Length, dst, charCount);
                    }
                }

                // The char array becomes a span implicitly; the finally clears it after it is
                // encrypted.
                return new SecStr(chars);
            }
            finally
            {
                Array.Clear(chars, 0, chars.Length);
            }
        }

        public override void Write(Utf8JsonWriter writer, SecStr? value, JsonSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            value.UseSpan(chars =>
            {
                // Writes the plain text into the JSON output while the span is still valid.
                writer.WriteStringValue(chars);
            });
        }
    }

    /// <summary>
    /// Newtonsoft.Json converter for SecStr
    /// Serializes SecStr to JSON string, deserializes to SecStr
    /// </summary>
    public class SecStrNewtonsoftJsonConverter : Newtonsoft.Json.JsonConverter<SecStr>
    {
        public override SecStr? ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType,
            SecStr? existingValue, bool hasExistingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            if (reader.TokenType == Newtonsoft.Json.JsonToken.Null)
            {
                return null;
            }

            if (reader.TokenType != Newtonsoft.Json.JsonToken.String)
            {
                throw new Newtonsoft.Json.JsonSerializationException(
                    $"Expected string value for SecStr, got {reader.TokenType}");
            }

            var value = reader.Value as string;
            if (value == null)
            {
                return null;
            }

            // An empty JSON string gives an empty SecStr here as well.
            return new SecStr(value);
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, SecStr? value,
            Newtonsoft.Json.JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            value.UseSpan(chars =>
            {
                // ToString copies the span into a new managed string that is never cleared.
                writer.WriteValue(chars.ToString());
            });
        }
    }
}
