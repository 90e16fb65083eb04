using System.Data.Common;

namespace Dratanor.ConnectionManager.Common.Utils
{
    public sealed class RepositoryConnectionStringBuilder: DbConnectionStringBuilder
    {
        private const string USER_KEY = "User";
        private const string PASSWORD_KEY = "Password";
        private const string URL_KEY = "Url";
        private const string FILE_KEY = "File";

        public RepositoryConnectionStringBuilder()
        {
        }

        public RepositoryConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string User
        {
            get => this[USER_KEY] as string;
            set => this[USER_KEY] = value;
        }

        public string Password
        {
            get => this[PASSWORD_KEY] as string;
            set => this[PASSWORD_KEY] = value;
        }

        public string Url
        {
            get => this[URL_KEY] as string;
            set => this[URL_KEY] = value;
        }

        public string File
        {
            get => this[FILE_KEY] as string;
            set => this[FILE_KEY] = value;
        }
    }
}
