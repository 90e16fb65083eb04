/*
 * Options for a file picker: single or multiple selection, files or directories, open or save
 * mode, and labels for the action button and text field.
 */
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class SelectFileRequest
{
    public bool IsMultipleSelectAllowed { get; set; }

    public bool IsSelectDirectories { get; set; }

    /// <summary>
    /// No initializer, so the extension list is null until a caller assigns one.
    /// </summary>
    public List<string> FileExtensions { get; set; }

    public string DefaultFileExtenison { get; set; }

    public bool IsFileSaveDialog { get; set; }

    public string ActionButtonTitle { get; set; }

    public string TextFieldLabel { get; set; }
}
