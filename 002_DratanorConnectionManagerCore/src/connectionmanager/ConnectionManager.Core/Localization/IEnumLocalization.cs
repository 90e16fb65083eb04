namespace Dratanor.ConnectionManager.Core.Localization
{
	/// <summary>
	/// Interface for facade that allow to perform enum <-> string transformation.
	/// Read the mvvmcrossjsonlocalization.dll for the related plugin description.
	/// </summary>
	/// <typeparam name="TEnum">Type of enums.</typeparam>
	public interface IEnumLocalization<TEnum> where TEnum : struct
	{
		/// <summary>
		/// String that should be used for example for UI.
		/// </summary>
		string ValueToLocalizedString(TEnum value);
		/// <summary>
		/// Enum member for the given localized string.
		/// </summary>
		TEnum LocalizedStringToValue(string value);
	}
}
