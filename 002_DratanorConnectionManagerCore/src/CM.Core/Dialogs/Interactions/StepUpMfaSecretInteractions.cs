using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// Represents a request to initiate a browser opening for step-up MFA.
    /// </summary>
    public class StepUpMfaSecretRequest
    {
        /// <summary>
        /// StepUpUrl starts null and is not checked here, so whoever opens the browser must handle
        /// a null or malformed value.
        /// </summary>
        public StepUpMfaSecretRequest() { }

        /// <summary>
        /// The step-up URL to open in the browser for MFA authentication.
        /// </summary>
        public string StepUpUrl { get; set; }
    }

    /// <summary>
    /// Represents the response to a step-up MFA request.
    /// </summary>
    public class StepUpMfaSecretResponse : DialogResultResponse
    {
        /// <summary>
        /// Token stays null until a handler sets it, so check it before use.
        /// </summary>
        public StepUpMfaSecretResponse() { }

        /// <summary>
        /// The platform token returned after successful step-up MFA.
        /// </summary>
        public PlatformToken Token { get; set; }
    }
}
