/*
 * Wraps the AesThenHmac password encryption calls behind IEncryptStringAlgorithm so that every
 * kind of failure reaches callers as one exception type. Each method logs the input length, calls
 * AesThenHmac inside a try block, logs and discards any exception, and throws
 * InvalidStorageFileOrPasswordException when no result was produced. A wrong password, damaged
 * data and a null result therefore look the same to the caller. The class holds only its logger,
 * so its calls share no state and need no order.
 */
using System;
using System.Security;
using Dratanor.ConnectionManager.LocalStorage.Exceptions;
using Dratanor.ConnectionManager.LocalStorage.Persistence.Security;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.LocalStorage;

internal class EncryptStringAlgorythm : IEncryptStringAlgorithm
{
    private readonly ILogger<EncryptStringAlgorythm> log;

    public EncryptStringAlgorythm(ILogger<EncryptStringAlgorythm> log)
    {
        this.log = log;
    }

    public string DecryptWithPassword(string content, SecureString password)
    {
        // Only the length is logged, never the text; a null content logs 0 here instead of
        // throwing.
        log.LogDebug("DecryptWithPassword: starting, content length={ContentLength}", content?.Length ?? 0);
        string? result = null;

        try
        {
            result = AesThenHmac.SimpleDecryptWithPassword(content, password, false);
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed, so its original type never reaches the
            // caller; the null check below turns the failure into the storage exception.
            log.LogError(ex, "DecryptWithPassword: AesThenHmac.SimpleDecryptWithPassword failed");
        }

        // A null result covers both a thrown failure and AesThenHmac returning null.
        if (result == null)
        {
            log.LogError("DecryptWithPassword: result is null, throwing InvalidStorageFileOrPasswordException");
            throw new InvalidStorageFileOrPasswordException();
        }

        log.LogDebug("DecryptWithPassword: success, result length={ResultLength}", result.Length);
        return result;
    }

    public string DecryptWithPasswordFeeble(string content, SecureString password)
    {
        log.LogDebug("DecryptWithPasswordFeeble: starting, content length={ContentLength}", content?.Length ?? 0);
        string? result = null;
        try
        {
            // This works the same way as DecryptWithPassword except that true is passed as the
            // third argument; the storage class calls it only for files that carry the older magic
            // prefix.
            result = AesThenHmac.SimpleDecryptWithPassword(content, password, true);
        }
        catch (Exception ex)
        {
            log.LogError(ex, "DecryptWithPasswordFeeble: AesThenHmac.SimpleDecryptWithPassword (feeble) failed");
        }

        if (result == null)
        {
            log.LogError("DecryptWithPasswordFeeble: result is null, throwing InvalidStorageFileOrPasswordException");
            throw new InvalidStorageFileOrPasswordException();
        }

        log.LogDebug("DecryptWithPasswordFeeble: success, result length={ResultLength}", result.Length);
        return result;
    }

    public string EncryptWithPassword(string content, SecureString password)
    {
        log.LogDebug("EncryptWithPassword: starting, content length={ContentLength}", content?.Length ?? 0);
        string? result = null;
        try
        {
            // The returned string is what Save writes after the magic prefix, and Load later reads
            // it back through DecryptWithPasswordToBytes.
            result = AesThenHmac.SimpleEncryptWithPassword(content, password, null);
        }
        catch (Exception ex)
        {
            log.LogError(ex, "EncryptWithPassword: AesThenHmac.SimpleEncryptWithPassword failed");
        }

        if (result == null)
        {
            log.LogError("EncryptWithPassword: result is null, throwing InvalidStorageFileOrPasswordException");
            throw new InvalidStorageFileOrPasswordException();
        }

        log.LogDebug("EncryptWithPassword: success, result length={ResultLength}", result.Length);
        return result;
    }

    public byte[] DecryptWithPasswordToBytes(string content, SecureString password)
    {
        log.LogDebug("DecryptWithPasswordToBytes: starting, content length={ContentLength}", content?.Length ?? 0);
        byte[]? result = null;
        try
        {
            // Base64 decoding runs inside the try block, so malformed text also ends as
            // InvalidStorageFileOrPasswordException.
            var cipherText = Convert.FromBase64String(content);
            log.LogDebug("DecryptWithPasswordToBytes: Base64 decoded, cipherText length={CipherTextLength}", cipherText.Length);

            // The byte overload keeps the plaintext in an array that GetContentFromBytes clears
            // after parsing, while the string overloads above return an immutable string.
            result = AesThenHmac.SimpleDecryptWithPassword(cipherText, password, false);
        }
        catch (Exception ex)
        {
            log.LogError(ex, "DecryptWithPasswordToBytes: decryption failed");
        }

        if (result == null)
        {
            log.LogError("DecryptWithPasswordToBytes: result is null, throwing InvalidStorageFileOrPasswordException");
            throw new InvalidStorageFileOrPasswordException();
        }

        log.LogDebug("DecryptWithPasswordToBytes: success, result length={ResultLength}", result.Length);
        return result;
    }
}
