/*
 * AutoMapper configuration that turns Secret Server access-request responses into
 * AccessSecretResult values and an AccessSecret into SecretAccessCreateArgs. Boolean state flags
 * are derived by comparing the response Status with AccessRequestState values, and string ids are
 * parsed into integers.
 */
#region

using AutoMapper;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

#endregion

namespace Dratanor.ConnectionManager.SecretServer.Converters;

internal class AccessSecretResultProfile : Profile
{
    /// <summary>
    /// In the third map, SecretId goes through int.Parse, so a non-numeric id makes the mapping
    /// fail. A null or empty TicketSystemId becomes null and is not parsed.
    /// </summary>
    public AccessSecretResultProfile()
    {
        // A Status of Approved gives IsApproved true and IsPending false. Any other non-pending
        // status leaves both false. IsCanceled is not mapped here, so ForAllOtherMembers leaves
        // it, and any newly added destination member, at its default.
        CreateMap<SecretAccessModel, AccessSecretResult>()
            .ForMember(dest => dest.Id, options => options.MapFrom(source => source.SecretAccessRequestId))
            .ForMember(dest => dest.IsCompleted, options => options.MapFrom(source => source.Completed))
            .ForMember(dest => dest.RequestDate, options => options.MapFrom(source => source.RequestDate))
            .ForMember(dest => dest.IsPending,
                options => options.MapFrom(source => source.Status == AccessRequestState.Pending))
            .ForMember(dest => dest.IsApproved, options => options.MapFrom(source => source.Status == AccessRequestState.Approved))
            .ForMember(dest => dest.ErrorMessage, options => options.MapFrom(source => source.StatusDescription))
            .ForAllOtherMembers(m => { m.Ignore(); });

        // Same as the map above, plus IsCanceled. A Canceled status gives IsCanceled true with
        // IsPending and IsApproved false.
        CreateMap<SecretAccessActionResultModel, AccessSecretResult>()
            .ForMember(dest => dest.Id, options => options.MapFrom(source => source.SecretAccessRequestId))
            .ForMember(dest => dest.IsCompleted, options => options.MapFrom(source => source.Completed))
            .ForMember(dest => dest.RequestDate, options => options.MapFrom(source => source.RequestDate))
            .ForMember(dest => dest.IsPending,
                options => options.MapFrom(source => source.Status == AccessRequestState.Pending))
            .ForMember(dest => dest.IsApproved, options => options.MapFrom(source => source.Status == AccessRequestState.Approved))
            .ForMember(dest => dest.IsCanceled,
                options => options.MapFrom(source => source.Status == AccessRequestState.Canceled))
            .ForMember(dest => dest.ErrorMessage, options => options.MapFrom(source => source.StatusDescription))
            .ForAllOtherMembers(m => { m.Ignore(); });

        // the access request the data provider's RequestSecretAccess sends
        CreateMap<AccessSecret, SecretAccessCreateArgs>()
            .ForMember(dest => dest.SecretId, options => options.MapFrom(source => int.Parse(source.SecretId)))
            .ForMember(dest => dest.RequestComment, options => options.MapFrom(source => source.Comment))
            .ForMember(dest => dest.TicketSystemId, options => options.MapFrom(source => string.IsNullOrEmpty(source.TicketSystemId) ? (int?)null : int.Parse(source.TicketSystemId)));
    }
}
