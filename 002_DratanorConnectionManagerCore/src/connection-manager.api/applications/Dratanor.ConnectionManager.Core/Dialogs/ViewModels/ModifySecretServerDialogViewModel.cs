/*
 * Runs a wizard dialog that takes a secret server name and URL, works out the vault type and the
 * login types it offers, connects, and then lets the user choose which secret templates to load.
 * NextAction drives the early steps: it validates and probes the URL, fills AuthTypes, and then
 * either connects or runs an optional TLS check on the URL. The UpdateAfterConnection and
 * ConnectionCompleted overrides load the templates and move to the template step. Template
 * selection is tracked across a full list and a search-filtered view. FinishAction writes the
 * choices into SecretServerRepository and closes the dialog with the open connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Connections;
using Dratanor.ConnectionManager.SecretServer.Converters;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels;

/// <summary>
/// Subclasses supply the template IDs to preselect through Templates and can override
/// UpdateSecretTemplates to react whenever the selection changes.
/// </summary>
public abstract class ModifySecretServerDialogViewModel<TRequest> : ConnectSecretServerDialogViewModel<TRequest>
{
    /// <summary>
    /// Holds the templates currently matching the search text; ItemsCount and the selection state
    /// are measured against this view.
    /// </summary>
    private MvxObservableCollection<SecretTemplateViewModel> secretTemplatesFiltered;
    private MvxObservableCollection<SecretTemplateViewModel> secretTemplates;
    /// <summary>
    /// Unfiltered source for the search filter, replaced on each connection.
    /// </summary>
    protected List<SecretTemplateViewModel> templatesFromServer;
    private readonly ITlsValidatonManager tlsValidatonManager;
    private readonly ISecretServerDataProvider dataProvider;

    /// <summary>
    /// BackAction steps back by decrementing this enum, so it relies on the numeric order of the
    /// steps.
    /// </summary>
    private VaultCreatingSteps currentStep = VaultCreatingSteps.SelectLoginType;
    private SelectionState selectionState;
    /// <summary>
    /// Set by IsValidAlreadyLoggedInUrl and shown by NextAction when that check fails; null after a
    /// passing check.
    /// </summary>
    private string ssUrlValidationMessage;
    private string searchSecretTemplate;
    protected readonly IMapper mapper;
    private int selectedItemsCount;
    private readonly ISecretServerConnectionManager connectionManager;

    public ModifySecretServerDialogViewModel(IMvxNavigationService navigationService,
        ILocalization localization,
        IValidation validation,
        IMapper mapper,
        ISecretServerConnectionManager connectionManager,
        IAppSettings appSettings,
        Func<ISecretServerDataProvider> dataProvider,
        IAppWaitStateManager appWaitStateManager,
        ILogger<ModifySecretServerDialogViewModel<TRequest>> log,
        ITlsValidatonManager tlsValidatonManager,
        IBrowserManager browserManager) : base(navigationService, localization, validation, connectionManager,
        appWaitStateManager, log, appSettings, browserManager)
    {
        this.mapper = mapper;
        // The factory is invoked once, and the same provider gets each new connection through
        // AttachConnection in GetTemplates.
        this.dataProvider = dataProvider.Invoke();
        this.tlsValidatonManager = tlsValidatonManager;
        this.connectionManager = connectionManager;

        // Finish and Next have enablement predicates, which UpdateCommands re-evaluates.
        SelectSecretTemplateCommand = new MvxCommand<SecretTemplateViewModel>(SelectSecretTemplateAction);
        FinishCommand = new MvxCommand(FinishAction, CanFinish);
        NextCommand = new MvxCommand(NextAction, CanNext);
        BackCommand = new MvxCommand(BackAction);
    }

    public IMvxCommand NextCommand { get; private set; }
    public IMvxCommand BackCommand { get; private set; }

    public IMvxCommand FinishCommand { get; private set; }
    public IMvxCommand SelectSecretTemplateCommand { get; private set; }

    public IList<SecretServerAuthType> AuthTypes { get; set; }

    private bool CanNext()
    {
        // A name or URL made only of whitespace counts as empty.
        return !Connecting && !string.IsNullOrWhiteSpace(SSName) && !string.IsNullOrWhiteSpace(SSUrl);
    }

    private async void NextAction()
    {
        HasErrors = false;
        ErrorMessage = "";
        // On the InputSS step the server is probed; on any later step the chosen login type is
        // acted on.
        if (CurrentStep == VaultCreatingSteps.InputSS)
        {
            // Runs before the validity check, so the check sees the URL as AddHttpsSchema leaves
            // it.
            AddHttpsSchema();
            var isValidUrl = CheckSecretServerUrl.IsValidUrl(SSUrl);
            if (!isValidUrl)
            {
                HasErrors = true;
                ErrorMessage = localization.GetValidationText("SecretServer_UrlError");
                return;
            }

            Connecting = true;

            if (await GetVaultType())
            {
                var authType = SecretServerRepository.AuthType;
                var loginPage = SecretServerRepository.LoginPage;

                // Platform vaults offer only Browser login; all other vault types offer Browser
                // and Local.
                AuthTypes =
                    Type == VaultType.Platform
                        ? new List<SecretServerAuthType> { SecretServerAuthType.Browser }
                        : new List<SecretServerAuthType>
                        {
                            SecretServerAuthType.Browser, SecretServerAuthType.Local
                        };

                SecretServerRepository.Url = SSUrl;

                // The auth type stored in the repository is kept if it is still offered; for
                // example, a stored Local on a Platform vault falls back to Browser.
                if (!AuthTypes.Contains(authType))
                {
                    authType = AuthTypes.First();
                }

                await RaisePropertyChanged(() => AuthTypes);

                AuthType = authType;
                // True only when the stored login page equals this exact path; any other value,
                // including null, gives false.
                IsAutoCloseBrowserLogin = loginPage == "/app/#/launchers/connection-manager-launch";

                // With a single login type the selection step is skipped. A Platform vault, whose
                // only type is Browser, therefore goes straight to Connecting and connects right
                // away.
                CurrentStep = AuthTypes.Count > 1 ? VaultCreatingSteps.SelectLoginType : VaultCreatingSteps.Connecting;

                if (AuthTypes.Count == 1 && AuthType == SecretServerAuthType.Browser)
                {
                    await Connect();
                }
            }
        }
        else
        {
            // Any earlier local connection is closed and dropped before a new attempt.
            if (localConnection != null)
            {
                localConnection.Close();
                localConnection = null;
            }

            // The extra URL check runs only for non-Platform vaults when the setting equals 1.
            // Otherwise Browser login connects immediately, and Local login only moves to the
            // Connecting step.
            if (Type != VaultType.Platform && appSettings.SSUrlVerificationType == 1)
            {
                Connecting = true;
                bool isValidUrl;
                // The wait state lasts only for the check and is disposed by the using block.
                using (var appWaitState = await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    isValidUrl = await IsValidAlreadyLoggedInUrl();
                }

                Connecting = false;
                if (isValidUrl)
                {
                    CurrentStep = VaultCreatingSteps.Connecting;
                }
                else
                {
                    ErrorMessage = ssUrlValidationMessage;
                    HasErrors = true;
                }
            }
            else if (AuthType == SecretServerAuthType.Browser)
            {
                CurrentStep = VaultCreatingSteps.Connecting;
                await Connect();
            }
            else
            {
                CurrentStep = VaultCreatingSteps.Connecting;
            }
        }

        await RaiseAllPropertiesChanged();
    }

    /// <summary>
    /// Returns true when the wizard may go on; on failure it leaves the message to show in
    /// ssUrlValidationMessage.
    /// </summary>
    private async Task<bool> IsValidAlreadyLoggedInUrl()
    {
        try
        {
            ssUrlValidationMessage = null;
            // When CheckHttpsUrl returns false, the TLS check is skipped and the URL passes.
            if (!CheckHttpsUrl())
            {
                return true;
            }

            var tlsValidateResult = await tlsValidatonManager.Validate(SSUrl);
            if (!tlsValidateResult.IsSuccess)
            {
                ssUrlValidationMessage = localization.GetValidationText("SecretServer_UrlError");
                return false;
            }

            // A successful validation that reports bypassed certificate errors passes unchanged
            // for Local login; for Browser login it first sets BypassCert.
            if (tlsValidateResult.BypassHttpsErrors)
            {
                if (AuthType == SecretServerAuthType.Local)
                {
                    return true;
                }

                BypassCert = true;
            }
        }
        catch (HttpRequestException e)
        {
            var posibleSslExMessage = string.Empty;
            // Uses the message from DetectSSLException when that call recognises an SSL problem,
            // and the generic URL error otherwise.
            if (Utills.DetectSSLException(e, out posibleSslExMessage))
            {
                ssUrlValidationMessage = posibleSslExMessage;
            }
            else
            {
                ssUrlValidationMessage = localization.GetValidationText("SecretServer_UrlError");
            }
            log.LogError(e, "SS url validation failed: {SsUrlValidationMessage} {Ex}", ssUrlValidationMessage, e);
            return false;
        }
        catch (Exception e)
        {
            ssUrlValidationMessage = localization.GetValidationText("SecretServer_UrlError");
            log.LogError(e, "SS url validation failed");
            return false;
        }

        return true;
    }

    protected override async void UpdateAfterConnection(IVaultConnection connection)
    {
        // The base runs first, then the server's settings are copied into the repository before
        // templates are fetched.
        base.UpdateAfterConnection(connection);

        SecretServerRepository.ConnectionManagerSettings = connection.ConnectionManagerSettings;

        templatesFromServer = await GetTemplates(connection);
        // Both collections start from the same list, so the search begins unfiltered, and the
        // filtered setter recounts the checked items.
        SecretTemplates = new MvxObservableCollection<SecretTemplateViewModel>(templatesFromServer);
        SecretTemplatesFiltered = new MvxObservableCollection<SecretTemplateViewModel>(templatesFromServer);
    }

    protected override void ConnectionCompleted()
    {
        CurrentStep = VaultCreatingSteps.SelectTemplates;
        // The getter and setter both go through the repository, so this writes back the same value
        // and mainly raises the change notification.
        SelectAllTemplates = SecretServerRepository.LoadAllTemplates;
    }

    /// <summary>
    /// Template IDs to mark as checked when templates load; GetTemplates checks each mapped
    /// template whose Id appears here.
    /// </summary>
    protected virtual string[] Templates => null;

    public virtual void UpdateSecretTemplates()
    {
    }

    private async Task<List<SecretTemplateViewModel>> GetTemplates(IVaultConnection connection)
    {
        // The connection is attached before the fetch, so the provider queries this server.
        dataProvider.AttachConnection(connection);

        try
        {
            var mapper = this.mapper;
            var templates = await dataProvider.GetSecretTemplates();
            var templatesMapped = mapper.Map<IEnumerable<SecretTemplateViewModel>>(templates).ToList();
            templatesMapped.ForEach(t =>
                t.IsChecked = Templates.Contains(t.Id));
            return templatesMapped;
        }
        catch (ConnectionUnpublishedException)
        {
            return Enumerable.Empty<SecretTemplateViewModel>().ToList();
        }
    }

    /// <summary>
    /// The item arrives with IsChecked already changed in the filtered view; the state is copied to
    /// the matching full-list entry and the count moves by one. For example, with 3 of 5 checked,
    /// checking another gives 4, which is PartiallySelected.
    /// </summary>
    public void SelectSecretTemplateAction(SecretTemplateViewModel secretTemplateViewModel)
    {
        SecretTemplates[SecretTemplates.IndexOf(secretTemplateViewModel)].IsChecked =
            secretTemplateViewModel.IsChecked;
        SelectedItemsCount += secretTemplateViewModel.IsChecked ? 1 : -1;
        UpdateSecretTemplates();
        UpdateCommands();
    }

    private bool CanFinish()
    {
        if (SecretTemplates != null)
        {
            // Checks the full list, not the filtered view, so items hidden by the search still
            // count; before templates are loaded, Finish stays disabled.
            return SelectAllTemplates || SecretTemplates.FirstOrDefault(x => x.IsChecked) != null;
        }

        return false;
    }

    private async void FinishAction()
    {
        SecretServerRepository.LoadAllTemplates = SelectAllTemplates;
        // Saves the IDs of every checked template in the full list, or null if no list was loaded.
        SecretServerRepository.SecretTempletes = SecretTemplates?.Where(t => t.IsChecked).Select(t => t.Id).ToArray();

        await FinishDialog(new SecretServerConnectDialogResponse
        {
            Repository = SecretServerRepository,
            Connection = localConnection,
            Result = true
        });
    }

    private void BackAction()
    {
        if (AuthType == SecretServerAuthType.Browser)
        {
            // For Browser login, any pending login is cancelled. Going back from SelectLoginType,
            // or from Connecting when only one login type is offered, returns to InputSS; anything
            // else returns to SelectLoginType.
            CancelLoginAction(CancelationReasonEnum.Cancel);

            CurrentStep = CurrentStep == VaultCreatingSteps.SelectLoginType ||
                          (CurrentStep == VaultCreatingSteps.Connecting && AuthTypes.Count == 1)
                ? VaultCreatingSteps.InputSS
                : VaultCreatingSteps.SelectLoginType;
        }
        else
        {
            // For other login types the wizard steps back by one and clears the error and
            // learn-more state.
            if (CurrentStep >= VaultCreatingSteps.SelectLoginType)
            {
                CurrentStep--;
            }

            HasErrors = false;
            ErrorMessage = "";
            IsLearnMoreVisible = false;
            LearnMoreUrl = "";
        }

        // CurrentStep has already changed at this point, so the setter refreshes the filter only
        // if the step is still SelectTemplates.
        SearchSecretTemplate = string.Empty;

        UpdateCommands();
    }

    public VaultCreatingSteps CurrentStep
    {
        get => currentStep;
        set
        {
            currentStep = value;
            RaisePropertyChanged(() => CurrentStep);
        }
    }

    public bool SelectAllTemplates
    {
        // Has no field of its own; the value lives in the repository.
        get { return SecretServerRepository.LoadAllTemplates; }
        set
        {
            SecretServerRepository.LoadAllTemplates = value;
            RaisePropertyChanged(() => SelectAllTemplates);
        }
    }

    public SelectionState SelectionState
    {
        get => selectionState;
        set
        {
            selectionState = value;
            RaisePropertyChanged(() => SelectionState);
        }
    }

    public bool NeedToSelectLoadingItems
    {
        // True when every filtered item is checked. The setter checks or unchecks each filtered
        // item together with its full-list entry, leaving items hidden by the search unchanged.
        get => selectionState == SelectionState.Selected;
        set
        {
            for (var i = 0; i < ItemsCount; i++)
            {
                secretTemplates[secretTemplates.IndexOf(SecretTemplatesFiltered[i])]
                        .IsChecked
                    = secretTemplatesFiltered[i].IsChecked
                        = value;
            }

            UpdateSecretTemplates();
            // After a bulk change the count is either every filtered item or none.
            SelectedItemsCount = value ? ItemsCount : 0;
        }
    }

    /// <summary>
    /// Counts the filtered view, so "all selected" means everything the current search shows.
    /// </summary>
    public int ItemsCount => secretTemplatesFiltered?.Count ?? 0;

    public int SelectedItemsCount
    {
        get => selectedItemsCount;
        set
        {
            selectedItemsCount = value;
            // For example, with 5 filtered items: 0 gives None, 5 gives Selected, and 2 gives
            // PartiallySelected; negative counts also give None.
            SelectionState = selectedItemsCount <= 0
                ? SelectionState.None
                : selectedItemsCount == ItemsCount
                    ? SelectionState.Selected
                    : SelectionState.PartiallySelected;
            RaisePropertyChanged(() => SelectedItemsCount);
            RaisePropertyChanged(() => ItemsCount);
        }
    }

    public MvxObservableCollection<SecretTemplateViewModel> SecretTemplates
    {
        get => secretTemplates;
        set
        {
            secretTemplates = value;
            RaisePropertyChanged(() => ItemsCount);
            RaisePropertyChanged(() => SecretTemplates);
        }
    }

    public MvxObservableCollection<SecretTemplateViewModel> SecretTemplatesFiltered
    {
        get => secretTemplatesFiltered;
        set
        {
            secretTemplatesFiltered = value;
            RaisePropertyChanged(() => SecretTemplatesFiltered);
            // Replacing the view recounts its checked items, which keeps the selection state in
            // line with what is shown.
            SelectedItemsCount = secretTemplatesFiltered.Where(s => s.IsChecked).Count();
        }
    }

    public string SearchSecretTemplate
    {
        get => searchSecretTemplate;
        set
        {
            searchSecretTemplate = value;
            RaisePropertyChanged(() => SearchSecretTemplate);

            // Filtering applies only on the template step. It is a case-insensitive substring
            // match on Name against templatesFromServer; a blank search restores the full
            // SecretTemplates list.
            if (CurrentStep == VaultCreatingSteps.SelectTemplates)
            {
                SecretTemplatesFiltered.Clear();
                if (!string.IsNullOrWhiteSpace(SearchSecretTemplate))
                {
                    SecretTemplatesFiltered.ReplaceWith(
                        templatesFromServer
                        .Where(t => t.Name.ToLowerInvariant().Contains(SearchSecretTemplate.ToLowerInvariant()))
                        .ToList());
                    SelectedItemsCount = SecretTemplatesFiltered.Count(s => s.IsChecked);
                    return;
                }

                SecretTemplatesFiltered.ReplaceWith(SecretTemplates.ToList());
                SelectedItemsCount = SecretTemplatesFiltered.Count(s => s.IsChecked);
            }
        }
    }

    /// <summary>
    /// Re-evaluates whether Next and Finish are enabled after the base commands are updated.
    /// </summary>
    protected override void UpdateCommands()
    {
        base.UpdateCommands();
        NextCommand.RaiseCanExecuteChanged();
        FinishCommand.RaiseCanExecuteChanged();
    }
}
