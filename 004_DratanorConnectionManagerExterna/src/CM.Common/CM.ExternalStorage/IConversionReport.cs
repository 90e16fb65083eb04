namespace Dratanor.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// Contains a detailed information about the results of the conversion.
    /// </summary>
    public interface IConversionReport
    {
        /// <summary>
        /// A two dimentional array of all the columns and their raw values.
        /// </summary>
        List<string[]> Rows { get; }

        /// <summary>
        /// A dictionary with rows key and indexes of a successfully converted secrets.
        /// </summary>
        Dictionary<int, int> ValidRows { get; }

        /// <summary>
        /// A dictionary with rows key and a list of errors occured during the conversion.
        /// </summary>
        Dictionary<int, List<string>> InvalidRows { get; }
    }
}
