/*
 * A dialog view model for editing one or several RDP secrets at once. Prepare maps the request's
 * secrets into working copies and wraps each editable setting in a BulkValue bound to both the
 * single copy and the list, so the view edits them together. Every property change re-evaluates
 * whether Save is enabled, which happens when any wrapped value or the credentials report changes.
 * SaveAction checks the host name and then the port, stops on the first failure, and otherwise
 * writes each value and the credentials to the copies before finishing the dialog. Cancel finishes
 * the dialog with a false result.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Validation;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels;

public class BulkEditRdpSecretsDialogViewModel : BulkItemsDialogViewModel<RdpSecretRequest, RdpSecretResponse>
{
    /// <summary>
    /// Mapped copy of the request's single secret, or null when the request has none; the
    /// BulkValues and credentials edit this copy rather than the request object.
    /// </summary>
    private RdpSecret one;
    /// <summary>
    /// Mapped copies of the request's secret list; an empty list means only the single secret is
    /// being edited.
    /// </summary>
    private List<RdpSecret> many;

    private readonly IMapper mapper;

    /// <summary>
    /// Backing field for SelectedColorDepthContainer; the view binds to the container, and its
    /// setter forwards the enum value to SelectedColorDepth.
    /// </summary>
    private EnumContainer<ColorDepth> selectedColorDepthContainer;
    private EnumContainer<DesktopSize> selectedDesktopSizeContainer;

    public BulkEditRdpSecretsDialogViewModel(
        IMvxNavigationService navigationService,
        ILocalization localization,
        IValidation validation,
        IMapper mapper,
        IAppWaitStateManager appWaitStateManager,
        ILocalRepositoryContentManager localSecretManager,
        IAppSettings appSettings)
        : base(
            navigationService,
            localization,
            validation,
            appWaitStateManager,
            localSecretManager,
            appSettings)
    {
        // CanSave acts as the command's can-execute check, and UpdateCommands asks the view to
        // re-query it after every property change.
        this.SaveCommand =
            new MvxCommand(this.SaveAction, this.CanSave);

        this.CancelCommand =
            new MvxCommand(this.CloseDialogAction);

        this.mapper = mapper;
    }

    /// <summary>
    /// Must run before the view binds, because every BulkValue property and the picker lists are
    /// created here and stay null until then.
    /// </summary>
    public override void Prepare(RdpSecretRequest request)
    {
        base.Prepare(request);

        this.one = request.Secret != null ? this.mapper.Map<RdpSecret>(request.Secret) : null;
        // request.Secrets must not be null, since Select would throw on it.
        this.many = request.Secrets.Select(secret => this.mapper.Map<RdpSecret>(secret)).ToList();

        // Hands the credentials of both the single copy and each list item to the base class,
        // which tracks them separately from the BulkValues.
        SetCredentials(this.one?.Credentials, this.many.Select(secret => secret.Credentials).ToList());

        this.ComputerName = new BulkValue<RdpSecret, string>(this, this.one, this.many, nameof(RdpSecret.ComputerName), false, true);
        this.Port = new BulkValue<RdpSecret, string>(this, this.one, this.many, nameof(RdpSecret.Port));
        this.SelectedDesktopSize = new BulkValue<RdpSecret, DesktopSize?>(this, this.one, this.many, nameof(RdpSecret.DesktopSize));
        this.IsAutoExpand = new BulkValue<RdpSecret, bool?>(this, this.one, this.many, nameof(RdpSecret.AutoExpand));
        this.SelectedColorDepth = new BulkValue<RdpSecret, ColorDepth?>(this, this.one, this.many, nameof(RdpSecret.ColorDepth));
        this.RunAsAdmin = new BulkValue<RdpSecret, bool?>(this, this.one, this.many, nameof(RdpSecret.RunAsAdmin));
        // The local-resource redirection flags are the ones created with ignoreEmptyChanges set.
        this.IsLocalClipboardEnabled = new BulkValue<RdpSecret, bool?>(this, this.one, this.many, nameof(RdpSecret.IsLocalClipboardEnabled), ignoreEmptyChanges: true);
        this.IsLocalDrivesEnabled = new BulkValue<RdpSecret, bool?>(this, this.one, this.many, nameof(RdpSecret.IsLocalDrivesEnabled), ignoreEmptyChanges: true);
        this.IsLocalSmartCardsEnabled = new BulkValue<RdpSecret, bool?>(this, this.one, this.many, nameof(RdpSecret.IsLocalSmartCardsEnabled), ignoreEmptyChanges: true);
        this.IsWebAuthnRedirectionEnabled = new BulkValue<RdpSecret, bool?>(this, this.one, this.many, nameof(RdpSecret.IsWebAuthnRedirectionEnabled), ignoreEmptyChanges: true);
        this.IsLocalPrinterEnabled = new BulkValue<RdpSecret, bool?>(this, this.one, this.many, nameof(RdpSecret.IsLocalPrinterEnabled), ignoreEmptyChanges: true);
        this.Audio = new BulkValue<RdpSecret, AudioResources?>(this, this.one, this.many, nameof(RdpSecret.Audio));
        this.IsRecordAudio = new BulkValue<RdpSecret, bool?>(this, this.one, this.many, nameof(RdpSecret.IsRecordAudio));
        this.ShortcutsMode = new BulkValue<RdpSecret, WindowsShortcutsMode?>(this, this.one, this.many, nameof(RdpSecret.ShortcutsMode));
        this.RemapMacShortcutsToWindows = new BulkValue<RdpSecret, bool?>(this, this.one, this.many, nameof(RdpSecret.RemapMacShortcutsToWindows));

        // On the Mac app the container lists are never built, so DesktopSizesContainers and
        // ColorDepthsContainers stay null there.
        if (!appSettings.IsMacApp)
        {
            this.InitializeLists();
        }
    }

    /// <summary>
    /// Counts only the list, so it is 0 when a single secret is edited on its own.
    /// </summary>
    public int ConnectionsCount => this.many.Count;

    public IMvxCommand SaveCommand { get; set; }

    public IMvxCommand CancelCommand { get; set; }

    public BulkValue<RdpSecret, string> ComputerName { get; private set; }

    public BulkValue<RdpSecret, string> Port { get; private set; }

    public BulkValue<RdpSecret, DesktopSize?> SelectedDesktopSize { get; private set; }

    public IList<DesktopSize> DesktopSizes => DesktopSizeHelper.AllSizes;

    public BulkValue<RdpSecret, bool?> IsAutoExpand { get; private set; }

    public BulkValue<RdpSecret, ColorDepth?> SelectedColorDepth { get; private set; }

    /// <summary>
    /// Builds a new list from every ColorDepth value on each read.
    /// </summary>
    public IList<ColorDepth> ColorDepths => Enum.GetValues(typeof(ColorDepth)).Cast<ColorDepth>().ToList();

    public BulkValue<RdpSecret, bool?> RunAsAdmin { get; private set; }

    public BulkValue<RdpSecret, bool?> IsLocalClipboardEnabled { get; private set; }

    public BulkValue<RdpSecret, bool?> IsLocalDrivesEnabled { get; private set; }

    public BulkValue<RdpSecret, bool?> IsLocalSmartCardsEnabled { get; private set; }

    public BulkValue<RdpSecret, bool?> IsWebAuthnRedirectionEnabled { get; private set; }

    public BulkValue<RdpSecret, bool?> IsLocalPrinterEnabled { get; private set; }

    public BulkValue<RdpSecret, AudioResources?> Audio { get; private set; }

    public BulkValue<RdpSecret, WindowsShortcutsMode?> ShortcutsMode { get; private set; }

    public BulkValue<RdpSecret, bool?> RemapMacShortcutsToWindows { get; private set; }

    public BulkValue<RdpSecret, bool?> IsRecordAudio { get; private set; }

    public bool CanEditOptions { get; set; }

    public IList<EnumContainer<DesktopSize>> DesktopSizesContainers { get; private set; }

    public IList<EnumContainer<ColorDepth>> ColorDepthsContainers { get; private set; }

    public EnumContainer<DesktopSize> SelectedDesktopSizeContainer
    {
        get => this.selectedDesktopSizeContainer;
        set
        {
            this.selectedDesktopSizeContainer = value;
            // A null container writes null into the wrapped value, so clearing the selection
            // clears the desktop size being edited.
            this.SelectedDesktopSize.Value = this.selectedDesktopSizeContainer?.Field;
            this.RaisePropertyChanged(() => this.SelectedDesktopSizeContainer);
        }
    }

    public EnumContainer<ColorDepth> SelectedColorDepthContainer
    {
        get => this.selectedColorDepthContainer;
        set
        {
            this.selectedColorDepthContainer = value;
            this.SelectedColorDepth.Value = this.selectedColorDepthContainer?.Field;
            this.RaisePropertyChanged(() => this.SelectedColorDepthContainer);
        }
    }

    /// <summary>
    /// Wraps each size and depth in an EnumContainer and preselects the one matching the current
    /// value. The assignments go through the property setters, so a value that matches no container
    /// is written back as null.
    /// </summary>
    private void InitializeLists()
    {
        this.DesktopSizesContainers = new List<EnumContainer<DesktopSize>>();
        this.ColorDepthsContainers = new List<EnumContainer<ColorDepth>>();

        this.DesktopSizes.ToList().ForEach(i =>
            this.DesktopSizesContainers
                .Add(new EnumContainer<DesktopSize>(i)));

        this.SelectedDesktopSizeContainer =
            this.DesktopSizesContainers.FirstOrDefault(d => d.Field == this.SelectedDesktopSize.Value);

        this.ColorDepths.ToList().ForEach(c =>
           this.ColorDepthsContainers
               .Add(new EnumContainer<ColorDepth>(c)));

        this.SelectedColorDepthContainer =
            this.ColorDepthsContainers.FirstOrDefault(c => c.Field == this.SelectedColorDepth.Value);
    }

    /// <summary>
    /// Returns a false result with no secrets, so no edited copy is handed back.
    /// </summary>
    protected override async void CloseDialogAction()
    {
        await this.FinishDialog(new RdpSecretResponse() { Result = false });
    }

    /// <summary>
    /// Save is enabled when any value reports changes. The clipboard, drive, smart card and printer
    /// flags only count when CanEditOptions is true, matching the guarded block in SaveAction.
    /// </summary>
    private bool CanSave()
    {
        return this.ComputerName.HasChanges ||
            this.Port.HasChanges ||
            this.SelectedDesktopSize.HasChanges ||
            this.IsAutoExpand.HasChanges ||
            this.SelectedColorDepth.HasChanges ||
            this.RunAsAdmin.HasChanges ||
            (this.CanEditOptions &&
                (this.IsLocalClipboardEnabled.HasChanges ||
                this.IsLocalDrivesEnabled.HasChanges ||
                this.IsLocalSmartCardsEnabled.HasChanges ||
                this.IsLocalPrinterEnabled.HasChanges)) ||
            this.Audio.HasChanges ||
            this.IsRecordAudio.HasChanges ||
            this.CredentialsHasChanges ||
            this.ShortcutsMode.HasChanges ||
            this.RemapMacShortcutsToWindows.HasChanges ||
            this.IsWebAuthnRedirectionEnabled.HasChanges;
    }

    /// <summary>
    /// Flow: validate, report the first error, run the base Save, then write each BulkValue into
    /// the copies, apply credentials and finish the dialog with the copies.
    /// </summary>
    private async void SaveAction()
    {
        // Clears the previous attempt's errors so that a corrected value no longer blocks saving.
        this.errors = null;

        // A null host name skips this check. Because of the else-if below, the port is only
        // checked once the host name passes, so for example an invalid host and an invalid port
        // together report only the host error.
        if (this.ComputerName.Value != null &&
            !RegexValidations.IsValidHostName(this.ComputerName.Value))
        {
            this.errors = new Dictionary<string, List<string>>
            {
                { nameof(this.ComputerName),
                    new List<string>
                    {
                        this.localization
                            .GetValidationText("RdpSecret_Host_IncorrectFormat")
                            .Replace("{PropertyName}", "Computer Name")
                    }
                }
            };
        }
        else if (this.Port.Value != null &&
            RegexValidations
                .PortRegExpression
                .Matches(this.Port.Value).Count == 0)
        {
            this.errors = new Dictionary<string, List<string>>
            {
                { nameof(this.Port),
                    new List<string>
                    {
                        this.localization
                            .GetValidationText("RdpSecret_Port_IncorrectFormat")
                            .Replace("{PropertyName}", "Port")
                    }
                }
            };
        }

        this.HasErrors = this.errors != null;
        // With at most one entry in the dictionary, this is that entry's single message; it is
        // null when validation passed.
        this.ErrorMessage = this.HasErrors ? this.errors.Values.First()[0] : null;

        if (this.HasErrors)
        {
            return;
        }

        this.Save();

        // Each BulkValue writes its edited value into the mapped copies, called with save set to
        // false.
        this.ComputerName.Save(save: false);
        this.Port.Save(save: false);
        this.SelectedDesktopSize.Save(save: false);
        this.IsAutoExpand.Save(save: false);
        this.SelectedColorDepth.Save(save: false);
        this.RunAsAdmin.Save(save: false);

        // The redirection flags, WebAuthn included, are written only when options are editable, so
        // their edits are dropped otherwise.
        if (this.CanEditOptions)
        {
            this.IsLocalClipboardEnabled.Save(save: false);
            this.IsLocalDrivesEnabled.Save(save: false);
            this.IsLocalSmartCardsEnabled.Save(save: false);
            this.IsWebAuthnRedirectionEnabled.Save(save: false);
            this.IsLocalPrinterEnabled.Save(save: false);
        }

        this.Audio.Save(save: false);
        this.IsRecordAudio.Save(save: false);
        this.ShortcutsMode.Save(save: false);
        this.RemapMacShortcutsToWindows.Save(save: false);

        if (this.CredentialsHasChanges)
        {
            // Credentials go to every list item whenever the list is non-empty or there is no
            // single secret, and to the single copy only when it exists and the list is empty. If
            // both are present, only the list items receive the new credentials.
            if (this.many.Count > 0 || this.one == null)
            {
                foreach (var secret in this.many)
                    secret.Credentials = this.GetCredentials(secret.Credentials);
            }
            else
            {
                this.one.Credentials = this.GetCredentials(this.one.Credentials);
            }
        }

        // Returns the same mapped copies that were edited, not the request's original objects.
        await this.FinishDialog(new RdpSecretResponse() { Result = true, Secret = this.one, Secrets = this.many });
    }

    /// <summary>
    /// Refreshes command state on every property change and returns NotIntercepted so the normal
    /// change notification still goes out.
    /// </summary>
    protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
    {
        this.UpdateCommands();

        return MvxInpcInterceptionResult.NotIntercepted;
    }

    /// <summary>
    /// Validates the single mapped copy, which is null when the request carried only a list.
    /// </summary>
    protected override ValidationResult ValidateModel(IValidation validation)
    {
        return validation.Validate(this.one);
    }

    protected override void UpdateCommands()
    {
        base.UpdateCommands();
        // Makes the view re-run CanSave after the base class updates its own commands.
        this.SaveCommand.RaiseCanExecuteChanged();
    }
}
