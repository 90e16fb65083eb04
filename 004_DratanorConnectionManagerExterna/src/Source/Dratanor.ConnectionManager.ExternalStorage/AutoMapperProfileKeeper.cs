/*
 * Maps an ExternalSecret onto an RdpSecret. AutoMapper fills only Credentials, and an after-map
 * step copies the remaining settings by reflection through SecretProfile.CopyProperties. That step
 * takes values from the source's PropertyValues dictionary and falls back to the user's RDP
 * settings from the MvvmCross container. Three static arrays are read in parallel by index: the
 * RdpSecret property to set, the name used in messages, and whether a missing value takes the
 * default. After copying, the desktop size comes from the custom size or from the settings, and
 * user name and password are cleared.
 */
using System;
using System.Reflection;
using AutoMapper;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.ExternalStorage;
using Dratanor.ConnectionManager.ExternalStorage.Models;
using MvvmCross;

namespace Mappings
{
    internal sealed class RdpSecretProfile : Profile
    {

        /// <summary>
        /// RdpSecret property names, looked up by the same name in the source's PropertyValues and
        /// resolved into propertyInfos; position i lines up with sourceProperties[i] and
        /// fillDefaultPropertyFlags[i].
        /// </summary>
        private static readonly string[] propertyNames = new string[]
        {
            nameof(RdpSecret.Password),
            nameof(ExternalSecret.LoameTypeString),
            nameof(RdpSecret.BalloonTip),
            nameof(SecretRepositoryEntity.Notes),
            nameof(SecretRepositoryEntity.ExpirationDays),
            nameof(RdpSecret.CustomHeight),
            nameof(RdpSecret.CustomWidth),
            nameof(ExternalSecret.RdpFromClipboard),
            nameof(RdpSecret.AudioRemote),
            nameof(RdpSecret.AudioSelectedSpeaker),
            nameof(RdpSecret.AudioSelectedMicrophone),
            nameof(RdpSecret.AudioSelectedRemoteResource),
            nameof(ExternalSecret.AudioSelectedResource),
            nameof(RdpSecret.ReconnectSessionAfterGlobalReconnect),
            nameof(RdpSecret.ReconnectSessionAfterNetworkFailure),
            nameof(RdpSecret.RdGateEnabled),
            nameof(RdpSecret.RdGateHostUrl),
            nameof(RdpSecret.ClientInteractionTimeout),
            nameof(RdpSecret.TimeoutWarningMessageDisabled),
            nameof(ExternalSecret.TimeoutWarningMessageDurationSeconds),
            nameof(RdpSecret.Keyword),
            nameof(RdpSecret.RdpPastedUrls),
            nameof(ExternalSecret.RdpPastedUrlsCopy),
            nameof(RdpSecret.UserName),
        };

        /// <summary>
        /// Names shown in WrongValues and DefaultValues notes for the property at the same index,
        /// so an entry can differ from propertyNames; for example, a wrong value at index 0 is
        /// reported as PassowrdInepretValue rather than Password.
        /// </summary>
        private static readonly string[] sourceProperties = new string[]
        {
            nameof(ExternalSecret.PassowrdInepretValue),
            nameof(ExternalSecret.PasswordCodepage),
            nameof(RdpSecret.BalloonTip),
            nameof(SecretRepositoryEntity.Notes),
            nameof(SecretRepositoryEntity.ExpirationDays),
            nameof(RdpSecret.CustomHeight),
            nameof(RdpSecret.CustomWidth),
            nameof(ExternalSecret.RdpFromClipboard),
            nameof(RdpSecret.AudioRemote),
            nameof(RdpSecret.AudioSelectedSpeaker),
            nameof(RdpSecret.AudioSelectedMicrophone),
            nameof(RdpSecret.AudioSelectedRemoteResource),
            nameof(ExternalSecret.AudioStringEquivalent),
            nameof(RdpSecret.ReconnectSessionAfterGlobalReconnect),
            nameof(RdpSecret.ReconnectSessionAfterNetworkFailure),
            nameof(RdpSecret.RdGateEnabled),
            nameof(RdpSecret.RdGateHostUrl),
            nameof(RdpSecret.ClientInteractionTimeout),
            nameof(RdpSecret.TimeoutWarningMessageDisabled),
            nameof(ExternalSecret.TimeoutWarningMessageDurationSeconds),
            nameof(RdpSecret.Keyword),
            nameof(RdpSecret.RdpPastedUrls),
            nameof(ExternalSecret.RdpPastedUrlsCopy),
            nameof(SecretRepositoryEntity.Login)

        };
        /// <summary>
        /// True where a property with no usable source value takes its value from the user's RDP
        /// settings and leaves a default note; only the first propertyInfos.Length flags are read.
        /// </summary>
        private static readonly bool[] fillDefaultPropertyFlags = new bool[]
        {
            false, false, true, false, false, true, false, false,
            true, true, true, true, true, true, true, true,
            true, false, false, false, false, false, false,
            false, false
        };

