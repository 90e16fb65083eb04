/*
 * Defines an AutoMapper map from SecretServerRepository onto itself, so one repository can be
 * copied into another instance. Only the members listed are copied, and the template array is
 * cloned rather than shared.
 */
using System;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;

namespace LocalStorageServices
{
    internal class SecretServerRepositoryProfile : Profile
    {
        /// <summary>
        /// The map is registered when the profile is constructed, so it applies to any mapper built
        /// with this profile.
        /// </summary>
        public SecretServerRepositoryProfile()
        {
            // ForAllOtherMembers ignores every member not listed, so a property added to the model
            // keeps its default in the copy until a ForMember line is added here. SecretTempletes
            // gets a fresh array: null becomes an empty array, and ["a","b"] becomes a new
            // two-element array, so replacing an element in the copy leaves the source unchanged.
            CreateMap<SecretServerRepository, SecretServerRepository>()
                .ForMember(r => r.Id, v => v.MapFrom(r => r.Id))
                .ForMember(r => r.Name, v => v.MapFrom(r => r.Name))
                .ForMember(r => r.Type, v => v.MapFrom(r => r.Type))
                .ForMember(r => r.VaultType, v => v.MapFrom(r => r.VaultType))
                .ForMember(r => r.IsAutoload, v => v.MapFrom(r => r.IsAutoload))
                .ForMember(r => r.Domain, v => v.MapFrom(r => r.Domain))
                .ForMember(r => r.IsLocked, v => v.MapFrom(r => r.IsLocked))
                .ForMember(r => r.IsUnlocking, v => v.MapFrom(r => r.IsUnlocking))
                .ForMember(r => r.Password, v => v.MapFrom(r => r.Password))
                .ForMember(r => r.StoreCredentialsInLocalStorage, v => v.MapFrom(r => r.StoreCredentialsInLocalStorage))
                .ForMember(r => r.TwoFactorAuthType, v => v.MapFrom(r => r.TwoFactorAuthType))
                .ForMember(r => r.AuthType, v => v.MapFrom(r => r.AuthType))
                .ForMember(r => r.Url, v => v.MapFrom(r => r.Url))
                .ForMember(r => r.PlatformUrl, v => v.MapFrom(r => r.PlatformUrl))
                .ForMember(r => r.SecretTempletes, v => v.MapFrom(r => (string[])(r.SecretTempletes != null ? r.SecretTempletes.Clone() : new System.Collections.Generic.List<string>().ToArray())))
                .ForMember(r => r.UserName, v => v.MapFrom(r => r.UserName))
                .ForMember(r => r.ConnectionManagerSettings, v => v.MapFrom(r => r.ConnectionManagerSettings))
                .ForMember(r => r.LoadAllTemplates, v => v.MapFrom(r => r.LoadAllTemplates))
                .ForMember(r => r.LoginPage, v => v.MapFrom(r => r.LoginPage))
                .ForAllOtherMembers(_ => _.Ignore());
        }
    }
}
