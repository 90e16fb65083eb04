/*
 * AutoMapper mapping that turns the current-user record into a SecretUser.
 */
using AutoMapper;
using Dratanor.ConnectionManager.SecretServer.Models;

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
    internal class SecretUserProfile : Profile
    {
        public SecretUserProfile()
        {
            // Id becomes a string, and UserName and EmailAddress feed Name and Email; any other
            // SecretUser member keeps its default.
            CreateMap<Models.SecretServer.CurrentUserModel, SecretUser>()
                .ForMember(m => m.Id, opt => opt.MapFrom(r => r.Id.ToString()))
                .ForMember(m => m.Name, opt => opt.MapFrom(r => r.UserName))
                .ForMember(m => m.Email, opt => opt.MapFrom(r => r.EmailAddress))
                .ForAllOtherMembers(m => m.Ignore());
        }
    }
}
