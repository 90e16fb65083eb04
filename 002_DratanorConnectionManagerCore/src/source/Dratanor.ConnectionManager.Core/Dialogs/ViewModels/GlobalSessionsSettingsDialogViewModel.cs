/*
 * Lets the user edit the global session settings (RDP, SSH terminal, tab naming, log level) and
 * reports whether a browser extension helper answers on a local named pipe. Prepare must run
 * first: it maps the request's settings into a separate copy. The bound properties read and write
 * that copy, so the original stays untouched until Save. Every property change re-evaluates
 * CanSave, which compares the copy with the original and checks the listed value objects and the
 * pending log level. Save validates, then persists through the settings provider and log level
 * manager; Cancel and window close finish the dialog with a false result.
 */
using FluentValidation.Results;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Microsoft.Extensions.Logging;
using AutoMapper;
using System.IO.Pipes;
using System.Text;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
// using Dratanor.ConnectionManager.Core.Host.Base; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.WebPasswords.Common;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels;

/// <summary>
/// Implements IValueContainer, so the color value objects built in Prepare receive this instance
/// and can be reached through Container.
/// </summary>
public class GlobalSessionsSettingsDialogViewModel : DialogWithValidationViewModelBase<GlobalUserSettingsDialogRequest, DialogResultResponse>, IValueContainer
{
    private int[] fontSizes;
    private string[] characterSets;
    private readonly IMapper mapper;

    private string exampleTabContent;

    private UserSettings userSettings;
    /// <summary>
    /// Working copy produced by the mapper in Prepare. userSettings above stays as the baseline
    /// that CanSave compares against.
    /// </summary>
    private UserSettings userSettingsUpdated;

    private readonly IAppSettings appSettings;
    private readonly ISessionManager sessionManager;
    private readonly IUserSettingsProvider userSettingsProvider;

    /// <summary>
    /// Upper bound for the font size list, which InitializeFontSizes fills as 1 through 72.
    /// </summary>
    private readonly int maxFontSize = 72;
    /// <summary>
    /// Set only through the ChangePlatformSpecificSettings command and counted by CanSave as a
    /// pending change.
    /// </summary>
    private bool platformDependentSettingsChanged;
    /// <summary>
    /// Raised while UpdateColor copies a preset into the four color values, so UpdatePreset does
    /// not snap the preset selector back to index 0 during that copy.
    /// </summary>
    private bool updatingColors;

    private bool nmhStatusAvailable;
    private string nmhStatus;
    private string nmhComment;

    private readonly ILogLevelManager logLevelManager;
    /// <summary>
    /// Pending log level, seeded from the manager's current level; it is applied only in
    /// SaveAction.
    /// </summary>
    private LogLevel selectedLogLevel;

    /// <summary>
    /// IValue entries here are checked for HasChanges by CanSave and told to Save before the
    /// settings are persisted.
    /// </summary>
    private List<IValue> container = new();

    public List<IValue> Container => this.container;

    public GlobalSessionsSettingsDialogViewModel(
        IMvxNavigationService navigationService, ILocalization localization, IValidation validation,
        ISecretRepositoriesProvider secretRepositoriesProvider, IMapper mapper, IConfigurationManager configurationManager,
        IAppSettings appSettings, IAppWaitStateManager appWaitStateManager, IUserSettingsProvider userSettingsProvider,
        ISessionManager sessionManager, ILogLevelManager logLevelManager)
        : base(navigationService, localization, validation, appWaitStateManager)
    {
        this.userSettingsProvider = userSettingsProvider;
        this.appSettings = appSettings;
        this.mapper = mapper;
        this.sessionManager = sessionManager;
        this.logLevelManager = logLevelManager;
        // Reading the current level here lets CanSave detect a difference once the user picks
        // another level.
        this.selectedLogLevel = logLevelManager.GetCurrentLogLevel();

        this.CustomizeDrivesCommand = new MvxCommand(this.CustomizeDrivesAction);
        // CanSave is re-queried whenever a property changes, through InterceptRaisePropertyChanged
        // and UpdateCommands.
        this.SaveCommand = new MvxCommand(this.SaveAction, this.CanSave);
        this.CancelCommand = new MvxCommand(this.CancelAction);
        this.ExitCommand = new MvxCommand(this.ExitAction);
        this.CloseWindowInteraction = new();
        this.CancelCloseWindowInteraction = new();
        this.ChangePlatformSpecificSettings = new MvxCommand<bool>(ChangePlatformSpecificSettingsAction);
    }

