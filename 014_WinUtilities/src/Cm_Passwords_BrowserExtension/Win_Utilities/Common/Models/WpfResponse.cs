/*
 * A typed response whose body carries a single error string.
 */
using System;

namespace Dratanor.ConnectionManager.WebPasswords.Common.Models
{
    public class WpfResponse
    {
        public string Type { get; set; }
        public WpfResponseBody Body { get; set; }
    }

    public class WpfResponseBody
    {
        public string Error { get; set; }
    }
}
