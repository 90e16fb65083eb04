/*
 * Converts a strongly-typed RDCMan .rdg Server into an RdcManConnection with AutoMapper. The
 * constructor registers member mappings that copy values from the server's own sections. An
 * after-map step then fills values from the file-level settings wherever the server lacks a
 * LocalResources or RemoteDesktop section, and supplies a port when none is set. That step reads
 * the whole RDCMan document from the mapping context items, so callers must pass it under the
 * "RDCMan" key.
 */
namespace Dratanor.ConnectionManager.ExternalStorage.Converters
{
    using AutoMapper;
    using Dratanor.ConnectionManager.ExternalStorage.Models;
    using Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan;

    /// <summary>
    /// Profile to convert RDCMan strongly-typed .rdg Servers to RdcManConnection
    /// </summary>
    internal sealed class RdcManConnectionProfile : Profile
    {
        /// <summary>
        /// constructor for the profile that ignores unmapped members and provides a way to pass in a parameter
        /// </summary>
        public RdcManConnectionProfile()
        {
            // Width and Height both come from the single Size string, split in two. Any
            // destination member not listed here is left unmapped by ForAllOtherMembers.
            CreateMap<Server, RdcManConnection>()
                .ForMember(u => u.Name, c => c.MapFrom(d => d.Properties.Name))
                .ForMember(u => u.DisplayName, c => c.MapFrom(d => d.Properties.DisplayName))
                .ForMember(u => u.UserName, c => c.MapFrom(d => d.LogonCredentials.UserName))
                .ForMember(u => u.Password, c => c.MapFrom(d => d.LogonCredentials.Password))
                .ForMember(u => u.Port, c => c.MapFrom(d => d.ConnectionSettings.Port))
                .ForMember(u => u.Width, c => c.MapFrom(d => GetWidth(d)))
                .ForMember(u => u.Height, c => c.MapFrom(d => GetHeight(d)))
                .ForMember(u => u.ColorDepth, c => c.MapFrom(d => d.RemoteDesktop.ColorDepth))
                .ForMember(u => u.SameSizeAsClientArea, c => c.MapFrom(d => d.RemoteDesktop.SameSizeAsClientArea))
                .ForMember(u => u.RedirectClipboard, c => c.MapFrom(d => d.LocalResources.RedirectClipboard))
                .ForMember(u => u.RedirectDrives, c => c.MapFrom(d => d.LocalResources.RedirectDrives))
                .ForMember(u => u.RedirectPrinters, c => c.MapFrom(d => d.LocalResources.RedirectPrinters))
                .ForMember(u => u.RedirectSmartCards, c => c.MapFrom(d => d.LocalResources.RedirectSmartCards))
                .ForMember(u => u.RedirectDrives, c => c.MapFrom(d => d.LocalResources.RedirectDrives))
                .ForMember(u => u.AudioRedirection, c => c.MapFrom(d => d.LocalResources.AudioRedirection))
                .ForMember(u => u.AudioCaptureRedirection, c => c.MapFrom(d => d.LocalResources.AudioCaptureRedirection))
                .ForMember(u => u.ConnectToConsole, c => c.MapFrom(d => d.ConnectionSettings.ConnectToConsole))
                .AfterMap((s, r, c) => SetPropertiesFromTemplates(s, r, c))
                .ForAllOtherMembers(d => d.Ignore());
        }

        /// <summary>
        /// returns the width from the RemoteDesktop property
        /// </summary>
        private string GetWidth(Server server)
        {
            // A server without a RemoteDesktop section gets an empty width here, which the
            // after-map step later replaces with the file-level size.
            if (server.RemoteDesktop == null)
            {
                return string.Empty;
            }

            // Takes the text before the first 'x'. A Size of "1024 x 768" splits into "1024 " and
            // " 768", giving "1024". A null Size gives an empty string.
            return server.RemoteDesktop.Size?.Split('x')[0].TrimEnd(' ') ?? string.Empty;
        }

        /// <summary>
        /// returns the height from the RemoteDesktop property
        /// </summary>
        private string GetHeight(Server server)
        {
            if (server.RemoteDesktop == null)
            {
                return string.Empty;
            }

            var parts = server.RemoteDesktop.Size?.Split('x');
            // A Size with no 'x' has only one part, so the height falls back to an empty string.
            // For "1024 x 768" this returns "768".
            return parts != null && parts.Length > 1 ? parts[1].TrimStart(' ') : string.Empty;
        }

        /// <summary>
        /// sets the properties from the template that are not set on the server
        /// </summary>
        private void SetPropertiesFromTemplates(Server server, RdcManConnection connection, ResolutionContext c)
        {
            // The RDCMan document passed in the mapping context supplies the file-level defaults
            // used below.
            var rdgSettings = (RDCMan)c.Items["RDCMan"];
            // This runs after the member mappings, so these assignments overwrite what was mapped.
            // ConnectToConsole is also taken from the file here, even when the server has its own
            // ConnectionSettings.
            if (server.LocalResources == null)
            {
                var resources = rdgSettings.File?.LocalResources;
                var settings = rdgSettings.File?.ConnectionSettings;

                connection.RedirectClipboard = resources?.RedirectClipboard;
                connection.RedirectDrives = resources?.RedirectDrives;
                connection.RedirectPrinters = resources?.RedirectPrinters;
                connection.RedirectSmartCards = resources?.RedirectSmartCards;
                connection.AudioRedirection = resources?.AudioRedirection;
                connection.AudioCaptureRedirection = resources?.AudioCaptureRedirection;
                connection.ConnectToConsole = settings?.ConnectToConsole;
            }

            // Applies the same "W x H" split as GetWidth and GetHeight to the file-level
            // RemoteDesktop size.
            if (server.RemoteDesktop == null)
            {
                var desktop = rdgSettings.File?.RemoteDesktop;
                connection.Width = desktop?.Size?.Split('x')[0].TrimEnd(' ');
                connection.Height = desktop?.Size?.Split('x')[1].TrimStart(' ');
                connection.SameSizeAsClientArea = desktop?.SameSizeAsClientArea;
                connection.ColorDepth = desktop?.ColorDepth;
            }

            // set the port if it's blank
            if (string.IsNullOrWhiteSpace(connection.Port))
            {
                // The file-level port is preferred. If the file has none, the standard RDP port
                // 3389 is used.
                connection.Port = rdgSettings.File?.ConnectionSettings?.Port ?? "3389";
            }
        }
    }
}