    public IMvxCommand SaveCommand { get; set; }
    public IMvxCommand CancelCommand { get; set; }
    public IMvxCommand CustomizeDrivesCommand { get; set; }
    public IMvxCommand ExitCommand { get; private set; }

    public IMvxCommand ChangePlatformSpecificSettings { get; set; }
    public MvxInteraction<CloseWindowRequest> CloseWindowInteraction { get; private set; }
    public MvxInteraction<CloseWindowRequest> CancelCloseWindowInteraction { get; private set; }

    /// <summary>
    /// Like the other RDP and SSH properties below, this reads and writes userSettingsUpdated
    /// directly, so it is usable only after Prepare has created that copy.
    /// </summary>
    public bool RunAsAdmin
    {
        get => this.userSettingsUpdated.RdpSettings.RunAsAdmin;
        set
        {
            this.userSettingsUpdated.RdpSettings.RunAsAdmin = value;
            RaisePropertyChanged(nameof(RunAsAdmin));
        }
    }

    /// <summary>
    /// Enables clipboard redirection
    /// </summary>
    public bool IsLocalClipboardEnabled
    {
        get => this.userSettingsUpdated.RdpSettings.IsLocalClipboardEnabled;
        set
        {
            this.userSettingsUpdated.RdpSettings.IsLocalClipboardEnabled = value;
            RaisePropertyChanged(nameof(IsLocalClipboardEnabled));
        }
    }

    /// <summary>
    /// Enables printer redirection
    /// </summary>
    public bool IsLocalPrinterEnabled
    {
        get => this.userSettingsUpdated.RdpSettings.IsLocalPrinterEnabled;
        set
        {
            this.userSettingsUpdated.RdpSettings.IsLocalPrinterEnabled = value;
            RaisePropertyChanged(nameof(IsLocalPrinterEnabled));
        }
    }

    /// <summary>
    /// Enables smart cards redirection
    /// </summary>
    public bool IsLocalSmartCardsEnabled
    {
        get => this.userSettingsUpdated.RdpSettings.IsLocalSmartCardsEnabled;
        set
        {
            this.userSettingsUpdated.RdpSettings.IsLocalSmartCardsEnabled = value;
            RaisePropertyChanged(nameof(IsLocalSmartCardsEnabled));
        }
    }

    /// <summary>
    /// Enables WebAuthn redirection
    /// </summary>
    public bool IsWebAuthnRedirectionEnabled
    {
        get => this.userSettingsUpdated.RdpSettings.IsWebAuthnRedirectionEnabled;
        set
        {
            this.userSettingsUpdated.RdpSettings.IsWebAuthnRedirectionEnabled = value;
            RaisePropertyChanged(nameof(IsWebAuthnRedirectionEnabled));
        }
    }

    public bool IsAutoExpand
    {
        get => this.userSettingsUpdated.RdpSettings.AutoExpand;
        set
        {
            this.userSettingsUpdated.RdpSettings.AutoExpand = value;
            RaisePropertyChanged(nameof(IsAutoExpand));
        }
    }

    /// <summary>
    /// Tri-state view of drive sharing: false when sharing is off, true when it is on with no drive
    /// list (null or empty), and null when it is on with a specific drive list. For example,
    /// enabled with drives C and D gives null.
    /// </summary>
    public bool? IsLocalDrivesEnabled
    {
        get => !this.userSettingsUpdated.RdpSettings.IsLocalDrivesEnabled ? false : (this.userSettingsUpdated.RdpSettings.SharedLocalDrives?.Length ?? 0) == 0 ? true : null;
        set
        {
            // Both true and null enable sharing. Clearing the drive list afterwards means the
            // getter then reports true, not null.
            this.userSettingsUpdated.RdpSettings.IsLocalDrivesEnabled = value != false;
            this.userSettingsUpdated.RdpSettings.SharedLocalDrives = null;
            RaisePropertyChanged(nameof(IsLocalDrivesEnabled));
        }
    }

    public WindowsShortcutsMode ShortcutsMode
    {
        get => this.userSettingsUpdated.RdpSettings.ShortcutsMode;
        set
        {
            this.userSettingsUpdated.RdpSettings.ShortcutsMode = value;
            RaisePropertyChanged(nameof(ShortcutsMode));
        }
    }

    public bool RemapMacShortcutsToWindows
    {
        get => this.userSettingsUpdated.RdpSettings.RemapMacShortcutsToWindows;
        set
        {
            this.userSettingsUpdated.RdpSettings.RemapMacShortcutsToWindows = value;
            RaisePropertyChanged(nameof(RemapMacShortcutsToWindows));
        }
    }

