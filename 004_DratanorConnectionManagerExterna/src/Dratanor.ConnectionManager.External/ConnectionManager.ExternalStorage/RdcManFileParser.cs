/*
 * Turns an RDCMan XML document into a list of RdcManConnection objects, which Read then hands out
 * one at a time. Open deserializes the document and maps the top-level servers first. It then
 * walks nested groups depth-first, filling each group's or server's missing logon credentials,
 * remote desktop and local resource settings from its parent. Every mapping receives the
 * deserialized document through the mapping items. Read needs Open to have run first, because the
 * enumerator is created there. Each Open replaces the list and the enumerator.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using AutoMapper;

using Dratanor.ConnectionManager.Common.Application.Logger;
using Dratanor.ConnectionManager.Configuration.ConnectionConfigurations;
using Dratanor.ConnectionManager.ExternalStorage.Models.RdcMan;

using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.ExternalStorage
{
    internal sealed class RdcManFileParser : IConnectionsFileParser<RdcManConnection>
    {
        private readonly IMapper mapper;
        private ILogger<RdcManFileParser> log;

        private List<RdcManConnection> rdcManConnections;
        private IEnumerator<RdcManConnection> enumerator;
        private List<Server> servers;

        public RdcManFileParser(ILogger<RdcManFileParser> log, IMapper mapper)
        {
            this.mapper = mapper;
            this.log = log;
        }

        public  void Open(TextReader textReader)
        {
            rdcManConnections = new List<RdcManConnection>();
            var serializer = new XmlSerializer(typeof(RDCMan));

            servers = new List<Server>();
            // The empty group acts as root parent, so top-level servers and groups can only
            // inherit its null settings.
            Group grp = new Group();

            var rdcMan = (RDCMan)serializer.Deserialize(textReader);

            // A missing file or server list yields no connections here, and top-level servers come
            // before any grouped server in the output order.
            foreach (Server server in rdcMan?.File?.Servers ?? Enumerable.Empty<Server>())
            {
                // The deserialized document is placed in the mapping items under
                // ConfigKeys.RdcFileVersion, so the mapping can read it.
                RdcManConnection connection = mapper.Map<RdcManConnection>(SetServerProperties(server, grp, rdcMan), opt => opt.Items[ConfigKeys.RdcFileVersion] = rdcMan);
                rdcManConnections.Add(connection);
            }

            GetAllGroupsAndSecrets(rdcMan?.File?.Groups, grp, rdcMan);

            foreach (Server server in servers)
            {
                RdcManConnection connection = mapper.Map<RdcManConnection>(server, opt => opt.Items[ConfigKeys.RdcFileVersion] = rdcMan);
                rdcManConnections.Add(connection);
            }
            this.enumerator = rdcManConnections.GetEnumerator();
        }

        /// <summary>
        /// Inheritance works by mutating the deserialized groups in place. A child therefore sees
        /// settings its parent already inherited. For example, root-level credentials reach a
        /// grandchild that defines none. A group's own servers are collected before those of its
        /// subgroups.
        /// </summary>
        private void GetAllGroupsAndSecrets(List<Group> inputGroups, Group parent, RDCMan rdcMan)
        {
            foreach (Group group in inputGroups ?? Enumerable.Empty<Group>())
            {
                if (group.LogonCredentials == null)
                {
                    group.LogonCredentials = parent.LogonCredentials;
                }

                if (group.RemoteDesktop == null)
                {
                    group.RemoteDesktop = parent.RemoteDesktop;
                }

                if (group.LocalResources == null)
                {
                    group.LocalResources = parent.LocalResources;
                }
                // A null Servers list is treated as empty.
                List<Server> copyOfServers = group.Servers?.ToList() ?? new List<Server>();
                foreach (var item in copyOfServers)
                {
                    servers.Add(SetServerProperties(item, group, rdcMan));
                }
                
                if (group?.Groups?.Count > 0)
                {
                    GetAllGroupsAndSecrets(group.Groups, group, rdcMan);
                }
            }
        }

        private Server SetServerProperties(Server server, Group group, RDCMan rdcFile)
        {
            // Missing credentials come from the group. Credentials with a blank user name but a
            // profile name are filled from the first CredentialsProfile with the same profile
            // name. If no profile matches, the user name and password both become null.
            if (server.LogonCredentials == null)
            {
                server.LogonCredentials = group?.LogonCredentials;
            }
            else if (string.IsNullOrWhiteSpace(server.LogonCredentials?.UserName))
            {
                if (!string.IsNullOrWhiteSpace(server.LogonCredentials?.ProfileName?.Text))
                {
                    var cred = rdcFile.File?.CredentialsProfiles?.CredentialsProfile
                        ?.Where(cr => cr?.ProfileName?.Text == server.LogonCredentials?.ProfileName?.Text)?.FirstOrDefault();
                    server.LogonCredentials.UserName = cred?.UserName;
                    server.LogonCredentials.Password = cred?.Password;
                }
            }

            if (server.RemoteDesktop == null)
            {
                server.RemoteDesktop = group.RemoteDesktop;
            }

            if (server.LocalResources == null)
            {
                server.LocalResources = group.LocalResources;
            }

            return server;
        }

        /// <inheritdoc />
        public bool Read(out RdcManConnection connection)
        {
            bool hasData = true;
            // Returns false with a null connection once the list is exhausted. Calling it before
            // Open throws, because the enumerator is still null.
            if (enumerator.MoveNext())
            {
                connection = (RdcManConnection)enumerator.Current;
            }
            else
            {
                connection = null;
                hasData = false;
            }
            return hasData;
        }
    }
}
