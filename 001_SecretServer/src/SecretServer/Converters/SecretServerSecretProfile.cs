/*
 * Defines two AutoMapper maps for SecretServerSecret. The first builds it from a SecretSummary:
 * numeric Id and FolderId become strings, a FolderId of -1 becomes a null ParentFolderId (17
 * becomes "17"), several differently named source fields are renamed, and Machine is read from the
 * extended fields. The second copies one SecretServerSecret onto another member by member. Only in
 * the second map are SecretRepositoryId, FullPath, FolderPath and IsFavorite set. Both maps end
 * with ForAllOtherMembers Ignore, so any destination member not listed keeps its default and is
 * not flagged by configuration validation.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

namespace Dratanor.ConnectionManager.SecretServer.Converters;

/// <summary>
/// AutoMapping profiles for Dratanor.ConnectionManager.Common.Models.SecretServerSecret and Dratanor.ConnectionManager.SecretServer.Models.SecretServer.SecretSummary
/// </summary>
class SecretServerSecretProfile : Profile
{
	/// <summary>
	/// Create the mapping for Dratanor.ConnectionManager.Common.Models.SecretServerSecret and Dratanor.ConnectionManager.SecretServer.Models.SecretServer.SecretSummary
	/// </summary>
	public SecretServerSecretProfile()
	{
		// Models.SecretServer.SecretSummary to Common.Models.SecretServerSecret
		CreateMap<SecretSummary, SecretServerSecret>()
			.ForMember(x => x.Id, o => o.MapFrom(src => src.Id.ToString()))
			.ForMember(x => x.Name, o => o.MapFrom(src => src.Name))
			.ForMember(x => x.TempleteId, o => o.MapFrom(src => src.SecretTemplateId))
			.ForMember(x => x.TempleteName, o => o.MapFrom(src => src.SecretTemplateName))
			.ForMember(x => x.ParentFolderId, o => o.MapFrom(src => src.FolderId == -1 ? null : src.FolderId.ToString()))
			.ForMember(x => x.LastAccessed, o => o.MapFrom(src => src.LastAccessed))
			.ForMember(x => x.CheckoutEnabled, o => o.MapFrom(src => src.CheckOutEnabled))
			.ForMember(x => x.DoubleLockEnabled, o => o.MapFrom(src => src.DoubleLockEnabled))
			.ForMember(x => x.CheckedOut, o => o.MapFrom(src => src.CheckedOut))
			.ForMember(x => x.RequiresComment, o => o.MapFrom(src => src.RequiresComment))
			.ForMember(x => x.Created, o => o.MapFrom(src => src.CreateDate))
			.ForMember(x => x.InheritsPermissions, o => o.MapFrom(src => src.InheritsPermissions))
			.ForMember(x => x.DaysUntilExpiration, o => o.MapFrom(src => src.DaysUntilExpiration))
			.ForMember(x => x.HidePassword, o => o.MapFrom(src => src.HidePassword))
			.ForMember(x => x.RequiresApproval, o => o.MapFrom(src => src.RequiresApproval))
			.ForMember(x => x.HeartBeat, o => o.MapFrom(src => src.LastHeartBeatStatus))
			.ForMember(x => x.Machine, opt => opt.MapFrom(x => GetMachineFromExtendedFields(x.ExtendedFields)))
			.ForAllOtherMembers(m => m.Ignore())
			;
		// Common.Models.SecretServerSecret to Common.Models.SecretServerSecret
		CreateMap<SecretServerSecret, SecretServerSecret>()
			.ForMember(x => x.Id, o => o.MapFrom(src => src.Id))
			.ForMember(x => x.SecretRepositoryId, o => o.MapFrom(src => src.SecretRepositoryId))
			.ForMember(x => x.FullPath, o => o.MapFrom(src => src.FullPath))
			.ForMember(x => x.FolderPath, o => o.MapFrom(src => src.FolderPath))
			.ForMember(x => x.IsFavorite, o => o.MapFrom(src => src.IsFavorite))
			.ForMember(x => x.Name, o => o.MapFrom(src => src.Name))
			.ForMember(x => x.TempleteId, o => o.MapFrom(src => src.TempleteId))
			.ForMember(x => x.TempleteName, o => o.MapFrom(src => src.TempleteName))
			.ForMember(x => x.ParentFolderId, o => o.MapFrom(src => src.ParentFolderId))
			.ForMember(x => x.LastAccessed, o => o.MapFrom(src => src.LastAccessed))
			.ForMember(x => x.CheckoutEnabled, o => o.MapFrom(src => src.CheckoutEnabled))
			.ForMember(x => x.DoubleLockEnabled, o => o.MapFrom(src => src.DoubleLockEnabled))
			.ForMember(x => x.CheckedOut, o => o.MapFrom(src => src.CheckedOut))
			.ForMember(x => x.RequiresComment, o => o.MapFrom(src => src.RequiresComment))
			.ForMember(x => x.Created, o => o.MapFrom(src => src.Created))
			.ForMember(x => x.InheritsPermissions, o => o.MapFrom(src => src.InheritsPermissions))
			.ForMember(x => x.DaysUntilExpiration, o => o.MapFrom(src => src.DaysUntilExpiration))
			.ForMember(x => x.HidePassword, o => o.MapFrom(src => src.HidePassword))
			.ForMember(x => x.RequiresApproval, o => o.MapFrom(src => src.RequiresApproval))
			.ForMember(x => x.HeartBeat, o => o.MapFrom(src => src.HeartBeat))
			.ForMember(x => x.Machine, o => o.MapFrom(src => src.Machine))
			.ForAllOtherMembers(m => m.Ignore())
			;
	}
	/// <summary>
	/// Supplies the Machine value for the first map: the Value of the first extended field whose
	/// Name equals "machine". The comparison is ordinal and case-sensitive, so "Machine" does not
	/// match. With duplicates, the first in enumeration order wins.
	/// </summary>
	private string GetMachineFromExtendedFields(ICollection<ISecretSummaryExtendedField> extFields)
	{
		// Without this guard, LINQ's FirstOrDefault would throw ArgumentNullException on a summary
		// that has no extended fields.
		if (extFields == null) return null;
		// The ?. yields null when no field matches. For example, fields named "host" and "machine"
		// return the second one's Value; fields named only "host" return null.
		return extFields.FirstOrDefault(f => f.Name == "machine")?.Value;
	}

}