    /// <summary>
    /// Allow playing audio during RDP sessions. Redirect audio to local computer.
    /// </summary>
    public AudioResources Audio
    {
        get => this.userSettingsUpdated.RdpSettings.Audio;
        set
        {
            this.userSettingsUpdated.RdpSettings.Audio = value;
            RaisePropertyChanged(nameof(Audio));
        }
    }

    /// <summary>
    /// Allow recording audio during RDP sessions.
    /// </summary>
    public bool IsRecordAudio
    {
        get => this.userSettingsUpdated.RdpSettings.IsRecordAudio;
        set
        {
            this.userSettingsUpdated.RdpSettings.IsRecordAudio = value;
            RaisePropertyChanged(nameof(IsRecordAudio));
        }
    }

    public DesktopSize SelectedDesktopSize
    {
        get => this.userSettingsUpdated.RdpSettings.DesktopSize;
        set
        {
            this.userSettingsUpdated.RdpSettings.DesktopSize = value;
            RaisePropertyChanged(nameof(SelectedDesktopSize));
        }
    }

    public IList<DesktopSize> DesktopSizes => DesktopSizeHelper.AllSizes;

    public ColorDepth SelectedColorDepth
    {
        get => this.userSettingsUpdated.RdpSettings.ColorDepth;
        set
        {
            this.userSettingsUpdated.RdpSettings.ColorDepth = value;
            RaisePropertyChanged(nameof(SelectedColorDepth));
        }
    }

    public IList<ColorDepth> ColorDepths
    {
        // Builds a new list of every ColorDepth enum value on each read.
        get => Enum.GetValues(typeof(ColorDepth)).Cast<ColorDepth>().ToList();
    }

    public LogLevel SelectedLogLevel
    {
        get => this.selectedLogLevel;
        set
        {
            this.selectedLogLevel = value;
            RaisePropertyChanged(nameof(SelectedLogLevel));
        }
    }

    public IList<LogLevel> LogLevels
    {
        get => this.logLevelManager.AllowedLogLevels;
    }

    /// <summary>
    /// Opens the drive selection dialog with the current sharing flag and drive list. The reply is
    /// applied only when that dialog reports Result true.
    /// </summary>
    private async void CustomizeDrivesAction()
    {
        LocalDrivesResponse response = await this.navigationService.Navigate<LocalDrivesDialogViewModel, LocalDrivesRequest, LocalDrivesResponse>(new()
        {
            ShareDrives = this.userSettingsUpdated.RdpSettings.IsLocalDrivesEnabled,
            Drives = this.userSettingsUpdated.RdpSettings.SharedLocalDrives?.ToList()
        }).ConfigureAwait(false);

        if (response.Result)
        {
            this.userSettingsUpdated.RdpSettings.IsLocalDrivesEnabled = response.ShareDrives;
            this.userSettingsUpdated.RdpSettings.SharedLocalDrives = response.Drives?.ToArray();

            // Refreshes the tri-state checkbox, whose value depends on both the flag and the drive
            // list.
            await RaisePropertyChanged(nameof(IsLocalDrivesEnabled));
        }
    }

    public string[] CharacterSets
    {
        get => this.characterSets;
        set
        {
            this.characterSets = value;
            RaisePropertyChanged(nameof(this.CharacterSets));
        }
    }

    public int[] FontSizes
    {
        get => this.fontSizes;
        set
        {
            this.fontSizes = value;
            RaisePropertyChanged(nameof(this.FontSizes));
        }
    }

    public string SelectedFont
    {
        get => this.userSettingsUpdated.SshSettings.Font;
        set
        {
            this.userSettingsUpdated.SshSettings.Font = value;
            RaisePropertyChanged(nameof(this.SelectedFont));
        }
    }

    public string SelectedCharacterSet
    {
        get => this.userSettingsUpdated.SshSettings.CharacterSet;
        set
        {
            this.userSettingsUpdated.SshSettings.CharacterSet = value;
            RaisePropertyChanged(nameof(this.SelectedCharacterSet));
        }
    }

    public int SelectedFontSize
    {
        get => this.userSettingsUpdated.SshSettings.FontSize;
        set
        {
            this.userSettingsUpdated.SshSettings.FontSize = value;
            RaisePropertyChanged(nameof(this.SelectedFontSize));
        }
    }

