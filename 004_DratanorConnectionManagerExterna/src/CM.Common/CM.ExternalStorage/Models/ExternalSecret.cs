using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.ExternalStorage.Models
{

    /// <summary>
    /// Provides model for secret to map.
    /// </summary>
    public sealed class ExternalSecret
    {
        /// <summary>
        /// Gets or sets a type of the secret.
        /// </summary>
        public SecretType Type
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets a dictionary of properties as key/value pair.
        /// </summary>
        public Dictionary<string, object> PropertyValues
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets a list of default properties names.
        /// </summary>
        public List<string> DefaultValues
        {
            // RdpFileStorage copies a non-empty list into the report's DefaultsApplied for that
            // row.
            get; set;
        }

        /// <summary>
        /// Gets or sets a list of invalid propertires names.
        /// </summary>
        public List<string> WrongValues
        {
            // RdpFileStorage creates this list empty before mapping and treats any entry
            // afterwards as a failed record.
            get; set;
        }
    }
}
