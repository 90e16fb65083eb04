/*
 * Describes one SSH port forward as three strings. Equals compares them as text, so "22" and "022"
 * are different ports, and its argument must be non-null.
 */
using System;

namespace Dratanor.ConnectionManager.Common.Models
{
    public class SshTunnel : IEquatable<SshTunnel>
    {

        public string LocalPort { get; set; }

        public string DestinationServer { get; set; }

        public string DestinationPort { get; set; }

        public bool Equals(SshTunnel other)
        {
            return this.LocalPort == other.LocalPort
                && this.DestinationServer == other.DestinationServer
                && this.DestinationPort == other.DestinationPort;
        }
    }
}