    /// <summary>
    /// Index 0 stands for custom colors; index n selects SshTerminalColors.Presets[n - 1] through
    /// UpdateColor.
    /// </summary>
    public ContainerValue<SshTerminalColors, string> PresetColors { get; private set; }
    public Value<SshTerminalColors, string> BackgroundColor { get; private set; }
    public Value<SshTerminalColors, string> ForegroundColor { get; private set; }
    public Value<SshTerminalColors, string> BoldColor { get; private set; }
    public Value<SshTerminalColors, string> UnderlinedColor { get; private set; }

    public bool DisplayServerNameBeforeSecretName
    {
        get => this.userSettingsUpdated.TabNamingSettings.DisplayServerNameBeforeSecretName;
        set
        {
            this.userSettingsUpdated.TabNamingSettings.DisplayServerNameBeforeSecretName = value;
            RaisePropertyChanged(nameof(DisplayServerNameBeforeSecretName));
            // The tab name preview depends on this flag, so it is rebuilt on every change.
            this.CombineExample();
        }
    }

    public bool ReplaceLocalSecretNameWithMapped
    {
        get => this.userSettingsUpdated.TabNamingSettings.ReplaceLocalSecretNameWithMapped;
        set
        {
            this.userSettingsUpdated.TabNamingSettings.ReplaceLocalSecretNameWithMapped = value;
            RaisePropertyChanged(nameof(this.ReplaceLocalSecretNameWithMapped));
            this.CombineExample();
        }
    }

    public string ExampleTabContent
    {
        get => this.exampleTabContent;
        set
        {
            this.exampleTabContent = value;
            RaisePropertyChanged(nameof(this.ExampleTabContent));
        }
    }

    /// <summary>
    /// Three preview slots: 0 uses localized placeholder labels, 1 is a sample RDP tab and 2 is a
    /// sample SSH tab.
    /// </summary>
    private string[] exampleTabContents = new string[3];

    public string[] ExampleTabContents
    {
        get => this.exampleTabContents;
        set
        {
            this.exampleTabContents = value;
            RaisePropertyChanged(nameof(this.ExampleTabContents));
        }
    }

    public bool PlatformDependentSettingsChanged
    {
        get => this.platformDependentSettingsChanged;
        set
        {
            this.platformDependentSettingsChanged = value;
            // Like every raised change, this triggers UpdateCommands, so the Save button reflects
            // the new flag.
            RaisePropertyChanged(nameof(PlatformDependentSettingsChanged));
        }
    }

    public bool NmhStatusAvailable
    {
        get => this.nmhStatusAvailable;
        set
        {
            this.nmhStatusAvailable = value;
            RaisePropertyChanged(nameof(NmhStatusAvailable));
        }
    }

    public string NmhStatus
    {
        get => this.nmhStatus;
        set
        {
            this.nmhStatus = value;
            RaisePropertyChanged(nameof(NmhStatus));
        }
    }

    public string NmhComment
    {
        get => this.nmhComment;
        set
        {
            this.nmhComment = value;
            RaisePropertyChanged(nameof(NmhComment));
        }
    }

    /// <summary>
    /// Order matters: the copy must exist before the color values, font list and preview read from
    /// it.
    /// </summary>
    public override void Prepare(GlobalUserSettingsDialogRequest request)
    {
        base.Prepare(request);

        this.userSettings = request.UserSettings;
        this.userSettingsUpdated = this.mapper.Map<UserSettings>(this.userSettings);

        // Lists every encoding display name the runtime reports, sorted alphabetically, as the SSH
        // character set choices.
        this.CharacterSets = Encoding.GetEncodings().Select(e => e.DisplayName).OrderBy(name => name).ToArray();

        // If the copied settings carry no terminal colors, the defaults from app settings are
        // assigned into the copy, so the value objects below always get a non-null instance.
        SshTerminalColors colors = this.userSettingsUpdated.SshSettings.TerminalColors ?? (this.userSettingsUpdated.SshSettings.TerminalColors = this.appSettings.DefaultUserSettings.SshSettings.TerminalColors);
        this.PresetColors = new ContainerValue<SshTerminalColors, string>(appSettings.IsMacApp, this, nameof(PresetColors),
            colors, SshTerminalColors.PresetNames.ToList(), true, UpdateColor);
        // All four color values share the same colors object, and each reports edits through
        // UpdatePreset.
        this.BackgroundColor = new Value<SshTerminalColors, string>(this, nameof(BackgroundColor), colors, UpdatePreset);
        this.ForegroundColor = new Value<SshTerminalColors, string>(this, nameof(ForegroundColor), colors, UpdatePreset);
        this.UnderlinedColor = new Value<SshTerminalColors, string>(this, nameof(UnderlinedColor), colors, UpdatePreset);
        this.BoldColor = new Value<SshTerminalColors, string>(this, nameof(BoldColor), colors, UpdatePreset);

        InitializeFontSizes();
        CombineExample();
        // The pipe probe runs without being awaited; its status properties update whenever it
        // completes.
        _ = CheckNmhState();
    }

