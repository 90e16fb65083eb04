/*
 * Converts an RDCMan server entry into a ConnectionSettings2 record through AutoMapper. Fields are
 * copied from the server's nested property groups. The remote desktop size string is split into
 * separate width and height values. After the member mappings run, a post-mapping step fills in
 * any group the server lacks from the file-level defaults in the RDCMan object that the caller
 * supplies through the resolution context. Members that are not listed are ignored.
 */
using AutoMapper;
using Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan;

namespace Mappings;

internal sealed class ServerMappingProfile : Profile
{
    public ServerMappingProfile()
    {
        // Null-safe member expressions give a default value when a nested group is missing. The
        // AfterMap step later replaces those defaults with file-level values.
        CreateMap<Server, ConnectionSettings2>()
            .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Properties.Name))
            .ForMember(dest => dest.DisplayName,
                opt => opt.MapFrom(src => src.Properties.DisplayName))
            .ForMember(dest => dest.UserName,
                opt => opt.MapFrom(src => src.LogonCredentials.UserName))
            .ForMember(dest => dest.Password,
                opt => opt.MapFrom(src => src.LogonCredentials.Password))
            .ForMember(dest => dest.Port,
                opt => opt.MapFrom(src => src.ConnectionSettings.Port))
            .ForMember(dest => dest.Width,
                opt => opt.MapFrom(
                    src => GetWidthFrom(src)
                ))
            .ForMember(dest => dest.Height,
                opt => opt.MapFrom(
                    src => GetHeightFrom(src)))
            .ForMember(dest => dest.ColorDepth,
                opt => opt.MapFrom(src => src.RemoteDesktop.ColorDepth))
            .ForMember(dest => dest.SameSizeAsClientArea,
                opt => opt.MapFrom(src => src.RemoteDesktop.SameSizeAsClientArea))
            .ForMember(dest => dest.RedirectClipboard,
                opt => opt.MapFrom(src => src.LocalResources.RedirectClipboard))
            .ForMember(dest => dest.RedirectDrives,
                opt => opt.MapFrom(src => src.LocalResources.RedirectDrives))
            .ForMember(dest => dest.RedirectPrinters,
                opt => opt.MapFrom(src => src.LocalResources.RedirectPrinters))
            .ForMember(dest => dest.RedirectSmartCards,
                opt => opt.MapFrom(src => src.LocalResources.RedirectSmartCards))
            .ForMember(dest => dest.RedirectDrives,
                opt => opt.MapFrom(src => src.LocalResources.RedirectDrives))
            .ForMember(dest => dest.AudioRedirection,
                opt => opt.MapFrom(src => src.LocalResources.AudioRedirection))
            .ForMember(dest => dest.AudioCaptureRedirection,
                opt => opt.MapFrom(src => src.LocalResources.AudioCaptureRedirection))
            .ForMember(dest => dest.ConnectToConsole,
                opt => opt.MapFrom(src => src.ConnectionSettings.ConnectToConsole))
            .AfterMap((src, dest, ctx) => ValidateMissingValues(src, dest, ctx))
            .ForAllOtherMembers(opt => opt.Ignore());
    }

    /// <summary>
    /// Takes the text before the first 'x' in a size such as "1024 x 768", giving "1024" once
    /// trailing spaces are trimmed. It returns an empty string when there is no remote desktop
    /// group or no size.
    /// </summary>
    private string GetWidthFrom(Server currentRDCManConnection)
    {
        if (currentRDCManConnection.RemoteDesktop == null)
        {
            return string.Empty;
        }

        return currentRDCManConnection.RemoteDesktop.Size?.Split('x')[0].TrimEnd(' ') ?? string.Empty;
    }

    private string GetHeightFrom(Server currentRDCManConnection)
    {
        if (currentRDCManConnection.RemoteDesktop == null)
        {
            return string.Empty;
        }

        // A size with no 'x', such as "1024", yields a single part, so the height is empty while
        // the width is "1024".
        var parts = currentRDCManConnection.RemoteDesktop.Size?.Split('x');
        return parts != null && parts.Length > 1 ? parts[1].TrimStart(' ') : string.Empty;
    }

    /// <summary>
    /// Runs after every member mapping, so the values it assigns overwrite the values those
    /// mappings produced.
    /// </summary>
    private void ValidateMissingValues(Server currentRDCManConnection, ConnectionSettings2 dest,
        ResolutionContext context)
    {
        // The mapping call must place the RDCMan object in the context items under this key.
        // Without it, the lookup fails before any fallback is applied.
        var rDCMan = (RDCMan)context.Items[StringResources.ReadString(2762)];
        //If local resources aren't directly associated to the connection, default back to the file
        if (currentRDCManConnection.LocalResources == null)
        {
            // Both file-level groups may be absent. In that case every fallback field becomes
            // null.
            var fileLevelLocalResources = rDCMan.File?.LocalResources;
            var fileLevelConnectionSettings = rDCMan.File?.ConnectionSettings;
            
            dest.RedirectClipboard = fileLevelLocalResources?.RedirectClipboard;
            dest.RedirectDrives = fileLevelLocalResources?.RedirectDrives;
            dest.RedirectPrinters = fileLevelLocalResources?.RedirectPrinters;
            dest.RedirectSmartCards = fileLevelLocalResources?.RedirectSmartCards;
            dest.AudioRedirection = fileLevelLocalResources?.AudioRedirection;
            dest.AudioCaptureRedirection = fileLevelLocalResources?.AudioCaptureRedirection;
            // The console flag is taken from the file whenever the server has no local resources
            // group, even if the server has its own connection settings.
            dest.ConnectToConsole = fileLevelConnectionSettings?.ConnectToConsole;
        }

        //If the remote desktop object isn't directly associated to the connection, default back to the file
        if (currentRDCManConnection.RemoteDesktop == null)
        {
            var fileLevelRemoteDesktop = rDCMan.File?.RemoteDesktop;
            // Uses the same split as GetWidthFrom and GetHeightFrom. However, a missing file-level
            // size gives null here rather than an empty string.
            dest.Width = fileLevelRemoteDesktop?.Size?.Split('x')[0].TrimEnd(' ');
            var fileSize = fileLevelRemoteDesktop?.Size?.Split('x');
            dest.Height = fileSize?.Length > 1 ? fileSize[1].TrimStart(' ') : null;
            dest.SameSizeAsClientArea = fileLevelRemoteDesktop?.SameSizeAsClientArea;
            dest.ColorDepth = fileLevelRemoteDesktop?.ColorDepth;
        }

        //If port is empty, use the default port from settings
        if (string.IsNullOrWhiteSpace(dest.Port))
        {
            // Only a null file-level port falls through to the resource default. A whitespace
            // file-level port is still used as it is.
            dest.Port = rDCMan.File?.ConnectionSettings?.Port ?? StringResources.ReadString(2481);
        }
    }
}
