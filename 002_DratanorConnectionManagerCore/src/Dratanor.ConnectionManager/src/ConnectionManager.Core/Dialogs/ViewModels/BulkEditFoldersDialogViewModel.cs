/*
 * Edits the credentials of one folder or of a group of folders in one dialog. Prepare maps the
 * request's folders into SecretFolder objects and hands their credentials to the base class to
 * work out the shared values. Save is enabled only when those credentials have changed. Saving
 * writes the edited credentials into each folder in the list, or into the single folder when the
 * list is empty, then returns both. Cancelling or closing returns Result false.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;


namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels;

public class BulkEditFoldersDialogViewModel : BulkItemsDialogViewModel<EditFolderRequest, FolderDialogResponse>
{
    /// <summary>
    /// Null when the request carried no single folder.
    /// </summary>
    private SecretFolder one;
    private List<SecretFolder> many;
    private readonly IMapper mapper;

    public BulkEditFoldersDialogViewModel(IMvxNavigationService navigationService,
        ILocalization localization,
        IValidation validation,
        IMapper mapper,
        IAppWaitStateManager appWaitStateManager,
        ILocalRepositoryContentManager localSecretManager,
        IAppSettings appSettings)
        : base(navigationService, localization, validation, appWaitStateManager, localSecretManager, appSettings)
    {
        SaveCommand = new MvxCommand(SaveAction, CanSave);
        CancelCommand = new MvxCommand(CloseDialogAction);
        this.mapper = mapper;
    }

    /// <summary>
    /// This reads many directly, so Prepare must run before the count is bound.
    /// </summary>
    public int FoldersCount => many.Count;

    public IMvxCommand SaveCommand { get; private set; }

    public IMvxCommand CancelCommand { get; private set; }

    public override void Prepare(EditFolderRequest request)
    {
        base.Prepare(request);

        one = request.Folder != null ? mapper.Map<SecretFolder>(request.Folder) : null;
        // request.Folders is enumerated without a null check, so the request must supply a
        // collection, possibly empty.
        many = request.Folders.Select(folder => mapper.Map<SecretFolder>(folder)).ToList();

        //Get common credentials
        SetCredentials(one?.Credentials, many.Select(folder => folder.Credentials).ToList());
    }

    protected override async void CloseDialogAction()
    {
        await FinishDialog(new FolderDialogResponse() { Result = false });
    }

    private bool CanSave()
    {
        return CredentialsHasChanges;
    }

    private async void SaveAction()
    {
        // With errors present the dialog stays open and nothing is saved.
        if (HasErrors)
            return;

        // Save runs before CredentialsHasChanges is read.
        Save();

        if (CredentialsHasChanges)
        {
            // The list takes precedence. If it has three folders, each gets GetCredentials applied
            // to its own credentials and one is left untouched.
            if (many != null && many.Count > 0)
            {
                foreach (var folder in many)
                {
                    folder.Credentials = GetCredentials(folder.Credentials);
                }
            }
            else if (one != null)
            {
                one.Credentials = GetCredentials(one.Credentials);
            }
        }
        
        // Both one and many are returned whether or not credentials changed.
        await FinishDialog(new FolderDialogResponse() { Result = true, Folder = one, Folders = many });
    }

    protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
    {
        UpdateCommands();
        return MvxInpcInterceptionResult.AllowPropertyChange;
    }

    protected override ValidationResult ValidateModel(IValidation validation)
    {
        // Only the single folder is validated. The items in many are not.
        return validation.Validate(one);
    }

    protected override void UpdateCommands()
    {
        base.UpdateCommands();
        SaveCommand.RaiseCanExecuteChanged();
    }
}
