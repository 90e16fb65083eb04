/*
 * Declares a SOAP service client configured through Url and BypassHttpsErrors. It fetches launcher
 * arguments and a symmetric key for a public key blob, updates or ends a session by key, posts
 * screenshots and encoded recording segments with an IV, marks recording complete and closes.
 */
using System;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.SecretServer.Models.SoapService;

namespace Dratanor.ConnectionManager.SecretServer
{
    internal interface ISoapServiceClient
    {
        string Url { get; set; }
        bool BypassHttpsErrors { get; set; }

        Task<string> GetLauncherArguments(Guid guid, int version);

        Task<GetSymmetricKeyResult> GetGetSymmetricKey(Guid guid, byte[] publicKeyBlob);

        Task EndSession(string sessionKey);

        Task<SessionStatusResultV2> UpdateSessionStatusResult(string sessionKey);

        Task PostCurrentScreenshot(Guid sessionGuid, byte[] iv, byte[] content);

        Task PostEncodedSegment(Guid sessionGuid, byte[] iv, byte[] content, long ticks, int imageDifferential);

        Task SessionRecordingComplete(Guid sessionGuid);

        void Close();
    }
}
