/*
 * Wraps a single yes/no answer that a dialog returns when it finishes.
 */
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// Generic bool dialog response.
    /// </summary>
    public class BoolDialogResponse
    {
        #region Constructor

        /// <summary>
        /// Leaves Response at its default of false.
        /// </summary>
        public BoolDialogResponse()
        {
        }
        public BoolDialogResponse(bool response)
        {
            Response = response;
        }

        #endregion

        #region Public Properties

        public bool Response { get; set; }

        #endregion
    }
}
