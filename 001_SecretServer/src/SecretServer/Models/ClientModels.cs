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
