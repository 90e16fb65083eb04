/*
 * Holds the display state for one open session tab: creation time, secret and its name, text,
 * session id and a screenshot object. Each of these raises a property-changed notification when
 * set, so bound views refresh. The session it mirrors is referenced through SessionViewModel,
 * whose setter raises no notification. UpdateScreenshot copies that session's current screenshot
 * into this object's own ScreenShot. Tag returns the session id, so the tab is keyed by the same
 * string as SessionId.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;

namespace Dratanor.ConnectionManager.Core.ViewModels.Navigation
{
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class ActiveSessionViewModel : TabViewModelWithoutRequestBase
    {
        private DateTime _createdOn;
        private string _secretName;

        private string _text;
        private Secret _secret;
        private string _sessionId;
        private object _screenShot;
        /// <summary>
        /// Assigned without a notification; UpdateScreenshot reads it without a null check, so it
        /// must be set before that call.
        /// </summary>
        private ISessionViewModel _sessionViewModel;

        public ActiveSessionViewModel()
        {
        }

        public DateTime CreatedOn
        {
            get => _createdOn;
            set
            {
                _createdOn = value;
                RaisePropertyChanged(nameof(CreatedOn));
            }
        }

        public ISessionViewModel SessionViewModel
        {
            get => _sessionViewModel;
            set => _sessionViewModel = value;
        }

        /// <summary>
        /// Tag follows SessionId, but setting SessionId raises no change notice for Tag.
        /// </summary>
        public override string Tag => SessionId;
        
        public string SecretName
        {
            get => _secretName;
            set
            {
                _secretName = value;
                RaisePropertyChanged("SecretName");
            }
        }
        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }
        public Secret Secret
        {
            get => _secret;
            set
            {
                _secret = value;
                RaisePropertyChanged(nameof(Secret));
            }
        }
        public string SessionId
        {
            get => _sessionId;
            set
            {
                _sessionId = value;
                RaisePropertyChanged("SessionId");
            }
        }
        public object ScreenShot
        {
            get => _screenShot;
            set
            {
                _screenShot = value;
                RaisePropertyChanged("ScreenShot");
            }
        }
        public void UpdateScreenshot()
        {
            // A null screenshot from the session leaves the last copied image in place instead of
            // clearing it.
            if (SessionViewModel.ScreenShot != null)
            {
                ScreenShot = SessionViewModel.ScreenShot;
            }
        }
    }
}