    /// <summary>
    /// A manual edit to any single color marks the scheme as custom by moving the preset selector
    /// to index 0.
    /// </summary>
    private void UpdatePreset(string value)
    {
        if (!this.updatingColors)
        {
            this.PresetColors.Index = 0;
        }
    }

    /// <summary>
    /// Value 0 (custom) leaves the colors alone. For example, value 2 copies the four colors of
    /// Presets[1].
    /// </summary>
    private void UpdateColor(int value)
    {
        if (value > 0)
        {
            this.updatingColors = true;

            SshTerminalColors t = SshTerminalColors.Presets[value - 1];
            this.BackgroundColor.V = t.BackgroundColor;
            this.ForegroundColor.V = t.ForegroundColor;
            this.UnderlinedColor.V = t.UnderlinedColor;
            this.BoldColor.V = t.BoldColor;

            this.updatingColors = false;
        }
    }

    /// <summary>
    /// Closing the window is treated like Cancel, so no edits are kept.
    /// </summary>
    protected override void CloseDialogAction()
    {
        CancelAction();
    }

    /// <summary>
    /// Save is enabled if any one source reports a change: a container value, the platform flag,
    /// inequality between baseline and copy, or a log level differing from the manager's.
    /// </summary>
    private bool CanSave()
    {
        bool cs = false;
        foreach (IValue v in this.container)
        {
            cs |= v.HasChanges;
        }

        return this.PlatformDependentSettingsChanged || cs
            || !this.userSettings.Equals(this.userSettingsUpdated) || !logLevelManager.GetCurrentLogLevel().Equals(selectedLogLevel);
    }

    private void ChangePlatformSpecificSettingsAction(bool changed)
    {
        PlatformDependentSettingsChanged = changed;
    }

    /// <summary>
    /// With active sessions, the user must confirm first. The message key depends on whether
    /// external applications are also running, and declining raises the cancel interaction instead
    /// of closing.
    /// </summary>
    private async void ExitAction()
    {
        if (this.sessionManager.CheckActiveSessionsRunning())
        {
            bool isExternalPresent = this.sessionManager.CheckExternalApplicationsRunning();
            bool close = await this.navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                new ConfirmationRequest(isExternalPresent ? "close_all_and_exit_app_message" : "close_connections_and_exit_app_message"));
            if (close)
            {
                // Sessions are closed before the main window close is requested below.
                await this.sessionManager.CloseAllSessions();
            }
            else
            {
                CancelCloseWindowInteraction.Raise(new() { IsMainWindow = true });
                return;
            }
        }

