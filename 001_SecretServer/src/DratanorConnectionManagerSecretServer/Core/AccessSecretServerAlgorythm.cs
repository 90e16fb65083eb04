/*
 * Runs secret-server requests over either a shared connection from the connection manager, which
 * Connect obtains and this object then owns, or an externally attached one that it does not own.
 * ExecuteRequest waits for any reconnection, requires the Connected state, then invokes the
 * request delegate. Network errors are retried once per second until about 30 seconds have
 * accumulated. Auth errors, and network errors past that limit, lead to one reconnect and a final
 * attempt, but only for an owned connection; otherwise the exception is rethrown.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Diagnostics;
using Dratanor.ConnectionManager.SecretServer.Exceptions;

namespace Dratanor.ConnectionManager.SecretServer
{
    internal class AccessSecretServerAlgorythm : IAccessSecretServerAlgorythm
    {
        private const Int32 networkErrorRetryCount = 3;
        /// <summary>
        /// Delay in milliseconds between network-error retries in ExecuteRequest.
        /// </summary>
        private const Int32 networkErrorRetryTimeout = 1000;

        readonly ISecretServerConnectionManager connectionManager;
        Dratanor.ConnectionManager.Common.Models.SecretServerRepository repository;
        Connections.ISecretServerConnectionInternal connection;
        /// <summary>
        /// True after Connect and false after AttachConnection; only an owned connection is
        /// reconnected by the error handlers.
        /// </summary>
        Boolean isConnectionOwner;

        public AccessSecretServerAlgorythm( ISecretServerConnectionManager connectionManager )
        {
            this.connectionManager = connectionManager;
        }

        public void AttachConnection( Connections.IVaultConnection connection )
        {
            // The cast throws InvalidCastException if the connection does not implement the
            // internal secret-server interface.
            this.connection = (Connections.ISecretServerConnectionInternal) connection;
            this.isConnectionOwner = false;
        }
        public async Task Connect(Dratanor.ConnectionManager.Common.Models.SecretRepository repository )
        {
            // The as cast yields null for any other repository type, and that null is what gets
            // passed to GetSharedConnection.
            this.repository = repository as Dratanor.ConnectionManager.Common.Models.SecretServerRepository;
            this.connection = ( Connections.ISecretServerConnectionInternal ) await this.connectionManager.GetSharedConnection(this.repository).ConfigureAwait(false);
            this.isConnectionOwner = true;
        }

        /// <summary>
        /// Connection to secret server
        /// </summary>
        public Connections.IVaultConnection Connection
        {
            get
            {
                return this.connection;
            }
        }

        /// <summary>
        /// Client to secret server (access by low-level functions)
        /// </summary>
        public Clients.ISecretServerClient Client
        {
            get
            {
                // Throws NullReferenceException if neither Connect nor AttachConnection has run.
                return this.connection.SecretServerClient;
            }
        }

        public async Task<T> ExecuteRequest<T>( Func<Task<T>> requestFunc, Stopwatch stopWatch = null) where T : class
        {
            // wait while reconnection in progress
            await this.connection.WaitSyncReconnect();

            // check if connection is fully published (has repository name)
            if (this.connection.State != Connections.ConnectionStateEnum.Connected)
            {
                // The repository stays null when the connection was attached rather than
                // connected, hence the null-conditional name.
                throw new ConnectionUnpublishedException(this.repository?.Name);
            }

            // process request with retry on network error
            if (stopWatch == null)
            {
                stopWatch = new Stopwatch();
                stopWatch.Start();
            }
            try
            {
                return await this.ExecuteRequestImpl(requestFunc).ConfigureAwait(false);
            }
            catch (RequestAuthErrorException ex)
            {
                return await this.ProcessRequestAuthError(requestFunc, ex).ConfigureAwait(false);
            }
            catch (RequestNetworkErrorException ex)
            {
                // check timeout and throw exception if required
                stopWatch.Stop();
                // The same stopwatch is passed into each recursive retry, so elapsed time
                // accumulates across attempts, including the one-second delays, since it is
                // restarted before waiting. With requests that fail instantly, this gives roughly
                // 30 attempts before the reconnect path.
                if (stopWatch.ElapsedMilliseconds < 30000)
                {
                    stopWatch.Start();
                    await Task.Delay(networkErrorRetryTimeout);
                    return await this.ExecuteRequest<T>(requestFunc, stopWatch);
                }
                else
                {
                    // After reconnecting, only one more attempt is made, and a further failure
                    // propagates without retry.
                    return await this.ProcessNetworkError(requestFunc, ex).ConfigureAwait(false);
                }
            }
            finally
            {
                // stop wait operation
                stopWatch.Stop();
            }
        }
        async Task<T> ProcessNetworkError<T>( Func<Task<T>> requestFunc, Exception ex )where T : class
        {
            // reconnect and process request
            if (isConnectionOwner)
            {
                await connection.Reconnect(true);
                return await this.ExecuteRequestImpl(requestFunc).ConfigureAwait(false);
            }
            else
            {
                throw ex;
            }
        }
        async Task<T> ProcessRequestAuthError<T>(Func<Task<T>> requestFunc, Exception ex ) where T : class
        {
            // reconnect and process request
            if (isConnectionOwner)
            {
                await connection.Reconnect(false);
                return await this.ExecuteRequestImpl( requestFunc).ConfigureAwait(false);
            }
            else
            {
                throw ex;
            }
        }
        async Task<T> ExecuteRequestImpl<T>( Func<Task<T>> requestFunc ) where T : class
        {
            // Exceptions thrown by the delegate surface here and reach the catch blocks of the
            // calling method.
            return await requestFunc().ConfigureAwait(false);
        }
    }
}
