using Dratanor.ConnectionManager.Common.Exceptions;
using System;

namespace Dratanor.ConnectionManager.SecretServer.Exceptions;

/// <summary> A secret server license exception.</summary>

    public class SecretServerLicenseException : ConnectionManagerException
    {
    /// <summary> Gets the expiration date.</summary>
    ///
    /// <value> The expiration date.</value>
    public DateTime? ExpirationDate { get; }
    }
