/*
 * Extends SecretViewModel with Secret Server state: whether a check-out can be extended, the
 * fetched SecretData, and its own check-in flag. The two flags raise PropertyChanged on every set,
 * so bound controls refresh. SecretData raises no notification.
 */
namespace Dratanor.ConnectionManager.Core.ViewModels.Navigation
{
    using Common.Constants;
    using Dratanor.ConnectionManager.SecretServer.Constants;
    using Dratanor.ConnectionManager.SecretServer.Models;

    public class SecretServerSecretViewModel : SecretViewModel
    {
        #region Private Fields

        private bool isCheckInAvailable;
        
        private bool extendCheckOutAvailable;

        private SecretData secretData;

        #endregion Private Fields

        public SecretServerSecretViewModel()
        {
            // A new instance starts with no secret access error recorded.
            AccessSecretError = AccessSecretError.None;
        }

        #region Properties

        public bool ExtendCheckOutAvailable
        {
            get
            {
                return extendCheckOutAvailable;
            }

            set
            {
                this.extendCheckOutAvailable = value;
                this.RaisePropertyChanged("ExtendCheckOutAvailable");
            }
        }

        public SecretData SecretData
        {
            get
            {
                return secretData;
            }

            set
            {
                // Raises no PropertyChanged, so views bound to SecretData do not refresh when it
                // is replaced.
                secretData = value;
            }
        }

        /// <summary>
        /// Reports only the value last set here through isCheckInAvailable. The Type setter in
        /// SecretViewModel still raises a change for this property without altering it.
        /// </summary>
        public override bool IsCheckInEnabled
        {
            get
            {
                return isCheckInAvailable;
            }

            set
            {
                this.isCheckInAvailable = value;
                this.RaisePropertyChanged("IsCheckInEnabled");
            }
        }

        #endregion
    }
}
