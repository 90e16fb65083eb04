namespace Dratanor.ConnectionManager.SecretServer
{
    /// <summary>
    /// Abstrct over screenshot - this can be bitmap&lt;T&gt; if we want to decouple more. It will need to be public because we are setting current bitmap from solution
    /// </summary>
    public interface IScreenshotProvider
    {
        /// <summary>
        /// Create screenshot on backed
        /// </summary>
        /// <returns>Last image can be null, so in that case supply last screenshot that is saved in record.
        /// if last screenshot image is null and database does not have any then throw exception</returns>
        object CreateScreenshot();
    }
}
