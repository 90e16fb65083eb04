using System;

namespace Dratanor.ConnectionManager.SecretServer.Models
{
    /// <summary>The Secret Server user of a connection.</summary>
    public class SecretUser
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    /// <summary>A secret template of the server.</summary>
    public class SecretTemplate
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A piece of the session recording made by IVideoSegmentProvider.</summary>
    public class VideoSegment
    {
        public byte[] Content { get; set; }
        public int ImageDifferential { get; set; }
        public byte[] LatestScreenshotJpeg { get; set; }
    }

    /// <summary>An encrypted video segment waiting to be posted (PostEncodedSegment).</summary>
    public class VideoSegmentFile
    {
        public int FileNumber { get; set; }
        public int ImageDifferential { get; set; }
        public long Ticks { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>The command line switches of the Connection Manager launcher's process arguments.</summary>
    internal static class Inputs
    {
        public const string accessToken = "-accesstoken";
        public const string tokenExpiresOn = "-tokenexpireson";
        public const string refreshToken = "-refreshtoken";
    }
}

namespace Dratanor.ConnectionManager.SecretServer
{
    using Dratanor.ConnectionManager.SecretServer.Connections;

    /// <summary>A connection to a Secret Server vault (token from user name and password or browser login).</summary>
    public interface ISecretServerConnection : IVaultConnection
    {
    }

    /// <summary>A connection to a vault of the Platform (device code login, vault list).</summary>
    public interface IPlatformConnection : IVaultConnection
    {
    }
}

namespace Dratanor.ConnectionManager.SecretServer.Models
{
    using System.Collections.Generic;
    using Dratanor.ConnectionManager.Common.Models;
    using Dratanor.ConnectionManager.SecretServer.Constants;

    /// <summary>A secret read from the server: its fields and launchers, or the reason it cannot be read.</summary>
    public class SecretData
    {
        public AccessSecretError AccessSecretError { get; set; }
        public string ErrorMessage { get; set; }
        public string SecretName { get; set; }
        public List<SecretProperty> Properties { get; set; } = new List<SecretProperty>();
        public List<SecretLauncher> Launchers { get; set; } = new List<SecretLauncher>();
        public bool IsCheckedOutByMe { get; set; }
        public bool? IsActive { get; set; }
        public int? CheckOutIntervalMinutes { get; set; }
        public int? CheckOutMinutesRemaining { get; set; }
        public string CheckedOutUserDisplayName { get; set; }
        public int? RemainingTimeWarningMinuteMarker { get; set; }
        public bool? ExtendCheckOutAvailable { get; set; }
    }
}

namespace Dratanor.ConnectionManager.SecretServer
{
    /// <summary>The texts of the Secret Server part.</summary>
    internal static class Resources
    {
        public const string SortColumnIsNotSpecified = "The sort column is not specified.";
        public const string FolderFavoriteError = "The folder favorite state could not be changed.";
        public const string SecretFavoriteError = "The secret favorite state could not be changed.";
        public const string FolderOrSecretIsExpected = "A folder or a secret is expected.";
        public const string SecretServerEntityConnectionType = "All types";
        public const string SecretServer_MissingInputParameterForLauncher = "The launcher needs a value for its prompted field.";
    }

    /// <summary>Labels the launchers look for in a secret's fields.</summary>
    internal static class AppResources
    {
        private static readonly Dictionary<string, string> texts = new Dictionary<string, string>
        {
            ["UrlLowerCaseLabel"] = "url"
        };

        public static string Get(string key) => texts.TryGetValue(key, out var text) ? text : key;
    }
}
