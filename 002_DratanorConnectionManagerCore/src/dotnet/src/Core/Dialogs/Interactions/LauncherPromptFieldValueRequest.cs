#nullable enable

using System.Collections.Generic;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// CategorizedValues has an internal setter, so only this assembly can fill it. All other
    /// members have public setters. DefaultSite is nullable, and SupportDefaultSite defaults to
    /// false.
    /// </summary>
    public class LauncherPromptFieldValueRequest
    {
        // FieldName in view
        public string? FieldName { get; set; }

        // Multi value field flag
        public bool IsMultiValueField { get; set; }

        // List of values, when IsMultiValueField is true
        public string[]? Values { get; set; }

        // Default text value to identify the computer field
        public string? DefaultComputer { get; set; }

        // List of computers and linked AD sites
        public CategorizedValue[]? CategorizedValues { get; internal set; }

        // List of AD sites that must be used
        public IEnumerable<AdSite>? ADSites { get; set; }

        // Default ad site to use, when there is categorized domain controllers
        public int? DefaultSite { get; set; }

        // AD site field must be displayed
        public bool SupportDefaultSite { get; set; }
    }
}
