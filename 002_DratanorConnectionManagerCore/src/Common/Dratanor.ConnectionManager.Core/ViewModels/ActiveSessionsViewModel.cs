/*
 * Keeps a tab's list of active sessions in step with the session manager and drives periodic
 * screenshot refreshes. A loop started in the constructor publishes a timer message every
 * interval. Its handler runs on the main thread and refreshes screenshots only while the tab is
 * selected. Connected and closed messages add or remove single entries, while ViewAppearing
 * rebuilds the whole list from the manager. Close unsubscribes the three handlers and cancels the
 * loop through the one cancellation source, which is never recreated.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Controllers;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using MvvmCross.Plugin.Messenger;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public sealed class ActiveSessionsViewModel : TabViewModelWithoutRequestBase
    {
        private Task timerTask;
        private CancellationTokenSource cancelationTokenSource = new CancellationTokenSource();
        private readonly IAppSettings appSettings;
        private MvxObservableCollection<ActiveSessionViewModel> sessions = new MvxObservableCollection<ActiveSessionViewModel>();
        private readonly IMapper mapper;
        private IEnumerable<string> observingSessions;
        private readonly IMvxMessenger messenger;
        private readonly int interval;
        private readonly ISessionManager sessionManager;
        private readonly MvxSubscriptionToken timerMessageToken;
        private readonly IScreenshotsClientsManager screenshotsManager;
        private readonly MvxSubscriptionToken sessionClosedMessageToken;
        private readonly MvxSubscriptionToken sessionConnectedMessageToken;

        public ActiveSessionsViewModel(IMvxMessenger messenger, ISessionManager sessionManager, IScreenshotsClientsManager screenshotsManager, IMapper mapper, IAppSettings appSettings)
        {
            this.mapper = mapper;
            this.messenger = messenger;
            this.appSettings = appSettings;
            this.sessionManager = sessionManager;
            this.screenshotsManager = screenshotsManager;
            // Delay in milliseconds between timer messages: 1000 on Mac, 4000 elsewhere.
            interval = appSettings.IsMacApp ? 1000 : 4000;
            sessionConnectedMessageToken = messenger.SubscribeOnMainThread<SessionManagerSessionConnectedMessage>(SessionConnectedAction);
            sessionClosedMessageToken = messenger.SubscribeOnMainThread<SessionManagerSessionClosedMessage>(SessionClosedAction);
            timerMessageToken = messenger.SubscribeOnMainThread<ActiveSessionsViewModelTimer>(UpdateScreenShotsAction);
            OpenSessionCommand = new MvxCommand<object>(OpenSessionAction);
            // The loop starts at construction, so timer messages flow before the view appears;
            // UpdateScreenShotsAction ignores them until Selected is true.
            timerTask = StartTimer();
            UpdateScreenShotsInteraction = new MvxInteraction();
        }

        public IMvxCommand OpenSessionCommand { get; private set; }
        public override TabModelImage? Image => TabModelImage.ActiveSessions;
        public MvxInteraction UpdateScreenShotsInteraction { get; private set; }

        public MvxObservableCollection<ActiveSessionViewModel> Sessions
        {
            get => sessions;
            set
            {
                sessions = value;
                RaisePropertyChanged(() => Sessions);
            }
        }

        /// <summary>
        /// Unsubscribing first stops the handlers from running. Cancelling then makes Task.Delay
        /// throw, which StartTimer swallows, so awaiting timerTask finishes without an exception.
        /// </summary>
        public override async void Close()
        {
            messenger.Unsubscribe<SessionManagerSessionConnectedMessage>(sessionConnectedMessageToken);
            messenger.Unsubscribe<SessionManagerSessionClosedMessage>(sessionClosedMessageToken);
            messenger.Unsubscribe<ActiveSessionsViewModelTimer>(timerMessageToken);
            cancelationTokenSource.Cancel();
            await timerTask;
        }

        public override void ViewAppearing()
        {
            LoadSessions();
        }

        /// <summary>
        /// Sessions flagged RemovedFromView are left out, and the rest are ordered by CreatedOn,
        /// oldest first. The list is assigned through the Sessions setter, so bindings see a new
        /// collection instance rather than per-item changes.
        /// </summary>
        private void LoadSessions()
        {
            IEnumerable<ActiveSessionViewModel> sessionObjects =
                mapper.Map<IEnumerable<ActiveSessionViewModel>>(sessionManager.GetSessions()
                    .Where(s => !s.RemovedFromView));

            Sessions = new MvxObservableCollection<ActiveSessionViewModel>(sessionObjects.OrderBy(s => s.CreatedOn));
        }

        /// <summary>
        /// When both lists are non-null they are compared element by element in order, so ["a","b"]
        /// against ["b","a"] counts as a change. When either is null, a change is seen only if
        /// exactly one is null. The caller's list reference is stored, not copied.
        /// </summary>
        public void UpdateObservingSessions(List<string> sessions)
        {
            if (observingSessions != null && sessions != null ? !observingSessions.SequenceEqual(sessions) : observingSessions != sessions)
            {
                observingSessions = sessions;
                screenshotsManager.SetSessionsForClient(Tag, sessions);
            }
        }

        /// <summary>
        /// Timer handler. ToList copies the sessions into a List so that ForEach can be used, and
        /// the interaction is raised once after all updates.
        /// </summary>
        private void UpdateScreenShotsAction(ActiveSessionsViewModelTimer c)
        {
            if (Selected)
            {
                Sessions.ToList().ForEach(s => s.UpdateScreenshot());
                UpdateScreenShotsInteraction.Raise();
            }
        }

        private async void OpenSessionAction(object obj)
        {
            // Any argument that is not an ActiveSessionViewModel, including null, is ignored.
            if ((obj as ActiveSessionViewModel) is { } session)
            {
                await sessionManager.OpenSession(session.SessionId);
            }
        }

        /// <summary>
        /// Each pass publishes first and then waits, so the first tick happens immediately. The
        /// loop ends only through an exception. The empty catch swallows the cancellation from
        /// Close, as well as any exception from Publish.
        /// </summary>
        private async Task StartTimer()
        {
            try
            {
                while (true)
                {
                    messenger.Publish(new ActiveSessionsViewModelTimer(this));
                    await Task.Delay(interval, cancelationTokenSource.Token);
                }
            }
            catch { }
        }

        /// <summary>
        /// Only the first entry with a matching ID is removed, and unknown IDs are ignored. On Mac,
        /// a Sessions property change is raised on top of the collection's own notification.
        /// </summary>
        private void SessionClosedAction(SessionManagerSessionClosedMessage message)
        {
            var session = sessions.FirstOrDefault(s => s.SessionId == message.SessionId);
            if (session != null)
            {
                sessions.Remove(session);
                if (appSettings.IsMacApp)
                {
                    RaisePropertyChanged(() => Sessions);
                }
            }
        }

        /// <summary>
        /// Skips IDs already in the list, sessions the manager cannot find, and sessions marked
        /// RemovedFromView, matching the filter in LoadSessions. New entries are appended at the
        /// end rather than placed by CreatedOn.
        /// </summary>
        private void SessionConnectedAction(SessionManagerSessionConnectedMessage message)
        {
            if (!sessions.Any(s => s.SessionId == message.SessionId))
            {
                if (sessionManager.TryGetSession(message.SessionId, out var session))
                {
                    if (!session.RemovedFromView)
                    {
                        sessions.Add(mapper.Map<ActiveSessionViewModel>(session));
                        if (appSettings.IsMacApp)
                        {
                            RaisePropertyChanged(() => Sessions);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Message whose sender is the view model; it serves only as the timer tick.
        /// </summary>
        internal class ActiveSessionsViewModelTimer : MvxMessage
        {
            public ActiveSessionsViewModelTimer(object sender) : base(sender)
            {
            }
        }
    }
}
