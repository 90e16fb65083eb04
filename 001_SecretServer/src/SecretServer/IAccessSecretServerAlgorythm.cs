/*
 * Declares the connect-and-request contract: attach a connection, connect to a repository, and run
 * request delegates that return reference types, optionally timed by a Stopwatch, through the
 * exposed client.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Clients;
using Dratanor.ConnectionManager.SecretServer.Connections;

namespace Dratanor.ConnectionManager.SecretServer
{
    interface IAccessSecretServerAlgorythm
    {
        void AttachConnection(IVaultConnection connection);
        Task Connect(SecretRepository repository);
        IVaultConnection Connection { get; }
        Task<T> ExecuteRequest<T>(Func<Task<T>> requestFunc, Stopwatch stopWatch = null) where T : class;
        ISecretServerClient Client { get; }
    }
}
