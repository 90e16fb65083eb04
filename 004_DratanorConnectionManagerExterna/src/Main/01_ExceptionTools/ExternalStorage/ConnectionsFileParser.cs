using System;
using System.IO;

namespace Dratanor.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// Parses a connections file.
    /// </summary>
    /// <typeparam name="TConnection">Type to read.</typeparam>
    internal interface IConnectionsFileParser<TConnection>
        where TConnection : class
    {
        /// <summary>
        /// Opens a text reader.
        /// </summary>
        /// <param name="textReader">Text reader to open.</param>
        void Open(TextReader textReader);

        /// <summary>
        /// Reads a connection.
        /// </summary>
        /// <param name="connection">Resultant connection.</param>
        /// <returns>True if connection read; false if not.</returns>
        bool Read(out TConnection connection);
    }
}
