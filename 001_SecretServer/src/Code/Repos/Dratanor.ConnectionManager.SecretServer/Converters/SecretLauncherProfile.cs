/*
 * Registers AutoMapper maps that turn several launcher and Active Directory site response shapes
 * into SecretLauncher, filling only the members named in each map and ignoring every other member.
 * Restricted hosts become either a plain list of values or, through the RestrictedHost to
 * CategorizedValue map, categorized values.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using System;
using System.Linq;

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
	class SecretLauncherProfile : Profile
	{
		public SecretLauncherProfile()
		{
			// A multivalue prompt here needs restrictedHost set and either whiteList or
			// approvedList, and restrictedHosts is passed through unchanged as the supported
			// values.
			CreateMap<LauncherRecord, SecretLauncher>()
				.ForMember(s => s.Id, c => c.MapFrom(s => s.launcherId))
				.ForMember(s => s.Type, c => c.MapFrom(s => s.application.ToSecretType(s.launcherId)))
				.ForMember(s => s.IsPromptField, c => c.MapFrom(s => s.promptedField != null && s.promptedField.promptableField))
				.ForMember(s => s.PromptFieldName, c => c.MapFrom(s => s.promptedField != null ? s.promptedField.name : null))
				.ForMember(s => s.PromptFieldSupportedValues, c => c.MapFrom(s => s.restrictedHosts))
				.ForMember(s => s.IsMultivaluePromptField, c => c.MapFrom(s => s.restrictedHost && (s.whiteList || s.approvedList)))
				.ForMember(s => s.Name, c => c.MapFrom(s => s.launcherName))
				.ForAllOtherMembers(c => c.Ignore());

			// Restricted hosts feed two members: Select keeps only each value for the plain list,
			// and the whole hosts go through the CategorizedValue map below. A multivalue prompt
			// here needs RestrictedHost and ApprovedList both equal to true.
			CreateMap<LauncherDetailsV2, SecretLauncher>()
				.ForMember(s => s.Id, c => c.MapFrom(s => s.LauncherId))
				.ForMember(s => s.Type, c => c.MapFrom(s => s.Application.ToSecretType(s.LauncherId.Value)))
				.ForMember(s => s.IsPromptField, c => c.MapFrom(s => IsPromptField(s)))
				.ForMember(s => s.PromptFieldName, c => c.MapFrom(s => s.PromptedField != null ? s.PromptedField.Name : null))
				.ForMember(s => s.PromptFieldSupportedValues, c => c.MapFrom(s => s.RestrictedHosts.Select(s => s.Value)))
				.ForMember(s => s.PromptFieldCategorizedValues, c => c.MapFrom(s => s.RestrictedHosts))
				.ForMember(s => s.IsMultivaluePromptField, c => c.MapFrom(s => s.RestrictedHost == true && (s.ApprovedList == true)))
				.ForMember(s => s.IsSessionConnector, c => c.MapFrom(s => s.Application == Application.SESSION_CONNECTOR))
				.ForMember(s => s.Name, c => c.MapFrom(s => s.LauncherName))
				.ForAllOtherMembers(c => c.Ignore());

			// Used when restricted hosts are mapped into PromptFieldCategorizedValues, carrying
			// value and category together.
			CreateMap<RestrictedHost, CategorizedValue>()
				.ForMember(s => s.Value, c => c.MapFrom(s => s.value))
				.ForMember(s => s.Category, c => c.MapFrom(s => s.category))
				.ForAllOtherMembers(c => c.Ignore());

			// Fills only the prompt name, sites and supported values; Id, Type and Name are left
			// unset.
			CreateMap<SecretLauncherAdSiteOldResponse, SecretLauncher>()
				.ForMember(s => s.PromptFieldName, c => c.MapFrom(s => s.promptName))
				.ForMember(s => s.ADSites, c => c.MapFrom(s => s.siteSelection))
				.ForMember(s => s.PromptFieldSupportedValues, c => c.MapFrom(s => s.restrictedHosts))
				.ForAllOtherMembers(c => c.Ignore());

			// Same as the previous map, except each host yields its value for the plain list and
			// is also mapped whole into categorized values.
			CreateMap<SecretLauncherAdSiteResponse, SecretLauncher>()
				.ForMember(s => s.PromptFieldName, c => c.MapFrom(s => s.promptName))
				.ForMember(s => s.ADSites, c => c.MapFrom(s => s.siteSelection))
				.ForMember(s => s.PromptFieldSupportedValues, c => c.MapFrom(s => s.restrictedHosts.Select(s => s.value)))
				.ForMember(s => s.PromptFieldCategorizedValues, c => c.MapFrom(s => s.restrictedHosts))
				.ForAllOtherMembers(c => c.Ignore());
		}

		/// <summary>
		/// For example, a PromptedField whose PromptableField is false gives false even when
		/// RestrictedHost is true. With no PromptedField, RestrictedHost equal to true gives true.
		/// </summary>
		private bool IsPromptField(LauncherDetailsV2 s)
		{
			if ((s.PromptedField != null && s.PromptedField.PromptableField == true) ||
				(s.PromptedField == null && s.RestrictedHost == true)
				)
			{
				return true;
			}
			return false;
		}
	}
}
