/*
 * Provides the secret-and-folder operations that the connection manager's views call: loading
 * credentials (including credentials inherited from a parent folder), creating and duplicating
 * secrets, moving, copying, deleting and bulk-editing items, and importing password files. Most
 * operations follow one pattern. They show a wait overlay, ask the user through a dialog from the
 * navigation service, and then delegate to the item's repository or the tuple from
 * GetParamFromItemToMove. Moves and deletes finish by publishing a messenger message so other
 * views can refresh. Every file import first writes a report log, then dispatches by type to a
 * format-specific importer that reports success or errors through dialogs.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Core.ViewModels.ErrorProcessing;
using Dratanor.ConnectionManager.Core.ViewModels.Folders;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Dratanor.ConnectionManager.Core.Localization;
using System.Linq;
using Dratanor.ConnectionManager.SecretServer;
using System;
using Microsoft.Extensions.Logging;
using DryIoc;
using System.Collections.Generic;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Services;
using Dratanor.ConnectionManager.ExternalStorage;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Common.Constants;
// using Dratanor.ConnectionManager.SecretServer.Models.Common; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.ExternalStorage.Models;
using ErrorProcessingViewModel = Dratanor.ConnectionManager.Core.ViewModels.ErrorProcessing.ErrorProcessingViewModel;
// using Dratanor.ConnectionManager.Core.Common; (no part holds it; a namespace of this name would hide another one the file names)
using Dratanor.ConnectionManager.LocalStorage;
using System.IO;

namespace Dratanor.ConnectionManager.Core.Engines;

internal partial class SecretEngine : LocalRepositoryContentManager
{
    private readonly IMvxNavigationService _navigationService;
    private readonly IResolverContext _resolverContext;
    private readonly IErrorProcessingManager _errorProcessingManager;
    private readonly IAppWaitStateManager _waitStateManager;
    private readonly IUserSettingsProvider _userSettingsProvider;
    private readonly IExternalStorageProvider _externalStorageProvider;
    private readonly IExportImportLocalStorage _localStorage;
    private readonly ILocalization _localization;
    private readonly IMvxMessenger _messenger;
    private readonly IMapper _mapper;
    /// <summary>
    /// Created from the injected factory in the constructor rather than injected directly, so its
    /// category is SecretEngine.
    /// </summary>
    protected readonly ILogger<SecretEngine> _logger;

    /// <summary>
    /// Only the repositories provider goes to the base class; every other service is stored in a
    /// field for use by the operations below.
    /// </summary>
    public SecretEngine(IMapper mapper,
        IResolverContext resolverContext,
        ISecretRepositoriesProvider repositoriesProvider,
        IMvxNavigationService navigationService,
        IAppWaitStateManager waitStateManager,
        IUserSettingsProvider userSettingsProvider,
        IExternalStorageProvider externalStorageProvider,
        IErrorProcessingManager errorProcessingManager,
        IExportImportLocalStorage localStorage,
        ILoggerFactory loggerFactory,
        ILocalization localization,
        IMvxMessenger messenger) : base(repositoriesProvider)
    {
        _navigationService = navigationService;
        _resolverContext = resolverContext;
        _mapper = mapper;
        _errorProcessingManager = errorProcessingManager;
        _waitStateManager = waitStateManager;
        _userSettingsProvider = userSettingsProvider;
        _externalStorageProvider = externalStorageProvider;
        _logger = loggerFactory.CreateLogger<SecretEngine>();
        _localStorage = localStorage;
        _localization = localization;
        _messenger = messenger;
    }

    public override Task<Secret> CreateSecret(SecretRepository repository, SecretFolder? destinationFolder)
    {
        // Secrets are only created through the CreateSecret(Secret) overload, which maps them to a
        // Secret Server representation; this overload always throws.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Returns the secret with credentials loaded, the parent folder whose credentials it inherits,
    /// or null on failure. Unexpected failures leave a localized message in the repository's
    /// LastErrorMessage for the caller to show.
    /// </summary>
    public override async Task<Secret?> LoadCredentialsToSecret(Secret secret)
    {
        await CheckAndSetSecretForAutoLogin(secret); 
        
        if (secret.Loaded)
            return secret;

        // A secret with no user name, password or private key of its own is treated as inheriting;
        // if any one of the three is set, no parent lookup happens and parentCredentials stays
        // null.
        var parentCredentials = secret.UserName == null && secret.Password == null && secret.PrivateKey == null
            ? await this.GetParentCredentialsInheritedFrom(secret)
            : null;

        // Disposed when the method returns, so the overlay covers all repository calls below but
        // not the auto-login check or the parent lookup above.
        using var _ = _waitStateManager.StartWaitActionWithOverlay();

        // Secret Server secrets that inherit from a remote password folder take a separate path
        // that passes an extra flag to the permission check.
        if (secret.LauncherType == LauncherType.SecretServerLauncher && parentCredentials is RemotePasswordFolder remoteParentCredentials)
        {
            return await LoadRemotePasswordCredentialsToSecret(secret, parentCredentials, remoteParentCredentials);
        }

        var secretRepository = secret.Repository as Repository;
        using var cancellationTokenSource = new CancellationTokenSource();
        secret = await secretRepository!.CheckPermissionsAndLoadCredentials(parentCredentials as Folder, secret,
            cancellationTokenSource.Token);

        if (secret.Loaded)
        {
            return secret;
        }

        // With no parent to fall back to, the load has failed outright.
        if (parentCredentials == null)
        {
            // These two errors return null and keep their original LastErrorMessage; any other
            // error is replaced below by a generic localized message.
            if (secretRepository.LastErrorMessage == ErrorMessages.DoesNotExist ||
                secretRepository.LastErrorMessage.Equals(ErrorMessages.RestrictedByIpRestrictionsError))
            {
                return null;
            }

            string message;
            try
            {
                // Web computers get the web-content message; every other computer type gets the
                // RDP/SSH message.
                message = secret.ComputerType.Equals(ComputerTypes.Web)
                    ? _localization.GetString(LocalizationKeys.ErrorDialogGetSecretWebContentError)
                    : _localization.GetString(LocalizationKeys.ErrorDialogGetSecretForRDPAndSSH);
            }
            catch (Exception ex)
            {
                // If the localized lookup itself throws, the exception text becomes the error
                // message so LastErrorMessage is still set.
                _logger.LogError(ex.Message);
                message = ex.Message;
            }

            secretRepository.LastErrorMessage = message;
            return null;
        }

        // From here on, the parent folder is what gets loaded and returned, so callers receive the
        // folder object instead of the original secret.
        secret = parentCredentials;

        // A parent with auto-login enabled is loaded through the auto-login setup, keyed by the
        // folder's own Id; otherwise Secret Server data fills the folder directly.
        if (!secret.Loaded && secret.IsAutoLogin)
        {
            await SetCredentialsToSecretAndLoadAutoLogin(secret as Folder, secret.Id);
        }
        else
        {
            await SecretServerData.LoadCredentialsToSecret(parentCredentials as Folder, secret.Repository as Repository,
                secret, cancellationTokenSource.Token);
        }

        return secret;
    }

    /// <summary>
    /// Called only for Secret Server secrets whose inherited parent is a remote password folder.
    /// Unlike the main path, it sets no localized error message. Failures other than the two listed
    /// errors fall through to loading the parent folder.
    /// </summary>
    private async Task<Secret?> LoadRemotePasswordCredentialsToSecret(Secret secret,
        SecretFolder parentCredentials,
        RemotePasswordFolder remoteParentCredentials)
    {
        var secretRepository = secret.Repository as Repository;
        using var cancellationTokenSource = new CancellationTokenSource();
        secret = await secretRepository!.CheckPermissionsAndLoadCredentials(parentCredentials as Folder, secret,
            cancellationTokenSource.Token, true);

        // The secret is returned as is, loaded or not, when the remote folder is not itself a
        // Secret Server launcher.
        if (secret.Loaded || remoteParentCredentials.LauncherType != LauncherType.SecretServerLauncher)
        {
            return secret;
        }

        if (secretRepository.LastErrorMessage == ErrorMessages.DoesNotExist ||
            secretRepository.LastErrorMessage.Equals(ErrorMessages.RestrictedByIpRestrictionsError))
        {
            return null;
        }

        secret = parentCredentials;

        if (!secret.Loaded && secret.IsAutoLogin)
        {
            await SetCredentialsToSecretAndLoadAutoLogin(secret as Folder, secret.Id);
        }
        else
        {
            await SecretServerData.LoadCredentialsToSecret(parentCredentials as Folder, secret.Repository as Repository,
                secret, cancellationTokenSource.Token);
        }

        return secret;
    }

    /// <summary>
    /// Walks up the ancestors and returns the first one whose BehaviorToParentForGetting is Normal,
    /// or null once GetParent finds no parent. For example, with secret → folder A (not Normal) →
    /// folder B (Normal), A is skipped and B is returned.
    /// </summary>
    public override async Task<SecretFolder> GetParentCredentialsInheritedFrom(SecretRepositoryEntity entity)
    {
        while (true)
        {
            var parent = await entity.Repository.GetParent(entity);
            if (parent == null)
                return null;

            if (parent.BehaviorToParentForGetting == GetValueBehavior.Normal)
                return parent;

            entity = parent;
        }
    }

    /// <summary>
    /// AutoMapper converts the secret to the Secret Server representation, which
    /// CreateSecretInFolder requires, and places it in the secret's own parent folder.
    /// </summary>
    public override async Task<Secret?> CreateSecret(Secret secret)
    {
        var mapped = _mapper.Map<SSSecretRepresentation>(secret);
        return await CreateSecretInFolder(mapped, secret.ParentFolder);
    }

    /// <summary>
    /// Credentials are loaded first so the copy carries them; if loading returns null, nothing is
    /// created. The loaded source may be an inherited parent folder rather than the secret itself.
    /// </summary>
    public override async Task<Secret?> DuplicateSecret(Secret secret)
    {
        using var wait = _waitStateManager.StartWaitActionWithOverlay();
        var source = await LoadCredentialsToSecret(secret);
        if (source == null) return null;
        var mapped = _mapper.Map<SSSecretRepresentation>(source);
        // IsShared is taken from the original secret, not from the loaded source, because the two
        // can be different objects.
        mapped.IsShared = secret.IsShared;
        return await CreateSecretInFolder(mapped, secret.ParentFolder);
    }

    public override async Task<IEnumerable<SecretRepositoryEntity>> MoveItems(SecretFolder? destinationFolder, IEnumerable<SecretRepositoryEntity> items)
    {
        // The first item selects the repository-side handler (Item1) and the set of items to act
        // on (Item2); when this yields null, the input is returned untouched and nothing moves.
        var param = GetParamFromItemToMove(items.FirstOrDefault());
        if (param == null) return items;

        await param.Item1.CheckAndSetSecretForAutoLogin(param.Item2);

        // Any result other than Cancel goes ahead with the move.
        var notificationActionResult = await _navigationService.Navigate<NotificationViewModel, NotificationRequest,
            NotificationActionResult>(this.CreateMoveNotificationRequest(items.ToList()));
        if (notificationActionResult == NotificationActionResult.Cancel) return items;

        var movedItems = await param.Item1.MoveItems(destinationFolder, param.Item2);
        // destinationFolder is dereferenced here, so a move must always have a destination.
        // Listeners receive the repository tag, the destination Id and the Ids of the items
        // actually moved.
        _messenger.Publish(new TransferItemsMessage(param.Item1.RepositoryTag, destinationFolder!.Id,
            movedItems.Select(x => x.Id).ToArray()));

        return movedItems;
    }

    /// <summary>
    /// Same lookup as MoveItems, but with no confirmation dialog and no message published after the
    /// copy.
    /// </summary>
    public override async Task<IEnumerable<SecretRepositoryEntity>> CopyItems(SecretFolder? destinationFolder, IEnumerable<SecretRepositoryEntity> items)
    {
        var param = GetParamFromItemToMove(items.FirstOrDefault());
        if (param == null) return items;

        await param.Item1.CheckAndSetSecretForAutoLogin(param.Item2);
        var movedItems = await param.Item1.CopyItems(destinationFolder, param.Item2);

        return movedItems;
    }

    public override async Task DeleteItems(IEnumerable<SecretRepositoryEntity> items)
    {
        // The overlay stays up through the confirmation dialog and the deletion.
        using var _ = _waitStateManager.StartWaitActionWithOverlay();
        var param = GetParamFromItemToMove(items.FirstOrDefault());
        if (param == null) return;

        // More than one item gets a generic prompt; one item gets a prompt naming the folder or
        // secret; a count of zero yields No, so nothing is deleted.
        var response = param.Item2.Count() switch
        {
            > 1 =>
                await _navigationService.Navigate<YesNoViewModel, YesNoRequest,
                    YesNoActionResult>(new YesNoRequest(_localization.GetString(LocalizationKeys.YesNoDialogAreYouSureYouWantToDeleteItems), null, _localization.GetString(LocalizationKeys.YesNoDialogThisActionCanNotBeUndone))),
            1 => param.Item2.First() is Folder
                ? await _navigationService.Navigate<YesNoViewModel, YesNoRequest, YesNoActionResult>(new YesNoRequest(
                    string.Format(_localization.GetString(LocalizationKeys.YesNoDialogAreYouSureYouWantToDeleteFolder),
                        param.Item2.First().Name), null, _localization.GetString(LocalizationKeys.YesNoDialogThisActionCanNotBeUndone)))
                : await _navigationService.Navigate<YesNoViewModel, YesNoRequest, YesNoActionResult>(new YesNoRequest(
                    string.Format(_localization.GetString(LocalizationKeys.YesNoDialogAreYouSureYouWantToDeleteSecret),
                        param.Item2.First().Name), null, _localization.GetString(LocalizationKeys.YesNoDialogThisActionCanNotBeUndone))),
            _ => YesNoActionResult.No
        };

        if (response == YesNoActionResult.Yes)
        {
            var deleted = await param.Item1.DeleteItems(param.Item2);
            // The repository tag comes from the first deleted entity, so this step expects the
            // repository to return at least one deleted item.
            _messenger.Publish(new DeleteItemsMessage(deleted.FirstOrDefault().Repository.RepositoryTag,
                deleted.Select(x => x.Id).ToArray()));
        }
    }

    /// <summary>
    /// Builds the move confirmation, and needs a non-empty list because First throws otherwise. The
    /// title depends on count and on secret versus folder. For several items the message lists up
    /// to ten full paths, one per line; with twelve items, ten paths are followed by a "..." line.
    /// A single secret shows its name and a single folder shows its full path.
    /// </summary>
    private NotificationRequest CreateMoveNotificationRequest(List<SecretRepositoryEntity> items)
    {
        var entity = items.First();
        var title = items.Count > 1 ? LocalizationKeys.NotificationMoveMultipleItemsTitle :
            entity is Secret ? LocalizationKeys.NotificationMoveSecretTitle : LocalizationKeys.NotificationMoveFolderTitle;

        var message = items.Count > 1
            ? string.Join(Environment.NewLine, items.Take(10).Select(x => x.FullPath))
              + (items.Count > 10 ? Environment.NewLine + "..." : "")
            : entity is Secret ? entity.Name : entity.FullPath;

        return new ConfirmationRequest(title, message, "muteNotificationCommand.sendBackResult", null);
    }

    /// <summary>
    /// Runs under the overlay and returns whatever the folder's repository produces, not the folder
    /// passed in.
    /// </summary>
    public override async Task<SecretFolder> CreateFolder(SecretFolder folder)
    {
        using var wait = _waitStateManager.StartWaitActionWithOverlay();
        var result = await folder.Repository.CreateFolderAsync(folder);

        return result;
    }

    public override async Task<SecretFolder> EditFolder(SecretFolder folder)
    {
        using var wait = _waitStateManager.StartWaitActionWithOverlay();
        var result = await folder.Repository.UpdateFolderAsync(folder);

        return result;
    }

    /// <summary>
    /// The bulk repository and its context come from the first folder in the list. Secrets with
    /// passphrases trigger a confirmation if any space-separated word of a passphrase is a known
    /// generator keyword; for example, a passphrase "w1 k" where k is a keyword prompts the user.
    /// Answering No returns the items unedited.
    /// </summary>
    public override async Task<List<SecretRepositoryEntity>> EditItems(List<SecretRepositoryEntity> items)
    {
        var bulk = GetBulkFolderRepository(items.OfType<SecretFolder>().FirstOrDefault());

        var bulkRepository = bulk!.Item1;

        var generators = items.Where(x => x is Secret secret && secret.UsePassphrase).Select(x => (x as Secret).Passphrase);
        // A hash set allows a fast membership test for each word of each passphrase.
        var keywordGenerators = _resolverContext.Resolve<IPasswordGenerationSettingsProvider>().GetKeywordGenerators().Select(x => x.Keyword).ToHashSet();

        if (generators.Any(x => x.Split(' ').FirstOrDefault(y => keywordGenerators.Contains(y)) != null))
        {
            var requestResult = await _navigationService.Navigate<YesNoViewModel, YesNoRequest, YesNoActionResult>(new YesNoRequest(
                _localization.GetString(LocalizationKeys.YesNoDialogDoYouWishToUpdateFormulas),
                _localization.GetString(LocalizationKeys.YesNoDialogNoteThatTheseSettingsWillOnlyBeApplied),
                _localization.GetString(LocalizationKeys.YesNoDialogPassphraseFormulasInSelectedCredentials)));
            if (requestResult == YesNoActionResult.No)
                return items;
        }

        var result = await bulkRepository.BulkUpdateFolderAsync(bulk.Item2, items);

        return result;
    }

    public override async Task ImportFile(SecretFolder target, ImportFileType type)
    {
        // The import report log is written before any format is handled, even when the type
        // matches no case below.
        await ExportImportLogHelper.WriteLog(await _localStorage.GetFolderReport(_logger),
            await _localStorage.GetDefaultReportsFolder(),
            ReportType.Import);

        // A type without a case here ends the method after the log, with nothing imported.
        switch (type)
        {
            case ImportFileType.Csv:
                await ImportExtCsvFile(target);
                break;
            case ImportFileType.Chrome:
                await ImportExtChromeFile(target);
                break;
            case ImportFileType.Firefox:
                await ImportExtFirefoxFile(target);
                break;
            case ImportFileType.Keepass:
                await ImportExtKeepassFile(target);
                break;
            case ImportFileType.OneSecret:
                await ImportOneSecretFile(target);
                break;
            case ImportFileType.BitWarden:
                await ImportBitWardenFile(target);
                break;
            case ImportFileType.RoboForm:
                await ImportRoboFormFile(target);
                break;
            case ImportFileType.LastPass:
                await ImportLastPassFile(target);
                break;
        }
    }

    /// <summary>
    /// Applies the given settings to the external storage provider and opens the CSV structure
    /// dialog. A null dialog result ends the import. Settings are saved only for an Import command,
    /// and only when the user asked to store them or they differ from the initial ones. Saving
    /// happens before the import runs.
    /// </summary>
    private async Task ImportFileFromCsv<TSettings>(SecretFolder target,
        TSettings settings, string? initialStorageSettings = null,
        CsvFile? file = null, IImportReportsProvider? importReportsProvider = null)
        where TSettings : StorageSettings
    {
        await _externalStorageProvider.SetSettings(settings);

        var requestResult = await _navigationService.Navigate<CsvStructureViewModel, CsvStructureRequest, CsvStructureActionResult>(new CsvStructureRequest 
        { 
            InitialStorageSettings = initialStorageSettings,
            File = file,
            ImportReportsProvider = importReportsProvider
        });
        if (requestResult == null) return;

        var isChanged = !settings.IsEqual(requestResult.Settings);

        if (requestResult.Commands.HasFlag(Constants.CsvStructureActions.Import) && (requestResult.Settings.StoreSettings || isChanged))
        {
            _userSettingsProvider.UpdateRepositoryAndSave(requestResult.Settings);
        }

        // Without the Import flag, the dialog closes with nothing saved or imported.
        if (!requestResult.Commands.HasFlag(Constants.CsvStructureActions.Import)) return;
        await ImportFromCsv(target);
    }

    /// <summary>
    /// Resets the provider settings, imports under the overlay, and shows a success box on success.
    /// A "Cancel" message means the user cancelled, so it ends silently; any other message is sent
    /// to error processing as its text.
    /// </summary>
    private async Task ImportFromCsv(SecretFolder target)
    {
        _externalStorageProvider.SetSettings();
        using var wait = _waitStateManager.StartWaitActionWithOverlay();

        var (success, message) = await target.ImportFromCSV(_externalStorageProvider);

        if (success)
        {
            await messageBoxWithResult(success: true, messageKey: LocalizationKeys.StartPageCSVImportSuccessMsg);
            return;
        }

        if (message.Equals("Cancel"))
        {
            return;
        }

        await _errorProcessingManager.SendErrorProcessing(new ErrorProcessingViewModel.ErrorProcessingRequest
        {
            ErrorText = message
        });
    }

    /// <summary>
    /// Same flow as ImportFromCsv, using the JSON importer and the one-secret success message.
    /// </summary>
    private async Task ImportFromOneSecretJson(SecretFolder target)
    {
        _externalStorageProvider.SetSettings();
        using var wait = _waitStateManager.StartWaitActionWithOverlay();

        var (success, message) = await target.ImportFromJson(_externalStorageProvider);

        if (success)
        {
            await messageBoxWithResult(success: true, messageKey: LocalizationKeys.StartPageOneSecretImportSuccessMsg);
            return;
        }

        if (message.Equals("Cancel"))
        {
            return;
        }

        await _errorProcessingManager.SendErrorProcessing(new ErrorProcessingViewModel.ErrorProcessingRequest
        {
            ErrorText = message
        });
    }

    /// <summary>
    /// Same flow as ImportFromCsv, using the BitWarden JSON importer and its success message.
    /// </summary>
    private async Task ImportFromBitWarden(SecretFolder? target = null)
    {
        _externalStorageProvider.SetSettings();
        using var wait = _waitStateManager.StartWaitActionWithOverlay();

        var (success, message) = await target.ImportFromBitWardenJson(_externalStorageProvider);

        if (success)
        {
            await messageBoxWithResult(success: true, messageKey: LocalizationKeys.StartPageBitWardenImportSuccessMsg);
            return;
        }

        if (message.Equals("Cancel"))
        {
            return;
        }

        await _errorProcessingManager.SendErrorProcessing(new ErrorProcessingViewModel.ErrorProcessingRequest
        {
            ErrorText = message
        });
    }

    /// <summary>
    /// Same flow as ImportFromCsv, using the RoboForm CSV importer and its success message.
    /// </summary>
    private async Task ImportFromRoboForm(SecretFolder? target = null)
    {
        _externalStorageProvider.SetSettings();
        using var wait = _waitStateManager.StartWaitActionWithOverlay();

        var (success, message) = await target.ImportFromRoboFormCsv(_externalStorageProvider);

        if (success)
        {
            await messageBoxWithResult(success: true, messageKey: LocalizationKeys.StartPageRoboFormImportSuccessMsg);
            return;
        }

        if (message.Equals("Cancel"))
        {
            return;
        }

        await _errorProcessingManager.SendErrorProcessing(new ErrorProcessingViewModel.ErrorProcessingRequest
        {
            ErrorText = message
        });
    }

    /// <summary>
    /// Same flow as ImportFromCsv, using the LastPass CSV importer and its success message.
    /// </summary>
    private async Task ImportFromLastPass(SecretFolder? target = null)
    {
        _externalStorageProvider.SetSettings();
        using var wait = _waitStateManager.StartWaitActionWithOverlay();

        var (success, message) = await target.ImportFromLastPassCsv(_externalStorageProvider);

        if (success)
        {
            await messageBoxWithResult(success: true, messageKey: LocalizationKeys.StartPageLastPassImportSuccessMsg);
            return;
        }

        if (message.Equals("Cancel"))
        {
            return;
        }

        await _errorProcessingManager.SendErrorProcessing(new ErrorProcessingViewModel.ErrorProcessingRequest
        {
            ErrorText = message
        });
    }

    /// <summary>
    /// Only Secret Server representations are accepted; any other secret type throws
    /// ArgumentException. With no destination, the secret's parent is fetched from its repository
    /// and cast to a folder, and the folder creates the secret.
    /// </summary>
    private async Task<Secret?> CreateSecretInFolder(Secret secret, SecretFolder? destinationFolder)
    {
        Secret result;
        if (secret is SSSecretRepresentation repos)
        {
            var entitySecret = (SecretRepositoryEntity)secret;
            var parentFolder = destinationFolder ?? (SecretFolder)await entitySecret.Repository.GetParent(entitySecret);
            result = await parentFolder.CreateSSSecretAsync(repos);
        }
        else
        {
            throw new ArgumentException("Expected Secret Server Custom Secret");
        }

        return result;
    }
}
