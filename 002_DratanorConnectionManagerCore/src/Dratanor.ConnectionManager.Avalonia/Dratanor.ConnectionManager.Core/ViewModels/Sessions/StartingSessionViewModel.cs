/*
 * Placeholder tab shown while a session is starting. StartSessionRequest only passes a secret,
 * session id and group to the generic request base. The view model starts in the wait state and
 * copies the id, secret and group from the request in Prepare. It satisfies the session interface
 * with inert members: null commands, a default creation time, no screenshot, session operations
 * that complete at once, and NeedSessionToClose always returning true.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Groups;
using MvvmCross.Commands;

namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    public class StartSessionRequest : CreateSessionRequest<Secret>
    {
        public StartSessionRequest(Secret secret, string sessionId, SecretGroup group) : base(secret, sessionId, group)
        {
        }
    }
    
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class StartSessionViewModel : TabViewModelBase<StartSessionRequest>, ISessionViewModel
    {
        private string _sessionId;
        private Secret _secret;
        private bool _removedFromView;
        
        public StartSessionViewModel() 
        {
            // Set in the constructor so the tab shows as waiting from creation, before Prepare
            // runs.
            IsInWaitState = true;
        }
        public override void Prepare(StartSessionRequest request)
        {
            // Base preparation runs first; the request's values then overwrite this view model's
            // own id, secret and group.
            base.Prepare(request);

            SessionId = request.SessionId;
            Secret = request.Secret;
            Group = request.Group;
        }
        
        /// <summary>
        /// All three commands are null, so callers must check for null before executing them on
        /// this type.
        /// </summary>
        public IMvxCommand<string> ConnectionErrorCommand => null;
        public IMvxCommand ConnectionSuccededCommand => null;
        public IMvxCommand ConnectionLostCommand => null;
        public string SessionId
        {
            get => _sessionId;
            private set => _sessionId = value;
        }
        
        public override string Tag => SessionId;

        /// <summary>
        /// Reads Secret.Name directly, so reading Text before Prepare assigns a secret throws a
        /// NullReferenceException.
        /// </summary>
        public override string Text => Secret.Name;

        public Secret Secret
        {
            get => _secret;
            set => _secret = value;
        }

        public DateTime CreatedOn { get => default; }
        public object ScreenShot { get => null; }
        public bool RemovedFromView
        {
            get => _removedFromView;
            set
            {
                _removedFromView = value;
            }
        }
        
        public Secret SourceSecret { get; set; }
        
        public int? ProxySiteId {get; set;}
        
        public bool IsReconnecting { get; set; }

        public Task RecreateSession() => Task.CompletedTask;
        public Task CloseSession() => Task.CompletedTask;
        public Task PauseSession() => Task.CompletedTask;
        public Task ResumeSession() => Task.CompletedTask;
        public void LockSession(bool locked) { }
        public bool NeedSessionToClose() => true;
    }
}
