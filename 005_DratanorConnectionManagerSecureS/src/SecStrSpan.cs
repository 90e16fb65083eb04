using System;

namespace Dratanor.ConnectionManager.SecureStrings
{
    /// <summary>
    /// Delegate for scoped access to secure string content as a span.
    /// The span is only valid for the duration of the delegate - do not store references.
    /// </summary>
    /// <param name="chars">Character span containing the decrypted content</param>
    public delegate void SecStrSpanAction(ReadOnlySpan<char> chars);

    /// <summary>
    /// Delegate for scoped access to secure string content as a span that returns a result.
    /// The span is only valid for the duration of the delegate - do not store references.
    /// </summary>
    /// <typeparam name="T">Return type</typeparam>
    /// <param name="chars">Character span containing the decrypted content</param>
    /// <returns>Result of the operation</returns>
    public delegate T SecStrSpanFunc<T>(ReadOnlySpan<char> chars);
}
