/*
 * A tab view model for a group of SSH sessions: it lists them, refreshes their screenshots while
 * the tab is selected, and sends typed commands or console keys to every session in the group.
 * AddSession and RemoveSession change the list by session id and keep SessionsCount and its
 * localized text in step. A loop started in the constructor publishes an update message each
 * second while the group has sessions and is selected, and the main-thread subscriber refreshes
 * the screenshots. Close unsubscribes, cancels the shared token to end the loop and any pending
 * Mac-path delay, then awaits the loop.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.ViewModels.SessionGroups;
using Dratanor.ConnectionManager.Core.Managers;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.Collections.Concurrent;

namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions;

public class SshGroupViewModel : TabViewModelBase<CreateSshGroupRequest>, ISecretGroupViewModel
{
  /// <summary>
  /// Cancelled only in Close, which ends the screenshot loop and interrupts the delay between
  /// sessions in a Mac broadcast.
  /// </summary>
  private readonly CancellationTokenSource _cts = new();
  private Task _closingGroupWaitLoopTask;
  /// <summary>
  /// 0 when idle and 1 while a broadcast runs; it is changed only through Interlocked, so two
  /// broadcasts never overlap.
  /// </summary>
  private int _isExecutingCommandsFlag;
  private int _sessionsCount;
  public IMvxCommand OpenSessionCommand { get; private set; }
  private readonly IMapper _mapper;
  public IMvxCommand<string> SetTabNameCommand { get; protected set; }
  public IMvxCommand<string[]> ExecuteCommandsCommand { get; private set; }
  public IMvxCommand<(ConsoleKey Key, string Value)> SendConsoleKeyCommand { get; private set; }
  public MvxInteraction UpdateScreenShotsInteraction { get; private set; }
  /// <summary>
  /// Comparing 1 with 1 and writing 1 never changes the flag, so this is an atomic read.
  /// </summary>
  public bool IsExecutingCommands => Interlocked.CompareExchange(ref _isExecutingCommandsFlag, 1, 1) == 1;

  private IEnumerable<string> _observingSessions;
  private string _text;
  private string _sessionsCountText;
  private MvxObservableCollection<ActiveSessionViewModel> _sessions = new();
  private readonly IMvxMessenger _messenger;
  private readonly IAppSettings _appSettings;
  private readonly ISessionManager _sessionManager;
  private readonly ISecretGroupManager _secretGroupManager;
  private readonly MvxSubscriptionToken _messengerToken;
  private readonly IMvxNavigationService _navigationService;
  private readonly IScreenshotsClientsManager _screenshotsClientsManager;

  public override string Tag => Group.Id;

  public override string Text
  {
    get => _text;
    set
    {
      _text = value;
      RaisePropertyChanged(nameof(Text));
    }
  }

  public MvxObservableCollection<ActiveSessionViewModel> Sessions
  {
    get => _sessions;
    set
    {
      _sessions = value;
      RaisePropertyChanged(nameof(Sessions));
    }
  }

  public int SessionsCount
  {
    get => _sessionsCount;
    set
    {
      _sessionsCount = value;
      // The count picks the resource key: 0 gives "NoSshSession", 1 gives "sshSession", and 3
      // gives "sshSessions" formatted with 3.
      SessionsCountText = string.Format(TextSource.GetText(_sessionsCount > 1 ? "sshSessions" : _sessionsCount == 1 ? "sshSession" : "NoSshSession"), _sessionsCount);
      RaisePropertyChanged(nameof(SessionsCount));
    }
  }

  public string SessionsCountText
  {
    get => _sessionsCountText;
    set
    {
      _sessionsCountText = value;
      RaisePropertyChanged(nameof(SessionsCountText));
    }
  }

  public SshGroupViewModel(
    ISessionManager sessionManager,
    ISecretGroupManager secretGroupManager,
    IMvxNavigationService navigationService,
    IMvxMessenger messenger,
    IAppWaitStateManager appWaitStateManager,
    IScreenshotsClientsManager screenshotsManager, IMapper mapper, IAppSettings appSettings)
  {
    _secretGroupManager = secretGroupManager;
    _screenshotsClientsManager = screenshotsManager;
    _navigationService = navigationService;
    _sessionManager = sessionManager;
    _appSettings = appSettings;
    _messenger = messenger;
    _mapper = mapper;

    CloseCommand = new MvxCommand(CloseAction);
    SetTabNameCommand = new MvxCommand<string>(tabName =>
    {
      Text = tabName;
    });

    OpenSessionCommand = new MvxCommand<object>(async _val =>
    {
      if (_val is ActiveSessionViewModel val)
      {
        await _sessionManager.OpenSession(val.SessionId).ConfigureAwait(false);
      }
    });

    // The helper is async void, so the command returns at once, and it is dropped while another
    // broadcast is still running.
    ExecuteCommandsCommand = new MvxCommand<string[]>((commandString) =>
      ExecuteWithSyncAsync(x => x.ExecuteCommand(commandString)));

    SendConsoleKeyCommand = new MvxCommand<(ConsoleKey Key, string Value)>(async (x) =>
    {
      var request = new ConfirmationRequest(
        title: "Warning",
        message: x.Value)
      {
        Tag = Tag,
      };

      var result = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
        request);

      // The key reaches the sessions only if the confirmation dialog, which shows the key's Value
      // text, returns a result that converts to true.
      if ((bool)result)
      {
        ExecuteWithSyncAsync(session =>
          session.ExecuteConsoleKeyCommand(x.Key));
      }
    });
    _messengerToken = messenger.SubscribeOnMainThread<UpdateScreenShotsMessage>(ScreenShotsUpdatedMessageObserver);
    UpdateScreenShotsInteraction = new MvxInteraction();
    // The loop runs from construction until Close cancels _cts.
    _closingGroupWaitLoopTask = LoopWaitClosingGroupPortalTask();
    // Going through the setter fills SessionsCountText before any session is added.
    SessionsCount = 0;
  }

  public override void Prepare(CreateSshGroupRequest request)
  {
    Group = request.Group;
    Text = Group.Name;
  }

  public void UpdateObservingSessions(List<string> sessions)
  {
    // If both lists are non-null, their elements are compared in order; otherwise only the
    // references are compared, so null to null counts as no change. The screenshot manager is told
    // only when something changed.
    if ((_observingSessions != null && sessions != null) ? !_observingSessions.SequenceEqual(sessions) : _observingSessions != sessions)
    {
      _observingSessions = sessions;
      _screenshotsClientsManager.SetSessionsForClient(Tag, sessions);
    }
  }
  private void ScreenShotsUpdatedMessageObserver(UpdateScreenShotsMessage msg)
  {
    // The message's sender is not checked, so every group receives every group's messages, and
    // only the selected tab acts on them.
    if (Selected)
    {
      // ToList takes a snapshot, so changes to Sessions during the refresh do not break the
      // iteration.
      Sessions.ToList().ForEach(x => { x.UpdateScreenshot(); });
      UpdateScreenShotsInteraction.Raise();
    }
  }

  public Task RemoveSession(string sessionId)
  {
    var session = Sessions.FirstOrDefault(_ => _.SessionId == sessionId);

    if (session != null)
    {
      _ = Sessions.Remove(session);
      // The count drops only when an entry was actually removed, which keeps it equal to
      // Sessions.Count.
      SessionsCount--;
    }

    return Task.FromResult(0);
  }

  public Task AddSession(string sessionId)
  {
    // Only sessions the session manager knows, and that are SSH sessions, are added, and an id
    // already in the list is ignored.
    if (_sessionManager.TryGetSession(sessionId, out ISessionViewModel vm) && vm is ISshSessionViewModel)
    {
      if (!Sessions.Any(_ => _.SessionId == sessionId))
      {
        Sessions.Add(_mapper.Map<ActiveSessionViewModel>(vm));
        SessionsCount++;
      }
    }
    return Task.FromResult(0);
  }

  private async Task LoopWaitClosingGroupPortalTask()
  {
    while (true)
    {
      try
      {
        // Nothing is published while the group is empty or unselected, but the one-second wait
        // still runs.
        if (SessionsCount > 0)
        {
          if (Selected)
          {
            _messenger.Publish(new UpdateScreenShotsMessage(this));
          }
        }

        // Cancelling _cts makes Delay throw, and the catch then breaks out of the loop; an
        // exception from Publish also ends it.
        await Task.Delay(1000, _cts.Token).ConfigureAwait(false);
      }
      catch
      {
        break;
      }
    }
  }

  protected override bool CanClose() => true;
  /// <summary>
  /// Unsubscribing before cancelling stops further refreshes, and the await finishes once the
  /// pending Delay throws.
  /// </summary>
  public override async void Close()
  {
    base.Close();
    _messenger.Unsubscribe<UpdateScreenShotsMessage>(_messengerToken);
    _cts.Cancel();
    await _closingGroupWaitLoopTask.ConfigureAwait(false);
  }

  /// <summary>
  /// Closing goes through the group manager by group id, and CanClose always allows it.
  /// </summary>
  protected override async void CloseAction()
  {
    await _secretGroupManager.CloseGroup(Group.Id).ConfigureAwait(false);
  }

  private async void ExecuteWithSyncAsync(Func<ISshSessionViewModel, Task> taskAction)
  {
    if (Interlocked.CompareExchange(ref _isExecutingCommandsFlag, 1, 0) != 0)
    {
      return;
    }

    try
    {
      // Each per-session task is started but not awaited. On Mac the sessions are started one by
      // one, 270 ms apart, so 4 sessions hold the flag for about 1080 ms.
      if (_appSettings.IsMacApp)
      {
        var sessions = Sessions.Select(_ => _.SessionViewModel as ISshSessionViewModel).ToList();

        foreach (var session in sessions)
        {
          _ = taskAction(session);
          await Task.Delay(270, _cts.Token).ConfigureAwait(false);
        }
      }
      else
      {
        // Parallel.ForEach runs on the thread pool and only starts the tasks, so the flag clears
        // once every task has started, not when they finish.
        await Task.Run(() => Parallel.ForEach(Sessions, x =>
        {
          _ = taskAction(x.SessionViewModel as ISshSessionViewModel);
        })).ConfigureAwait(false);
      }
    }
    catch (OperationCanceledException)
    {
      // Expected when app is closing.
    }
    catch (Exception)
    {
      // a session that fails the command ends neither the broadcast nor the app
    }
    finally
    {
      // Runs on every outcome, including cancellation and failure, so a later broadcast is never
      // blocked.
      _ = Interlocked.CompareExchange(ref _isExecutingCommandsFlag, 0, 1);
    }
  }

  /// <summary>
  /// Carries only its sender, and the observer ignores it.
  /// </summary>
  internal class UpdateScreenShotsMessage : MvxMessage
  {
    public UpdateScreenShotsMessage(object sender) : base(sender)
    {
    }
  }
}
