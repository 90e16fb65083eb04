/*
 * Wraps an app-wide wait state in a disposable object. CreateWaitState has the manager activate
 * the wait state and keeps the scope it returns, and Dispose passes that same scope back to
 * RestoreAppState, so a using block around the awaited factory brackets the waiting period.
 */
using System;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Core.Managers;

namespace Dratanor.ConnectionManager.Core.Utils
{
    public class AppWaitState : IDisposable
    {
        private readonly IAppWaitStateManager _AppWaitStateManager;
        private readonly IWaitStateScope _WaitStateScope;

        public AppWaitState(IAppWaitStateManager appWaitStateManager)
        {
            _AppWaitStateManager = appWaitStateManager;
        }

        private AppWaitState(IAppWaitStateManager AppWaitStateManager, IWaitStateScope waitStateScope)
        {
            _AppWaitStateManager = AppWaitStateManager;
            _WaitStateScope = waitStateScope;
        }

        /// <summary>
        /// The manager call is awaited before any instance exists, so nothing is returned if
        /// activation throws.
        /// </summary>
        public static async Task<AppWaitState> CreateWaitState(IAppWaitStateManager appWaitStateManager)
        {
            var objectWaitStateScope = await appWaitStateManager.ActivateAppWaitState();
            var result = new AppWaitState(appWaitStateManager, objectWaitStateScope);
            return result;
        }

        public void Dispose()
        {
            _AppWaitStateManager.RestoreAppState(_WaitStateScope);
        }
    }
}
