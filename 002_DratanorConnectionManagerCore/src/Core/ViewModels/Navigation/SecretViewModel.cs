/*
 * Carries one secret in navigation: the Secret model, its SecretType, and strings for the
 * connection source and type. Only the Type setter notifies bindings, and it raises a change for
 * IsCheckInEnabled rather than for Type. Secret, ConnectionSource and ConnectionType change
 * silently.
 */
namespace Dratanor.ConnectionManager.Core.ViewModels.Navigation
{
    using Common.Models;
    using Common.Constants;

    public class SecretViewModel : RepositoryEntityViewModel
    {
        #region Private Fields

        private SecretType type;

        private Secret secret;

        private string connectionSource;

        private string connectionType;

        #endregion Private Fields

        public SecretViewModel()
        {
        }

        public Secret Secret
        {
            get
            {
                return secret;
            }

            set
            {
                secret = value;
            }
        }

        /// <summary>
        /// The new modifier hides the base Type, so code holding this object as a
        /// RepositoryEntityViewModel reads and writes the base member instead.
        /// </summary>
        public new SecretType Type
        {
            get
            {
                return type;
            }

            set
            {
                type = value;
                // Views bound to Type itself are not told of the change; only IsCheckInEnabled is
                // read again.
                this.RaisePropertyChanged(nameof(IsCheckInEnabled));
            }
        }

        public string ConnectionSource
        {
            get
            {
                return connectionSource;
            }

            set
            {
                connectionSource = value;
            }
        }

        public string ConnectionType
        {
            get
            {
                return connectionType;
            }

            set
            {
                connectionType = value;
            }
        }
    }
}
