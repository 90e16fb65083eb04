/*
 * Abstract base for every kind of secret. Type is fixed by the constructor argument and has a
 * private setter. IsBulkOpen is true only while a BulkOpenContext is attached. IsLocal reports
 * true for Rdp or Ssh unless a subclass overrides it.
 */
using Dratanor.ConnectionManager.Common.Constants;
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.Common.Models
{
    public abstract class Secret : SecretRepositoryEntity
    {
        public Secret(SecretType secretType)
        {
            Type = secretType;
        }

        public SecretType Type { get; private set; }
        public bool IsBulkOpen => BulkOpenContext != null;
        public BulkOpenContext BulkOpenContext { get; set; }

        public List<SecretLauncher> Launchers { get; set; }
        public SecretLauncher SelectedLauncher { get; set; }
        public string ComputerName { get; set; }

        public virtual bool IsLocal()
        {
            return Type == SecretType.Rdp || Type == SecretType.Ssh;
        }
    }
}
