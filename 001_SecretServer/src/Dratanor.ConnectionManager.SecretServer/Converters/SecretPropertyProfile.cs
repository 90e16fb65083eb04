/*
 * Maps REST secret items to secret properties using an AutoMapper profile. Fields judged to be
 * passwords keep their text only in a secure string and get an empty plain value, while other
 * fields keep plain text and get an empty secure string.
 */
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Dratanor.ConnectionManager.SecureStrings;
using AutoMapper;

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
    partial class SecretPropertyProfile: Profile
    {
        public SecretPropertyProfile()
        {
            // Members not set here are ignored, so any new destination member keeps its default
            // until it is mapped.
            CreateMap<RestSecretItem, SecretProperty>()
                .ForMember(d => d.Name, opt => opt.MapFrom(src => src.FieldName))
                .ForMember(d => d.FieldSlugName, opt => opt.MapFrom(src => src.Slug))
                .ForMember(d => d.Value, opt=>opt.MapFrom(src=>IsPassword(src) == true ? "" : src.ItemValue))
                .ForMember(d => d.SecureValue, opt => opt.MapFrom(src => IsPassword(src) == true ? new SecStr(src.ItemValue) : new SecStr("")) )
                .ForMember(d => d.IsMultyline, opt => opt.MapFrom(src => src.IsNotes))
                .ForMember(d => d.IsList, opt => opt.MapFrom(src => src.IsList))
                .ForMember(d => d.IsPassword, opt => opt.MapFrom(src => IsPassword(src)))
                .ForAllOtherMembers(m=>m.Ignore());
        }

        private static bool IsPassword(RestSecretItem secretItem)
        {
            // The field counts as a password if it is flagged as one, or if its field name
            // contains either keyword as an ordinal, case-sensitive substring.
            return secretItem.IsPassword == true ||
                   secretItem.FieldName.Contains(_passwordNameKeyWord) ||
                   secretItem.FieldName.Contains(_passwordSlugKeyWord);
        }
    }
}
