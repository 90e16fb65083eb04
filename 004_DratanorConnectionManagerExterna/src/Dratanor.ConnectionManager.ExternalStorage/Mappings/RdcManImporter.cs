/*
 * Reads an RDCMan XML document, fills in each server's inherited settings, maps every server to
 * ConnectionSettings2 and hands the results out one at a time. Load must run before TryGetNext,
 * since it builds the list and the enumerator that TryGetNext advances. Servers declared directly
 * under File come first, then servers from groups, depth-first in document order, collected into
 * _flatServers by FlattenGroups.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using AutoMapper;
using Microsoft.Extensions.Logging;
using RDCMan = Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan;

namespace Mappings;

internal sealed class RdcManImporter : IRecordReader<ConnectionSettings2>
{
    private readonly IMapper _mapper;
    private readonly ILogger<RdcManImporter> _logger;
    private List<ConnectionSettings2>? _list;
    private IEnumerator<ConnectionSettings2>? _enumerator;
    private List<RDCMan.Server>? _flatServers;

    public RdcManImporter(ILogger<RdcManImporter> logger, IMapper mapper)
    {
        _mapper = mapper;
        this._logger = logger;
    }

    public void Load(TextReader textReader)
    {
        _list = new List<ConnectionSettings2>();
        var serializer = new XmlSerializer(typeof(RDCMan.RDCMan));

        _flatServers = new List<RDCMan.Server>();
        // A fresh group used as the parent for top-level servers and top-level groups, so they
        // inherit only what this new instance holds.
        var guaranteedParent = new RDCMan.Group();

        var rdcMan = (RDCMan.RDCMan)serializer.Deserialize(textReader);


        // Process Servers properties in File class first.
        foreach (var server in rdcMan.File?.Servers ?? new List<RDCMan.Server>())
        {
            var entityToMap = ResolveServer(server, guaranteedParent, rdcMan);
            var folder =
                _mapper.Map<ConnectionSettings2>(entityToMap,
                    opts => { opts.Items["rdcmanObject"] = rdcMan; });
            _list.Add(folder);
        }

        FlattenGroups(rdcMan?.File?.Groups, guaranteedParent, rdcMan);

        foreach (var server in _flatServers)
        {
            var srv = _mapper.Map<ConnectionSettings2>(server,
                opts => { opts.Items["rdcmanObject"] = rdcMan; });
            _list.Add(srv);
        }

        _enumerator = _list.GetEnumerator();
    }

    private void FlattenGroups(List<RDCMan.Group>? groups, RDCMan.Group? parentGroup,
        RDCMan.RDCMan rootNode)
    {
        foreach (var group in groups ?? new List<RDCMan.Group>())
        {
            {
                // A group takes its parent's settings only where its own are null, and is filled
                // before its children recurse, so settings cascade: if group A sets credentials
                // and B under A and C under B do not, C ends up with A's.
                group.LogonCredentials ??= parentGroup?.LogonCredentials;
                group.RemoteDesktop ??= parentGroup?.RemoteDesktop;
                group.LocalResources ??= parentGroup?.LocalResources;

                foreach (var server1 in group.Servers?.ToList() ?? new List<RDCMan.Server>())
                {
                    _flatServers.Add(ResolveServer(server1, group, rootNode));
                }

                if (group != null && group.Groups?.Count > 0)
                {
                    FlattenGroups(group.Groups, group, rootNode);
                }
            }
        }
    }

    private RDCMan.Server ResolveServer(RDCMan.Server server, RDCMan.Group? opParentGroup,
        RDCMan.RDCMan rdcManObject)
    {
        // Null credentials fall back to the parent's; credentials with a blank user name but a
        // profile name are filled from the matching profile, and if no profile matches, both
        // UserName and Password become null.
        if (server.LogonCredentials is null)
        {
            server.LogonCredentials = opParentGroup?.LogonCredentials;
        }
        else if (string.IsNullOrWhiteSpace(server.LogonCredentials?.UserName) &&
                 !string.IsNullOrWhiteSpace(server.LogonCredentials?.ProfileName?.Text))
        {
            var profile = rdcManObject.File?.CredentialsProfiles?.CredentialsProfile?.Where(c =>
                c?.ProfileName?.Text == server.LogonCredentials?.ProfileName?.Text).FirstOrDefault();

            server.LogonCredentials!.UserName = profile?.UserName;
            server.LogonCredentials!.Password = profile?.Password;
        }

        server.RemoteDesktop ??= opParentGroup?.RemoteDesktop;
        server.LocalResources ??= opParentGroup?.LocalResources;

        return server;
    }


    /// <summary>
    /// Returns false once every mapped entry has been returned.
    /// </summary>
    public bool TryGetNext(out ConnectionSettings2? result)
    {
        var value = true;
        if (_enumerator.MoveNext())
        {
            result = _enumerator.Current;
        }
        else
        {
            result = null;
            value = false;
        }

        return value;
    }
}
