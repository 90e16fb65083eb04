/*
 * Abstract base for tab view models. The constructor builds each command, and each command is
 * bound to a virtual action and, for most commands, a virtual can-execute hook. By default the
 * actions do nothing and the hooks return false, so those commands stay disabled until a derived
 * class overrides them. The Selected, IsInFullScreen and IsInWaitState setters store the value,
 * raise change notification, then call UpdateTabCommands so bound views re-query which commands
 * are enabled.
 */
using System.Diagnostics.CodeAnalysis;
using Dratanor.ConnectionManager.Common.Models.Groups;
using Dratanor.ConnectionManager.Core.Constants;
using MvvmCross.Commands;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    [SuppressMessage("Design", "CA1056:URI-like properties should not be strings", Justification = "WindowId is not format URI")]
    public abstract class TabViewModelBase<TRequest> : ViewModelBase<TRequest>, ITabViewModel
        where TRequest : class
    {
        private bool isSelected;
        private bool isInFullScreen;
        private bool isInWaitState;
        /// <summary>
        /// Defaults to "MainWindow" until someone assigns it.
        /// </summary>
        public string WindowId { get; set; } = "MainWindow";

        public TabViewModelBase()
        {
            // Binding the virtual methods here means a derived class's overrides supply both the
            // action and the can-execute check.
            CloseCommand = new MvxCommand(CloseAction, CanClose);
            // SetWaitStateCommand and FullScreenModeExitedCommand get no can-execute predicate.
            SetWaitStateCommand = new MvxCommand<bool>(SetWaitStateAction);
            ReconnectCommand = new MvxCommand(ReconnectAction, CanReconnect);
            ToggleFullScreenCommand = new MvxCommand<int>(ToggleFullScreenAction, CanToggleFullScreen);
            EnterFullScreenModeCommand = new MvxCommand(EnterFullScreenAction, CanEnterFullScreen);
            ExitFullScreenModeCommand = new MvxCommand(ExitFullScreenAction, CanExitFullScreen);
            FullScreenModeExitedCommand = new MvxCommand(FullScreenExitedAction);
        }

        public SecretGroup? Group { get; set; }

        /// <summary>
        /// Null means the tab shows no image unless a derived class supplies one.
        /// SharedSecretsViewModel, for example, returns TabModelImage.SharedSecrets.
        /// </summary>
        public virtual TabModelImage? Image => null;

        /// <summary>
        /// Defaults to the runtime type name, so a SharedSecretsViewModel tab gets the tag
        /// "SharedSecretsViewModel".
        /// </summary>
        public virtual string Tag => GetType().Name;

        public virtual string Text
        {
            get => Title;
            // Assignments are ignored, so Text always reflects Title unless overridden.
            set { /* do nothing */ }
        }

        public virtual TabModelColor Color => TabModelColor.ContextTabColor;

        public IMvxCommand CloseCommand { get; protected set; }

        public IMvxCommand ReconnectCommand { get; protected set; }

        public IMvxCommand<int> ToggleFullScreenCommand { get; protected set; }

        public IMvxCommand EnterFullScreenModeCommand { get; protected set; }

        public IMvxCommand ExitFullScreenModeCommand { get; protected set; }

        public IMvxCommand FullScreenModeExitedCommand { get; protected set; }

        public IMvxCommand SetWaitStateCommand { get; protected set; }

        public bool Selected
        {
            get => isSelected;

            set
            {
                // WillSelect runs before isSelected changes and only when selecting. Setting false
                // does not call WillDeselect here.
                if (value)
                {
                    WillSelect();
                }

                isSelected = value;
                RaisePropertyChanged(() => Selected);
                UpdateTabCommands();
            }
        }

        public bool IsInFullScreen
        {
            get => isInFullScreen;

            set
            {
                isInFullScreen = value;
                RaisePropertyChanged(() => IsInFullScreen);
                UpdateTabCommands();
            }
        }

        public bool IsInWaitState
        {
            get => isInWaitState;

            set
            {
                isInWaitState = value;
                RaisePropertyChanged(() => IsInWaitState);
                UpdateTabCommands();
            }
        }

        /// <summary>
        /// Public and not wired to CloseCommand, which calls CloseAction instead.
        /// </summary>
        public virtual void Close()
        {
            //do nothing
        }

        protected virtual void CloseAction()
        {
            //do nothing
        }

        protected virtual bool CanClose()
        {
            // Returning false keeps CloseCommand disabled until a derived tab overrides this.
            return false;
        }

        protected virtual void WillSelect()
        {
            //do nothing
        }

        public virtual void WillDeselect()
        {
            //do nothing
        }

        /// <summary>
        /// Re-queries only four commands. ToggleFullScreenCommand is not refreshed here.
        /// </summary>
        protected virtual void UpdateTabCommands()
        {
            EnterFullScreenModeCommand.RaiseCanExecuteChanged();
            ExitFullScreenModeCommand.RaiseCanExecuteChanged();
            ReconnectCommand.RaiseCanExecuteChanged();
            CloseCommand.RaiseCanExecuteChanged();
        }

        protected virtual void SetWaitStateAction(bool waitState)
        {
            //do nothing
        }

        protected virtual bool CanReconnect()
        {
            return false;
        }

        protected virtual void ReconnectAction()
        {
            //do nothing
        }

        /// <summary>
        /// type is the int parameter passed to ToggleFullScreenCommand. The default rejects every
        /// value.
        /// </summary>
        protected virtual bool CanToggleFullScreen(int type)
        {
            return false;
        }

        protected virtual void ToggleFullScreenAction(int type)
        {
            //do nothing
        }

        protected virtual bool CanEnterFullScreen()
        {
            return false;
        }

        protected virtual void EnterFullScreenAction()
        {
            //do nothing
        }

        protected virtual void ExitFullScreenAction()
        {
            //do nothing
        }

        protected virtual bool CanExitFullScreen()
        {
            return false;
        }

        protected virtual void FullScreenExitedAction()
        {
            //do nothing
        }
    }
}
