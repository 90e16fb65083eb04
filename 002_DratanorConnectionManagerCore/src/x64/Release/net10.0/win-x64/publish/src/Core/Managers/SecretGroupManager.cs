/*
 * Tracks open SSH secret group view models by group id, keeps each group's session list in step
 * with session events, and cancels a group's bulk open when the group closes. OpenSshGroup picks a
 * unique name and builds a group from cloned secrets. It then navigates to a newly loaded
 * SshGroupViewModel, registers it with a cancellation source under the new id, and asks the
 * session manager to bulk-open the secrets. Session connected and closed messages, handled on the
 * main thread, add or remove the session id in the matching registered group. AddSessionToGroup
 * and RemoveSessionFromGroup also set or clear the session's own Group.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Groups;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Managers
{
    internal sealed class SecretGroupManager : ISecretGroupManager
    {
        /// <summary>
        /// Keyed by group id; entries are added only by OpenSshGroup and removed only by
        /// CloseGroup.
        /// </summary>
        private readonly ConcurrentDictionary<string, ISecretGroupViewModel> _groups =
            new ConcurrentDictionary<string, ISecretGroupViewModel>();
        /// <summary>
        /// One source per group opened by OpenSshGroup, cancelled and dropped by CloseGroup so a
        /// bulk open still running for that group is told to stop.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> _bulkOpenCancellationTokenSources =
            new ConcurrentDictionary<string, CancellationTokenSource>();
        private readonly IMvxNavigationService _navigationService;
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly ISessionManager _sessionManager;
        private readonly IMapper _mapper;
        private readonly IMvxMessenger _messenger;
        private readonly ILogger<SecretGroupManager> _logger;
        /// <summary>
        /// Kept for the manager's lifetime because an MvvmCross subscription lasts only while its
        /// token is referenced.
        /// </summary>
        private readonly MvxSubscriptionToken _connectToken;
        private readonly MvxSubscriptionToken _closeToken;

        public SecretGroupManager(
            IMvxNavigationService navigationService,
            IMvxViewModelLoader viewModelLoader,
            IMvxMessenger messenger,
            ISessionManager sessionManager,
            ILoggerFactory loggerFactory,
            IMapper mapper)
        {
            _navigationService = navigationService;
            _viewModelLoader = viewModelLoader;
            _sessionManager = sessionManager;
            _mapper = mapper;
            _messenger = messenger;
            _logger = loggerFactory.CreateLogger<SecretGroupManager>();
            _connectToken = messenger.SubscribeOnMainThread<SessionManagerSessionConnectedMessage>(SessionConnected);
            _closeToken = messenger.SubscribeOnMainThread<SessionManagerSessionClosedMessage>(SessionClosed);
        }

        public async Task CloseGroup(string groupId)
        {
            // Cancellation comes before removing the group, so sessions still being opened for it
            // are stopped first; an unknown id does nothing in either step.
            if (_bulkOpenCancellationTokenSources.TryRemove(
                    groupId,
                    out var bulkOpenCancellationTokenSource))
            {
                bulkOpenCancellationTokenSource.Cancel();
            }

            if (_groups.TryRemove(groupId, out var group))
            {
                (group as ITabViewModel).Close();
                await _navigationService.Close(group as MvxViewModel).ConfigureAwait(false);
            }
        }

        public async Task AddSessionToGroup(string groupId, string sessionId)
        {
            // An unknown group id or session id makes the call do nothing.
            if (_groups.TryGetValue(groupId, out var group))
            {
                var session = _sessionManager
                    .GetSessions()
                    .Where(c => c.SessionId == sessionId)
                    .FirstOrDefault();

                if (session != null)
                {
                    // A session belongs to at most one group, so it leaves its current one first,
                    // even when that is the same group it is joining.
                    if (session.Group != null)
                    {
                        await RemoveSessionFromGroup(sessionId);
                    }

                    session.Group = group.Group;
                    await group.AddSession(session.SessionId);
                }
            }
        }

        public async Task RemoveSessionFromGroup(string sessionId)
        {
            var session = _sessionManager
                .GetSessions()
                .Where(c => c.SessionId == sessionId)
                .FirstOrDefault();

            if (session != null)
            {
                // If the session's group has already been closed, only the session's Group
                // reference is cleared.
                if (session.Group != null && _groups.TryGetValue(session.Group.Id, out var group))
                {
                    await group.RemoveSession(session.SessionId);
                }
                session.Group = null;
            }
        }

        public async Task OpenSshGroup(IEnumerable<Secret> secrets, string name)
        {
            // Names of the open groups, used only to test the candidate name for collisions.
            var existingNames = _groups.Select(c => c.Value.Group.Name).ToDictionary(c => c);
            var hasName = name != null;
            name ??= "New Group";
            var newName = hasName ? name : name + "";
            // Example: with "New Group" and "New Group 2" open and a null name, the loop tries
            // "New Group", then "New Group 2", and settles on "New Group 3".
            var counter = 2;
            while (existingNames.ContainsKey(newName))
            {
                newName = $"{name} {counter}";
                counter++;
            }

            // The group stores clones made through the mapper, while BulkOpenSessions below
            // receives the original secrets.
            var group = new SshSecretGroup
            {
                Id = Guid.NewGuid().ToString(),
                Name = newName,
                Secrets = secrets.Select(CloneSecret).ToList(),
            };

            var createGroup = new CreateSshGroupRequest
            {
                Group = group,
            };

            // The instance is loaded here, not created by navigation, so the same object can be
            // kept in _groups.
            var newGroup = _viewModelLoader.LoadViewModel(
                new MvxViewModelInstanceRequest(typeof(SshGroupViewModel)),
                null,
                null) as SshGroupViewModel;
            await _navigationService.Navigate<CreateSshGroupRequest>(
                    newGroup,
                    createGroup)
                .ConfigureAwait(false);

            // Registered after navigation and before the bulk open starts, so connected messages
            // from that bulk open find this group.
            _groups[group.Id] = newGroup;
            var bulkOpenCancellationTokenSource = _bulkOpenCancellationTokenSources[group.Id] =
                new CancellationTokenSource();
            // The context carries the group and its token; awaiting means this task completes only
            // when BulkOpenSessions does.
            await _sessionManager.BulkOpenSessions(secrets,
                    new BulkOpenContext
                    {
                        Group = group,
                        CancellationToken = bulkOpenCancellationTokenSource.Token
                    })
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Messages with no group id, or an id no longer registered, are ignored.
        /// </summary>
        private async void SessionClosed(SessionManagerSessionClosedMessage sshSessionClosedMessage)
        {
            if (!string.IsNullOrEmpty(sshSessionClosedMessage.SecretGroupId) &&
                _groups.TryGetValue(sshSessionClosedMessage.SecretGroupId, out var group))
            {
                await group.RemoveSession(sshSessionClosedMessage.SessionId).ConfigureAwait(false);
            }
        }

        private async void SessionConnected(SessionManagerSessionConnectedMessage sshSessionConnectedMessage)
        {
            if (!string.IsNullOrEmpty(sshSessionConnectedMessage.SecretGroupId) &&
                _groups.TryGetValue(sshSessionConnectedMessage.SecretGroupId, out var group))
            {
                await group.AddSession(sshSessionConnectedMessage.SessionId).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Used as the Select delegate in OpenSshGroup; delegates to the secret's own CloneSecret
        /// with the shared mapper.
        /// </summary>
        private Secret CloneSecret(Secret secret)
        {
            return secret.CloneSecret(_mapper);
        }
    }
}
