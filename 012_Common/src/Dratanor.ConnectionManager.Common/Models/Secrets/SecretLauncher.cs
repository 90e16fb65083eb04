/*
 * Plain data describing one way to open a secret: its type, id and display name, plus
 * recording-indicator and session-connector flags. It also carries prompt-field details: the field
 * name, whether several values are allowed, the plain or categorized allowed values, and the AD
 * sites.
 */
using Dratanor.ConnectionManager.Common.Constants;
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.Common.Models
{
    public class SecretLauncher
    {
        public SecretLauncher()
        {
        }

        public SecretType Type { get; set; }
        public string Id { get; set; }
        public bool IsPromptField { get; set; }
        public bool IsMultivaluePromptField { get; set; }
        public string[] PromptFieldSupportedValues { get; set; }
        public string PromptFieldName { get; set; }
        public bool ShowRecordingIndicator { get; set; }
        public string Name { get; set; }
        public CategorizedValue[] PromptFieldCategorizedValues { get; set; }
        public IEnumerable<AdSite> ADSites { get; set; }
        public bool IsSessionConnector { get; set; }
    }
}
