/*
 * Holds a computer name and port; Equals compares computer names only and ignores Port.
 */
using System;

namespace Dratanor.ConnectionManager.Common.Models;

public class Host : IEquatable<Host>
{
    public string ComputerName { get; set; }
    public string Port { get; set; }

    public bool Equals(Host other)
    {
        return other != null && this.ComputerName == other.ComputerName;
    }
}
