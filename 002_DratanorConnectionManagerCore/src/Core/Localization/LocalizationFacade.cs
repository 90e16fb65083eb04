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
            return _textProvider.GetText(MvxTextProviderConstants.NameSpaceName, typeName, key);
        }

        public string TryGetText(string typeName, string key)
        {
            if (_textProvider.TryGetText(out var result, MvxTextProviderConstants.NameSpaceName, typeName, key))
            {
                return result;
            }

            return key;
        }

        public IMvxLanguageBinder GetTextSource(string typeName)
        {
            return new MvxLanguageBinder(MvxTextProviderConstants.NameSpaceName, typeName);
        }

        public IMvxLanguageBinder GetTextSource(Type type)
        {
            return GetTextSource(type.Name);
        }

        public string GetValidationText(string key)
        {
            return _textProvider.GetText(MvxTextProviderConstants.NameSpaceName, MvxTextProviderConstants.Validation, key);
        }

        public string GetErrorMessageText(string key)
        {
            return _textProvider.GetText(MvxTextProviderConstants.NameSpaceName, MvxTextProviderConstants.ErrorMessages, key);
        }

        public string GetEnumText<EType>(EType value) where EType : struct
        {
            return _textProvider.GetText(MvxTextProviderConstants.NameSpaceName, MvxTextProviderConstants.Enums, $"{typeof(EType).Name}.{value}");
        }

        public IEnumLocalization<EType> GetEnumLocalization<EType>() where EType : struct
        {
            return new EnumLocalization<EType>(this);
        }
    }
}
