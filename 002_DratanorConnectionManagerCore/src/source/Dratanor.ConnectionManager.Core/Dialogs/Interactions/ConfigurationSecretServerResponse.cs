namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// Configuration Secret Service DialogService response.
    /// </summary>
    public class ConfigurationSecretServerResponse : DialogResultResponse
    {
        #region Public Properties

        /// <summary>
        /// If True, user will be asked to create new Secret Server profile
        /// </summary>
        public bool OpenCreateSecretServerDialog { get; set; }

        /// <summary>   
        /// If True, user will be asked to edit a selected Secret Server profile
        /// </summary>
        public bool OpenEditSecretServerDialog { get; set; }

        /// <summary>
        /// Profile ID (repositoryId)
        /// </summary>
        public string RepositoryId { get; set; }

        #endregion
    }
}
