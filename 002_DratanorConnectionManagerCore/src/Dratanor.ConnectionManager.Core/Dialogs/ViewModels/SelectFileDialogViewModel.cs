/*
 * Backs a file or folder selection dialog: the view passes the chosen paths to SelectFilesCommand.
 * Prepare copies the request's options into bindable properties and turns each requested extension
 * into a localized label, keeping the extensions' order. SelectFilesCommand finishes the dialog
 * with Result true and the given list. CancelCommand and the base close action finish it with an
 * empty response.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
public sealed class SelectFileDialogViewModel : DialogViewModelBase<SelectFileRequest, SelectFileResponse>
{
    private string actionButtonTitle;
    private bool isFileSaveDialog;
    private bool isMultipleSelectAllowed;
    private bool isSelectDirectories;
    private string textFieldLabel;

    /// <summary>
    /// Maps each accepted extension, written without a dot, to the localization key of its label,
    /// with "*" standing for any file type; an extension missing here makes Prepare throw.
    /// </summary>
    public static readonly Dictionary<string, string> extensionDisplayNames = new()
    {
        { "*", "*_label" },
        { "json", "json_label" },
        { "ppk", "ppk_label" },
        { "csv", "csv_label" },
        { "rdp", "rdp_label" },
        { "rdg", "rdg_label" }
    };

    private List<string> fileExtensions;
    private List<string> extensionLabels;
    private string defaultFileExtension;

    public SelectFileDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IAppWaitStateManager appWaitStateManager) 
        : base(navigationService, localization, appWaitStateManager)
    {
        // Generic command, so the view can pass the selected paths as its parameter.
        SelectFilesCommand = new MvxCommand<List<string>>(SelectFilesAction);
        CancelCommand = new MvxCommand(CancelAction);
    }

    public IMvxCommand CancelCommand { get; private set; }
    public IMvxCommand<List<string>> SelectFilesCommand { get; private set; }

    public string ActionButtonTitle
    {
        get => actionButtonTitle;
        set { actionButtonTitle = value; RaisePropertyChanged(() => ActionButtonTitle); }
    }
    public bool IsFileSaveDialog
    {
        get => isFileSaveDialog;
        set { isFileSaveDialog = value; RaisePropertyChanged(() => IsFileSaveDialog); }
    }
    public bool IsMultipleSelectAllowed
    {
        get => isMultipleSelectAllowed;
        set { isMultipleSelectAllowed = value; RaisePropertyChanged(() => IsMultipleSelectAllowed); }
    }
    public bool IsSelectDirectories
    {
        get => isSelectDirectories;
        set { isSelectDirectories = value; RaisePropertyChanged(() => IsSelectDirectories); }
    }

    public string DefaultFileExtenison
    {
        get => defaultFileExtension;
        set { defaultFileExtension = value; RaisePropertyChanged(() => DefaultFileExtenison); }
    }

    public List<string> FileExtensions
    {
        get => fileExtensions;
        set { fileExtensions = value; RaisePropertyChanged(() => FileExtensions); }
    }

    public List<string> ExtensionLabels
    {
        get => extensionLabels;
        set { extensionLabels = value; RaisePropertyChanged(() => ExtensionLabels); }
    }

    public string TextFieldLabel
    {
        get => textFieldLabel;
        set { textFieldLabel = value; RaisePropertyChanged(() => TextFieldLabel); }
    }

    public override void Prepare(SelectFileRequest request)
    {
        base.Prepare(request);

        // Each file extension needs a display name.
        var result = new List<string>();
        // Extensions are looked up in order, and the first unknown one throws
        // NotSupportedException before any property below is set; for example ["json", "*"] yields
        // the localized texts of json_label and *_label, in that order.
        request?.FileExtensions.ForEach(e =>
        {
            if (!extensionDisplayNames.TryGetValue(e, out string res))
            {
                throw new NotSupportedException($"extension {e} is not supported!");
            }

            // TextSource turns the key into display text, so ExtensionLabels[i] names
            // FileExtensions[i].
            result.Add(TextSource.GetText(res));
        });

        ExtensionLabels = result;
        FileExtensions = request.FileExtensions;
        DefaultFileExtenison = request.DefaultFileExtenison;
        IsSelectDirectories = request.IsSelectDirectories;
        IsMultipleSelectAllowed = request.IsMultipleSelectAllowed;
        IsFileSaveDialog = request.IsFileSaveDialog;
        ActionButtonTitle = request.ActionButtonTitle;
        TextFieldLabel = request.TextFieldLabel;
    }

    protected override void CloseDialogAction()
    {
        // A close triggered by the base class counts as a cancel.
        CancelAction();
    }

    private async void SelectFilesAction(List<string> files)
    {
        // The files list goes into the response unchanged, however many entries it holds.
        await FinishDialog(
            new SelectFileResponse
            {
                Result = true,
                Files = files
            }
        );
    }

    /// <summary>
    /// Sets none of the response's properties, so Result and Files keep the defaults that
    /// SelectFileResponse gives them.
    /// </summary>
    private async void CancelAction() => await FinishDialog(
        new SelectFileResponse());
}
