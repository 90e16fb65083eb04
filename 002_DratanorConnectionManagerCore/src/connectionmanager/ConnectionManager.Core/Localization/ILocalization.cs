using MvvmCross.Localization;
using System;

namespace Dratanor.ConnectionManager.Core.Localization
{
  /// <summary>
  /// Interface for facade for text resouce handling. MvvmCross integrated with json localization source.
  /// Read the mvvmcrossjsonlocalization.dll for the related plugin description.
  /// </summary>
  public interface ILocalization
	{
		/// <summary>
		/// Text source.
		/// </summary>
		IMvxLanguageBinder GetTextSource(string resourceName);
		/// <summary>
		/// Text source for type (instead of name).
		/// </summary>
		IMvxLanguageBinder GetTextSource(Type type);

		/// <summary>
		/// Value for given key.
		/// </summary>
		string TryGetText(string resourceName, string key);

		/// <summary>
		/// Value for given key.
		/// For not available key throws exception.
		/// </summary>
		string GetText(string resourceName, string key);

		/// <summary>
		/// Get text for validation message.
		/// </summary>
		string GetValidationText(string key);

		/// <summary>
		/// Get text for error mesage.
		/// </summary>
		string GetErrorMessageText(string key);

		/// <summary>
		/// Value for the given enum member (based on the json locaization file generated based on the enum).
		/// </summary>
		string GetEnumText<EType>(EType value) where EType : struct;

		/// <summary>
		/// Get the localization facade for the given enum type.
		/// </summary>
		IEnumLocalization<EType> GetEnumLocalization<EType>() where EType : struct;
	}
}