        private static readonly System.Reflection.PropertyInfo[] propertyInfos
            = new PropertyInfo[propertyNames.Length];

        /// <summary>
        /// Resolves the reflection handles once for the type, so each mapping avoids repeated
        /// GetProperty lookups.
        /// </summary>
        static RdpSecretProfile()
        {
            for (int i = 0; i < propertyNames.Length; i++)
            {
                var itemName = propertyNames[i];
                propertyInfos[i] = typeof(RdpSecret).GetProperty(itemName);
            }
        }

        public RdpSecretProfile()
        {
            // Every member except Credentials is ignored, so AutoMapper copies nothing else
            // itself; Credentials is built from the whole source, and the rest is filled in by
            // AfterMapAllMembers.
            CreateMap<ExternalSecret, RdpSecret>()
                .ForMember(s => s.Credentials, c => c.MapFrom(s => s))
                .AfterMap(AfterMapAllMembers)
                .ForAllOtherMembers(m => m.Ignore());
        }

        private void AfterMapAllMembers(ExternalSecret source, RdpSecret target)
        {
            FillOtherProperties(source, target);
        }

        private static void FillOtherProperties(ExternalSecret source, RdpSecret target)
        {
            string defaultStartValue = MessageResources.ExternalDefaultValueStartMark;
            // The settings object is passed as defaultTarget, and its values are read through
            // PropertyInfo objects taken from RdpSecret, so reflection can read them only if it is
            // an RdpSecret instance.
            var secretProvider = Mvx.IoCProvider.GetSingleton<IUserSettingsProvider>();
            var appConfigurationRdpSettings = secretProvider.UserSettings.RdpSettings;
            SecretProfile.CopyProperties(source, target, appConfigurationRdpSettings,
                propertyInfos, sourceProperties, fillDefaultPropertyFlags);

            // A custom size is used only when both sides are positive and parse to a desktop size;
            // for example, 0 by 768 goes to the else branch. On success, every DefaultValues entry
            // that starts with the marker is removed, including all notes CopyProperties just
            // added.
            if (target.CustomHeight > 0 && target.CustomWidth > 0
                                        && DesktopSizeExtensions.TryParseDesktopWidth(target.CustomWidth, target.CustomHeight, out var desktopSize))
            {
                target.DesktopSize = desktopSize;
                source.DefaultValues.RemoveAll(s => s.StartsWith(defaultStartValue));
            }
            else
            {
                // A partial or unparsable custom size is reset to 0 by 0, and the desktop size
                // from the RDP settings is used instead.
                target.CustomHeight = 0;
                target.CustomWidth = 0;
                target.DesktopSize = appConfigurationRdpSettings.DesktopSize;
            }

            // Cleared after copying, so no user name or password from the source remains on these
            // two properties; among mapped members, only Credentials carries credential data.
            target.UserName = null;
            target.Password = null;
        }
    }
}
