/*
 * Defines an AutoMapper profile that turns a RestrictSecret into SecretRestrictedArgs, copying
 * only four named values and leaving every other destination member untouched.
 */
using AutoMapper;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
    /// <summary>
    /// Profile class to convert <see cref="RestrictSecret"/> to <see cref="SecretRestrictedArgs"/>
    /// </summary>
    class RestrictSecretRequestProfile : Profile
    {
        /// <summary>
        /// AutoMapper reads the mapping rules registered in the profile's constructor.
        /// </summary>
        public RestrictSecretRequestProfile()
        {
            // Because all other members are ignored, any new SecretRestrictedArgs property keeps
            // its default value until a ForMember line is added for it.
            CreateMap<RestrictSecret, SecretRestrictedArgs>()
                .ForMember(c => c.Comment, c => c.MapFrom(rs => rs.Comment))
                .ForMember(c => c.DoubleLockPassword, c => c.MapFrom(rs => rs.DoubleLockPassword))
                .ForMember(c => c.TicketNumber, c => c.MapFrom(rs => rs.TicketNumber))
                .ForMember(c => c.TicketSystemId, c => c.MapFrom(rs => rs.TicketSystemId))
                .ForAllOtherMembers(m => m.Ignore());
        }
    }
}
