/*
 * Maps Secret Server template models to navigation view models for AutoMapper, copying only Id and
 * Name and ignoring every other destination member.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using SecretTemplate = Dratanor.ConnectionManager.SecretServer.Models.SecretTemplate;

namespace Dratanor.ConnectionManager.Core.Converters;

public class SecretTemplateViewModelProfile : Profile
{
    /// <summary>
    /// Ignoring the remaining members keeps AutoMapper configuration validation from reporting them
    /// as unmapped.
    /// </summary>
    public SecretTemplateViewModelProfile()
        => this.CreateMap<SecretTemplate, SecretTemplateViewModel>()
            .ForMember(template => template.Id, opt => opt.MapFrom(template => template.Id))
            .ForMember(
                template => template.Name,
                opt => opt.MapFrom(template => template.Name)
            )
            .ForAllOtherMembers(ignoreOpt => ignoreOpt.Ignore());
}
