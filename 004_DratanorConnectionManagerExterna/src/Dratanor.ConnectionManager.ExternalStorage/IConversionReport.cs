/*
 * Declares a conversion report holding raw rows plus per-row maps of valid, invalid and defaulted
 * entries.
 */
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.ExternalStorage;

 public interface IConversionReport
{
    List<string[]> Rows { get; set; }
    Dictionary<int, int> ValidRows { get; set; }
    Dictionary<int, List<string>> InvalidRows { get; set; }
    Dictionary<int, List<string>> DefaultsApplied { get; set; }
}
