/*
 * Turns an ExternalSecret into a concrete Secret by reading its type string and delegating to the
 * RDP or SSH map of the container's IMapper. It also provides the reflection-based property copy
 * that the RDP map calls. Unknown types are recorded in the source's WrongValues before a
 * NotSupportedException is thrown. CopyProperties walks parallel arrays by index, converts text or
 * integer values from PropertyValues, and falls back to a default object where a flag asks for it,
 * logging each bad value and each applied default on the source.
 */
using System;
using System.Reflection;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.ExternalStorage;
using Dratanor.ConnectionManager.ExternalStorage.Models;
using MvvmCross;

namespace Mappings
{
    internal sealed class SecretProfile : Profile
    {
        public SecretProfile()
        {
            CreateMap<ExternalSecret, Secret>()
                .ConvertUsing(c => ConvertExternalSecret(c));
        }

        private Secret ConvertExternalSecret(ExternalSecret source)
        {
            // Resolved from the MvvmCross container on every call; Map<RdpSecret> through it runs
            // the RdpSecretProfile map.
            var mapper = Mvx.IoCProvider.GetSingleton<IMapper>();
            string? type;
            // A missing key and a non-string value both give an empty type string, which is still
            // passed to Convert.
            if (source.PropertyValues.TryGetValue(nameof(source.LoameTypeString), out var propValue))
            {
                type = propValue switch
                {
                    string t => t,
                    _ => ""
                };
            }
            else
            {
                type = "";
            }
            switch (source.Type.Convert(type))
            {
                case SecretType.RdpSecret:
                    return mapper.Map<RdpSecret>(source);
                case SecretType.SshSecret:
                    return mapper.Map<SshSecret>(source);
                default:
                    // Logged before throwing, so a caller holding the source can still read why
                    // conversion failed.
                    source.WrongValues.Add(string.Format(MessageResources.FileWatcher_HandleChangeExternalSecretReturnNull_Type_0_was_not_recognized, type));
                    throw new NotSupportedException();
            }
        }

        public static void CopyProperties(ExternalSecret source, object target, object defaultTarget,
            PropertyInfo[] propertyInfos, string[] sourceProperties, bool[] fillDefaultPropertyFlags)
        {
            string defaultStartValue = MessageResources.ExternalDefaultValueStartMark;

            var propertyValues = source.PropertyValues;
            for (int i = 0; i < propertyInfos.Length; i++)
            {
                var propInfo = propertyInfos[i];
                // Looked up by the target property name; sourceProperties[i] is used only in
                // messages.
                if (propertyValues.TryGetValue(propInfo.Name, out object value))
                {
                    string? resultValue = value as string;
                    // Accepts a non-empty string or an int, with the int turned into its text, so
                    // 1080 becomes "1080"; empty strings and other types such as bool fall through
                    // to the default branch.
                    if (resultValue != null && resultValue.Length > 0 || value is int && (resultValue = value.ToString()) != null)
                    {
                        if (resultValue.Convert(propInfo.PropertyType, false, out value))
                        {
                            propInfo.SetValue(target, value);
                        }
                        else
                        {
                            source.WrongValues.Add(string.Format(MessageResources.FileWatcher_HandleChangeExternalSecretReturnNull_Property__0__has_wrong_value__1__,
                                sourceProperties[i], resultValue));
                        }
                        // Skips the default even when conversion failed, so a bad value leaves the
                        // target property unchanged.
                        continue;
                    }
                }

                // With the flag false and no usable value, the target keeps what it already had
                // and no note is written.
                if (fillDefaultPropertyFlags[i])
                {
                    value = propInfo.GetValue(defaultTarget);
                    propInfo.SetValue(target, value);
                    string defaultValue;
                    // Bools and AudioResources are written unquoted and all other values in
                    // quotes; each note starts with the marker that FillOtherProperties uses to
                    // find and remove them.
                    if (value is bool || value is Dratanor.ConnectionManager.Common.Constants.AudioResources)
                    {
                        defaultValue = defaultStartValue + $"{sourceProperties[i]} = {value.Description()}";
                    }
                    else
                    {
                        defaultValue = defaultStartValue + $"{sourceProperties[i]} = \"{value.Description()}\"";
                    }
                    source.DefaultValues.Add(defaultValue);
                }
            }
        }
    }
}
