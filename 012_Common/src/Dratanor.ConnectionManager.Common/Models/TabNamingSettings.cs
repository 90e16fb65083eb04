/*
 * Two flags for tab titles; both are false unless set.
 */
namespace Dratanor.ConnectionManager.Common.Models
{
    public sealed class TabNamingSettings
    {
        public bool DisplayServerNameBeforeSecretName { get; set; }

        public bool ReplaceLocalSecretNameWithMapped { get; set; }
    }
}
