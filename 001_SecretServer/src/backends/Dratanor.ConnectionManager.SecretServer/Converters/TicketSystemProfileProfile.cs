/*
 * Registers an AutoMapper mapping from ticket system models to ticket system objects, renaming the
 * source ticket system id to the destination id and copying name, default flag, forced ticket
 * number option and display message.
 */
using AutoMapper;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
    internal class TicketSystemProfile : Profile
    {
        public TicketSystemProfile()
        {
            // A null forced ticket number becomes its underlying type's default before the cast to
            // the enum; every other destination member is ignored, so it keeps its default value.
            CreateMap<TicketSystemModel, TicketSystem>()
                .ForMember(member => member.Id, options => options.MapFrom(source => source.TicketSystemId))
                .ForMember(member => member.Name, options => options.MapFrom(source => source.Name))
                .ForMember(member => member.IsDefault, options => options.MapFrom(source => source.IsDefault))
                .ForMember(member => member.ForceRequireTicketNumber, options => options.MapFrom(source => (ForceRequireTicketSystemOptions)(source.ForceRequireTicketNumber ?? default)))
                .ForMember(member => member.DisplayMessage, options => options.MapFrom(source => source.DisplayMessage))
                .ForAllOtherMembers(member => member.Ignore());
        }
    }
}