        CloseWindowInteraction.Raise(new() { IsMainWindow = true });
    }

    private async void CancelAction()
    {
        await FinishDialog(new() { Result = false });
    }

    /// <summary>
    /// Nothing is saved while validation errors remain, and the dialog stays open in that case.
    /// </summary>
    private async void SaveAction()
    {
        this.ForseValidation();
        if (!this.HasErrors)
        {
            // Container values are saved before the settings copy is persisted, so their changes
            // are applied first.
            foreach (IValue v in container)
            {
                v.Save();
            }

            // The wait state spans both persistence calls and is disposed before the dialog
            // finishes.
            using (AppWaitState? state = await AppWaitState.CreateWaitState(this.appWaitStateManager))
            {
                await this.userSettingsProvider.SaveUserSettings(this.userSettingsUpdated);
                await this.logLevelManager.SetLogLevel(this.selectedLogLevel);
            }

            await FinishDialog(new() { Result = true });
        }
    }

    private void InitializeFontSizes()
    {
        // Assigning through the property raises the change notification; the loop then fills that
        // same array in place, so index i holds size i + 1.
        this.FontSizes = new int[this.maxFontSize];
        for (int i = 0; i < maxFontSize; i++)
        {
            this.fontSizes[i] = i + 1;
        }
    }

    protected override ValidationResult ValidateModel(IValidation validation)
    {
        // Validation runs against the edited copy, not the baseline.
        return validation.Validate(this.userSettingsUpdated);
    }

    protected override void UpdateCommands()
    {
        base.UpdateCommands();

        this.SaveCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Every property change refreshes command state first. Returning NotIntercepted lets the
    /// notification still reach the view.
    /// </summary>
    protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs changedArgs)
    {
        UpdateCommands();

        return MvxInpcInterceptionResult.NotIntercepted;
    }

    private void CombineExample()
    {
        string secretName = TextSource.GetText(this.ReplaceLocalSecretNameWithMapped ? "TextBlock_MappedSecretName" : "TextBlock_SecretName");
        string serverName = TextSource.GetText("TextBlock_ServerName");
        // Prefix applied only to the fixed sample tabs; slot 0 instead switches to the mapped
        // secret name label.
        string mappedName = this.ReplaceLocalSecretNameWithMapped ? "Mapped " : "";

        this.exampleTabContents[2] = this.DisplayServerNameBeforeSecretName ? "203.0.113.20 (" + mappedName + "Customer SSH)" : mappedName + "Customer SSH (203.0.113.20)";
        this.exampleTabContents[1] = this.DisplayServerNameBeforeSecretName ? "10.10.100.10 (" + mappedName + "Win10 RDP)" : mappedName + "Win10 RDP (10.10.100.10)";
        // ExampleTabContent and slot 0 get the same string.
        this.ExampleTabContent = this.exampleTabContents[0] = this.DisplayServerNameBeforeSecretName ? serverName + " (" + secretName + ")" : secretName + " (" + serverName + ")";
        // The array is changed in place, so its change has to be raised explicitly for bindings to
        // refresh.
        RaisePropertyChanged(nameof(this.ExampleTabContents));
    }

    /// <summary>
    /// Probes the local pipe server: connects within 2000 ms, sends one JSON line asking for the
    /// extension ID, and reads one JSON line back as an array of IDs. The result is written to the
    /// status properties.
    /// </summary>
    private async Task CheckNmhState()
    {
        using NamedPipeClientStream pipeClient = new(".", "Dratanor.ConnectionManager.WebPasswords.Win", PipeDirection.InOut, PipeOptions.Asynchronous);
        try
        {
            // Any failure to connect, including the timeout, ends here with a not connected status
            // and skips the exchange below.
            await pipeClient.ConnectAsync(2000);
        }
        catch
        {
            this.NmhStatusAvailable = true;

            this.NmhStatus = "Not connected";
            this.NmhComment = "WPF extension cannot be found. Please try installing or updating the extension on your preferred browser.";
            return;
        }

        StreamWriter sw = new(pipeClient);
        try
        {
            // Request extension ID
            ConnectionManagerMessage request = new();
            request.Type = MessageTypes.GetExtension;
            await sw.WriteLineAsync(JsonConvert.SerializeObject(request));
            await sw.FlushAsync();

            // Read the response
            StreamReader sr = new(pipeClient);
            // A single line is expected, holding a JSON string array of extension IDs.
            var resp = await sr.ReadLineAsync();

            if (!string.IsNullOrEmpty(resp))
            {
                var ids = JsonConvert.DeserializeObject<string[]>(resp);
                if (ids?.Length > 0)
                {
                    // Search for a matching extension
                    var ext = ExtensionsHelper.FindExtensionById(appSettings.GetConfigValue(GeneralConfigKey.WebPasswordsAllowedExtensions, false, false), ids);
                    if (ext != null)
                    {
                        NmhStatus = $"Connected to {ext.Name}";
                        // Returning here still runs the finally block, so the channel is closed
                        // and the status is shown.
                        return;
                    }
                }
            }

            // Reached when the reply is empty, has no IDs, or matches no allowed extension.
            NmhStatus = "Connected to unknown extension";
        }
        catch (Exception sE)
        {
            // Errors during the exchange keep the connection status but expose the exception
            // message as the comment.
            NmhStatus = "Connection error";
            NmhComment = sE.Message;
        }
        finally
        {
            // Send a graceful request to the server to exit
            ConnectionManagerMessage exitRequest = new();
            // The close request is sent on every path after a successful connection, including
            // after errors.
            exitRequest.Type = MessageTypes.CloseChannel;
            await sw.WriteLineAsync(JsonConvert.SerializeObject(exitRequest));
            await sw.FlushAsync();

            // The status becomes visible only after the close request has been written.
            NmhStatusAvailable = true;
        }
    }
}
