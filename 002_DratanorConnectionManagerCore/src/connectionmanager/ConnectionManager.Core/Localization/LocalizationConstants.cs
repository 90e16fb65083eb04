namespace Dratanor.ConnectionManager.Core.Localization
{

  /// <summary>
  /// Various constants related to localozation files.
  /// </summary>
  public static class LocalizationConstants
  {
    /// <summary>
    /// Namespace of the localization.
    /// </summary>
    public const string Namespace = "Dratanor.ConnectionManager";
    /// <summary>
    /// Root folder with localization resources.
    /// </summary>
    public const string RootFolderForResources = "Resources/Text";
    /// <summary>
    /// Validation messages file.
    /// </summary>
    public const string ValidationMessagesFileName = "ValidationMessages";
    /// <summary>
    /// Title key.
    /// </summary>
    public const string TitleTextKey = "Title";
    /// <summary>
    /// Enums localization.
    /// </summary>
    public const string EnumLocalizationFileName = "EnumLocalization";
    /// <summary>
    /// Error message localization.
    /// </summary>
    public const string ErrorMessagesFileName = "ErrorMessages";
	}
}
