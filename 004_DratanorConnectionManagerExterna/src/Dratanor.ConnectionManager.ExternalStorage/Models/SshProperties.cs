namespace Dratanor.ConnectionManager.ExternalStorage.Models
{
    /// <summary>
    /// Property names used for import mapping properties
    /// </summary>
    public static class SshProperties
    {
        /// <summary>
        /// Name
        /// </summary>
        public const string Name = nameof(Name);

        /// <summary>
        /// Computer Name
        /// </summary>
        public const string ComputerName = nameof(ComputerName);

        /// <summary>
        /// Port
        /// </summary>
        public const string Port = nameof(Port);

        /// <summary>
        /// Credentials
        /// </summary>
        public const string Credentials = nameof(Credentials);               

        /// <summary>
        /// UserName
        /// </summary>         
        public const string UserName = nameof(UserName);

        /// <summary>
        /// Password
        /// </summary>
        public const string Password = nameof(Password);                        


        /// <summary>
        /// Character Set
        /// </summary>
        public const string CharacterSet = nameof(CharacterSet);

        /// <summary>
        /// Font Family
        /// </summary>
        public const string Font = nameof(Font);

        /// <summary>
        /// Font Size
        /// </summary>
        public const string FontSize = nameof(FontSize);
    }
}
