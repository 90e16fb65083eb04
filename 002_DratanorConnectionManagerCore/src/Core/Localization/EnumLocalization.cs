/*
 * Builds two lookup tables between every value of an enum and its localized text. Both are filled
 * once in the constructor from the localization's enum texts, so later conversions in either
 * direction are plain dictionary reads.
 */
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.Core.Localization
{
    public class EnumLocalization<TEnum> : IEnumLocalization<TEnum> where TEnum : struct
    {
        private Dictionary<string, TEnum> _localizedToValue = new Dictionary<string, TEnum>();
        private Dictionary<TEnum, string> _valueToLocalized = new Dictionary<TEnum, string>();

        public EnumLocalization(ILocalization localization)
        {
            foreach (TEnum value in System.Enum.GetValues(typeof(TEnum)))
            {
                var localizedString = localization.GetEnumText(value);

                // If two values share one localized string, the value enumerated later takes this
                // entry, while each value still keeps its own reverse entry.
                _localizedToValue[localizedString] = value;
                _valueToLocalized[value] = localizedString;
            }
        }

        public TEnum LocalizedStringToValue(string text) => _localizedToValue[text];

        public string ValueToLocalizedString(TEnum value) => _valueToLocalized[value];
    }
}
