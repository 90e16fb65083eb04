using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common;

namespace Dratanor.ConnectionManager.Core.Managers
{
    /// <summary>Abstract application wait state manager base class containing shared foundation implementation.</summary>
    public abstract class AppWaitStateManagerBase : IAppWaitStateManager
    {
        /// <summary>
        /// Contains the current state of the application wait state.
        /// True means the application has activated wait state and false means it has deactivated wait state.
        /// </summary>
        private volatile bool _isGlobalAppWaitStateActivated = false;

        /// <summary>Activates application wait state on the current target platform.</summary>
        /// <returns>Awaitable task reference.</returns>
        protected abstract Task ActivateAppWaitStateOnTargetPlatform();

        /// <summary>Deactivates application wait state on the current target platform.</summary>
        /// <returns>Awaitable task reference.</returns>
        protected abstract Task DeactivateAppWaitStateOnTargetPlatform();

        /// <summary>
        /// A list of the scopes of the global wait state calls.
        /// Each scope is either in ActivateWaitState or DeactivateWaitState mode.
        /// New scopes are appended to the end of the list, so the last scope in the list is the newest one.
        /// </summary>
        private List<AppWaitStateScope> _globalScopes = new List<AppWaitStateScope>();

        /// <summary>Contains a semaphore for threadsafe access to the object.</summary>
        private readonly SemaphoreSlim _mutex = new SemaphoreSlim(1, 1);

        /// <summary>Initializes a new instance of the <see cref="AppWaitStateManagerBase"/> class.</summary>
        protected AppWaitStateManagerBase()
        { }

        /// <summary>Activates the application wait state in target platform-specific code.</summary>
        /// <returns>Awaitable task reference.</returns>
        private async Task ActivateGlobalAppWaitState()
        {
            // The flag is set before the platform call, so a failing platform call still leaves it
            // recording the requested state, and later calls will not retry the platform change.
            _isGlobalAppWaitStateActivated = true;
            try
            { await ActivateAppWaitStateOnTargetPlatform().ConfigureAwait(false); }
            catch (Exception) //// Ignored exceptions are left without being logged but application execution continuation is allowed.
            { }
        }

        /// <summary>Deactivates the application wait state in target platform-specific code.</summary>
        /// <returns>Awaitable task reference.</returns>
        private async Task DeactivateGlobalAppWaitState()
        {
            // As with activation, the flag changes first and a swallowed platform failure is not
            // retried by later calls.
            _isGlobalAppWaitStateActivated = false;
            try
            { await DeactivateAppWaitStateOnTargetPlatform().ConfigureAwait(false); }
            catch (Exception) //// Ignored exceptions are left without being logged but application execution continuation is allowed.
            { }
        }

        #region Public API

        /// <summary>Activates and enables the application wait state.</summary>
        /// <returns>Awaitable task object containing the scope of the method call.</returns>
        public async Task<IWaitStateScope> ActivateAppWaitState()
        {
            // The semaphore is held across the platform call, so platform code must not call back
            // into this manager: SemaphoreSlim is not reentrant and such a call would wait
            // forever.
            await _mutex.WaitAsync().ConfigureAwait(false);
            try
            {
                var scope = new AppWaitStateScope();
                scope.IsInWaitState = true;
                if (!_isGlobalAppWaitStateActivated)
                { await ActivateGlobalAppWaitState(); }
                // The scope is appended only after the global state has been applied, keeping the
                // newest request last in the list.
                _globalScopes.Add(scope);
                return scope;
            }
            finally
            { _mutex.Release(); }
        }

