/*
 * Exposes the User, Password, Url and File keys of a connection string as typed properties over
 * the base DbConnectionStringBuilder dictionary. The string constructor parses its input by
 * assigning it to ConnectionString.
 */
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
            // Returns null both when the key is absent and when its stored value isn't a string.
            get => TryGetValue(USER_KEY, out var value) ? value as string : null;
            // Writes through the base indexer, which adds the key or replaces its existing value.
            set => this[USER_KEY] = value;
        }

        public string Password
        {
            get => TryGetValue(PASSWORD_KEY, out var value) ? value as string : null;
            set => this[PASSWORD_KEY] = value;
        }

        public string Url
        {
            get => TryGetValue(URL_KEY, out var value) ? value as string : null;
            set => this[URL_KEY] = value;
        }

        public string File
        {
            get => TryGetValue(FILE_KEY, out var value) ? value as string : null;
            set => this[FILE_KEY] = value;
        }
    }
}
