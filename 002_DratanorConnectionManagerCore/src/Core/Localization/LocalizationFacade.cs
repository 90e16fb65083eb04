/*
 * Wraps an MvvmCross text provider so callers pass only a type name and a key. Every lookup is
 * scoped to one fixed namespace constant. Validation, error and enum texts come from fixed file
 * names under that namespace. Enum texts use the key "TypeName.Value", and GetEnumText is what
 * fills the enum lookup tables.
 */
using System;
using System.Runtime.CompilerServices;
using MvvmCross.Base;
using MvvmCross.Localization;

namespace Dratanor.ConnectionManager.Core.Localization
{
    public class LocalizationFacade : ILocalization
    {
        private readonly IMvxTextProvider _textProvider;

        public LocalizationFacade(IMvxTextProvider textProvider)
        {
            _textProvider = textProvider;
        }

        public string GetText(string typeName, string key)
        {
            return _textProvider.GetText(LocalizationConstants.Namespace, typeName, key);
        }

        public string TryGetText(string typeName, string key)
        {
            if (_textProvider.TryGetText(out var result, LocalizationConstants.Namespace, typeName, key))
            {
                return result;
            }

            // A missing entry returns the key itself instead of failing, unlike GetText.
            return key;
        }

        public IMvxLanguageBinder GetTextSource(string typeName)
        {
            return new MvxLanguageBinder(LocalizationConstants.Namespace, typeName);
        }

        public IMvxLanguageBinder GetTextSource(Type type)
        {
            // Only the short type name is used, so same-named types in different namespaces share
            // one text source.
            return GetTextSource(type.Name);
        }

        public string GetValidationText(string key)
        {
            return _textProvider.GetText(LocalizationConstants.Namespace, LocalizationConstants.ValidationMessagesFileName, key);
        }

        public string GetErrorMessageText(string key)
        {
            return _textProvider.GetText(LocalizationConstants.Namespace, LocalizationConstants.ErrorMessagesFileName, key);
        }

        public string GetEnumText<EType>(EType value) where EType : struct
        {
            // For a value Blue of an enum named Color, the key is "Color.Blue".
            return _textProvider.GetText(LocalizationConstants.Namespace, LocalizationConstants.EnumLocalizationFileName, $"{typeof(EType).Name}.{value}");
        }

        public IEnumLocalization<EType> GetEnumLocalization<EType>() where EType : struct
        {
            // Each call builds a new table and looks up the text of every enum value right away.
            return new EnumLocalization<EType>(this);
        }
    }
}