        /// <summary>Deactivates and disables the application wait state.</summary>
        /// <returns>Awaitable task object containing the scope of the method call.</returns>
        public async Task<IWaitStateScope> DeactivateAppWaitState()
        {
            await _mutex.WaitAsync().ConfigureAwait(false);
            try
            {
                var scope = new AppWaitStateScope();
                scope.IsInWaitState = false;
                // Deactivation always applies to the global state, even while older activate
                // scopes remain in the list.
                if (_isGlobalAppWaitStateActivated)
                { await DeactivateGlobalAppWaitState(); }
                _globalScopes.Add(scope);
                return scope;
            }
            finally
            { _mutex.Release(); }
        }

        /// <summary>Activates and enables the application wait state.</summary>
        /// <param name="iscope">Scope object that was returned from a prior call to ActivateAppWaitState or DeactivateAppWaitState.</param>
        /// <returns>Awaitable task.</returns>
        public async Task ActivateAppWaitState(IWaitStateScope iscope)
        {
            await _mutex.WaitAsync().ConfigureAwait(false);
            try
            {
                // iscope must be an AppWaitStateScope handed out by this manager; any other type
                // becomes null here.
                var scope = iscope as AppWaitStateScope;
                scope.IsInWaitState = true;
                if (_globalScopes.IndexOf(scope) == _globalScopes.Count - 1 &&  //// Only if the last scope in the list is being restored, the inner application wait state value is updated, otherwise, the scope is just getting its own value restored without affecting the global value.
                    !_isGlobalAppWaitStateActivated)
                { await ActivateGlobalAppWaitState(); }
            }
            finally
            { _mutex.Release(); }
        }

        /// <summary>Deactivates and disables the application wait state.</summary>
        /// <param name="iscope">Scope object that was returned from a prior call to ActivateAppWaitState or DeactivateAppWaitState.</param>
        /// <returns>Awaitable task.</returns>
        public async Task DeactivateAppWaitState(IWaitStateScope iscope)
        {
            await _mutex.WaitAsync().ConfigureAwait(false);
            try
            {
                var scope = iscope as AppWaitStateScope;
                scope.IsInWaitState = false;
                if (_globalScopes.IndexOf(scope) == _globalScopes.Count - 1 &&  //// Only if the last scope in the list is being restored, the inner application wait state value is updated, otherwise, the scope is just getting its own value restored without affecting the global value.
                    _isGlobalAppWaitStateActivated)
                { await DeactivateGlobalAppWaitState(); }
            }
            finally
            { _mutex.Release(); }
        }

        /// <summary>Restores the state of the application wait state to its state prior to the call to Activate/Deactivate.</summary>
        /// <param name="iscope">Scope object that was returned from a prior call to ActivateAppWaitState or DeactivateAppWaitState.</param>
        /// <returns>Awaitable task.</returns>
        public async Task RestoreAppState(IWaitStateScope iscope)
        {
            await _mutex.WaitAsync().ConfigureAwait(false);
            try
            {
                AppWaitStateScope scope = iscope as AppWaitStateScope;
                // If the scope is not in the list, nothing is removed, but the global state is
                // still resynchronised below.
                bool success = _globalScopes.Remove(scope);
                // With no scopes left, the state falls back to not waiting.
                if (_globalScopes.Count > 0)
                {
                    // After removal, the newest remaining scope decides the global state. For
                    // example, Activate returns A and then Deactivate returns B. Restoring A
                    // leaves B last, so the state stays off. Restoring B instead leaves A last, so
                    // the state is switched back on.
                    scope = _globalScopes[_globalScopes.Count - 1];

                    //// Handling state trim
                    if (!scope.IsInWaitState &&
                        _isGlobalAppWaitStateActivated)
                    { await DeactivateGlobalAppWaitState(); }
                    else if (scope.IsInWaitState &&
                             !_isGlobalAppWaitStateActivated)
                    { await ActivateGlobalAppWaitState(); }
                }
                else
                {
                    //// Handling state restoration
                    if (_isGlobalAppWaitStateActivated)
                    { await DeactivateGlobalAppWaitState(); }
                }
            }
            finally
            { _mutex.Release(); }
        }
        #endregion
    }
}
