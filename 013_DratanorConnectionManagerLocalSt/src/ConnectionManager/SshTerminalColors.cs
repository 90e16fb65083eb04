/*
 * Configures an AutoMapper self-map for SshTerminalColors that copies only the preset and four
 * colour values.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;

namespace LocalStorageServices {
    internal class SshTerminalColorsProfile : Profile {
        public SshTerminalColorsProfile() {
            // Every other member is ignored, so mapping onto an existing instance leaves its
            // remaining properties unchanged, and a new instance keeps their defaults.
            CreateMap<SshTerminalColors, SshTerminalColors>()
                .ForMember(d => d.PresetColors, m => m.MapFrom(s => s.PresetColors))
                .ForMember(d => d.BackgroundColor, m => m.MapFrom(s => s.BackgroundColor))
                .ForMember(d => d.ForegroundColor, m => m.MapFrom(s => s.ForegroundColor))
                .ForMember(d => d.BoldColor, m => m.MapFrom(s => s.BoldColor))
                .ForMember(d => d.UnderlinedColor, m => m.MapFrom(s => s.UnderlinedColor))
                .ForAllOtherMembers(m => m.Ignore());
        }
    }
}
