/*
 * Lets a user type commands once and send them to a group of SSH sessions through a
 * SshGroupViewModel. Text from the command box goes to the view model's ExecuteCommandsCommand as
 * an array of lines, and the control-key buttons send a key and letter pair to its
 * SendConsoleKeyCommand, both through ViewToModelCommand wrappers bound to this view. A
 * placeholder block beside the box shows one prompt per line and is rebuilt on every text change.
 * The view also remembers its window when detached, so keyboard focus can go back to it later, and
 * raises OnTitleChanhed when the user renames the group.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MvvmCross.Platforms.Wpf.Views;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.Wpf.Attributes;
using Dratanor.ConnectionManager.Wpf.Interactions;
using Dratanor.ConnectionManager.Wpf.Models;

namespace Dratanor.ConnectionManager.Wpf.Views.Sessions
{
    [TabPresentation(ShowInMainWindow = true, TabControl = "AppTabs", OpenNewTab = false)]
    public partial class SshGroupView : MvxWpfView, IMvxSessionView
    {
        /// <summary>
        /// Marker shown at the start of each command line; UpdatePrompt repeats it once per line.
        /// </summary>
        private const string prompt = "#>";
        private ViewToModelCommand<SshGroupView, SshGroupViewModel, string[]> sendToAllCommand;
        private ViewToModelCommand<SshGroupView, SshGroupViewModel, (ConsoleKey key, string text)> sendToAllConsoleKey;
        private Window previousParentWindow;
        public EventHandler<string> OnTitleChanhed;

        public SshGroupView()
        {
            InitializeComponent();
            // Each wrapper picks its view model command through the lambda, so the view never
            // holds the command directly.
            sendToAllCommand = new ViewToModelCommand<SshGroupView, SshGroupViewModel, string[]>(
                    this,
                    viewModel => viewModel.ExecuteCommandsCommand);
            sendToAllConsoleKey = new ViewToModelCommand<SshGroupView, SshGroupViewModel, (ConsoleKey key, string text)>(
                    this,
                    viewModel => viewModel.SendConsoleKeyCommand);
        }

        public void DetachSessionControl()
        {
            // Stores the hosting window before the control is moved, so FocusSessionControl knows
            // where to send focus.
            this.previousParentWindow = Window.GetWindow(this);
        }
        public void FocusSessionControl()
        {
            if (previousParentWindow != null)
            {
                Keyboard.Focus(previousParentWindow);
                // Cleared after use, so focus is restored only once per detach.
                previousParentWindow = null;
            }
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(this.tbCommands.Text))
            {
                SendComand();
            }
        }


        private void tbCommands_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter adds a line break instead of sending; it is always appended at the end of
            // the text, wherever the caret was.
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                &&  Keyboard.IsKeyDown(Key.Return))
            {
                this.tbCommands.Text =  this.tbCommands.Text+"\r\n";
                this.tbCommands.CaretIndex = this.tbCommands.Text.Length;
                e.Handled = true;
                return;
            }
            // Plain Enter sends non-blank text, and is marked handled even when the text is blank
            // so that no empty line gets inserted.
            if (Keyboard.IsKeyDown(Key.Return))
            {
                if (!string.IsNullOrWhiteSpace(this.tbCommands.Text))
                {
                    SendComand();
                    e.Handled = true;
                    return;
                }
                else {                    
                    e.Handled = true;
                    return;
                }                
            }
        }

        private void UpdatePrompt() {
            this.tbPlaceholder.Text = prompt;
            foreach (var s0 in new string[] {"\r\n"})
            {
                // The outer loop runs once; for example, "ls\r\npwd" splits into 2 pieces, so one
                // "\r\n#>" is appended and two prompts show.
                var sCount = tbCommands.Text.Split(new string[] { "\r\n" }, StringSplitOptions.None).Count();
                
                if (sCount > 1) {
                    for (int i = 0; i < sCount-1; i++)
                    {
                        this.tbPlaceholder.Text = this.tbPlaceholder.Text +"\r\n#>";
                    }
                }
            }
        }
        private void SendComand()
        {
            // Splitting on '\r' alone keeps the '\n' at the start of later lines, so "ls\r\npwd"
            // is sent as ["ls", "\npwd"].
            sendToAllCommand.Execute(tbCommands.Text.Split('\r'));
            this.tbCommands.Text = string.Empty;
            this.tbCommands.CaretIndex = 0;
            this.tbCommands.ScrollToHome();
            // The emptied box needs only the single starting prompt.
            this.tbPlaceholder.Text = prompt;
        }

        private void rbActiveSessions_Click(object sender, RoutedEventArgs e)
        {
            // These two radio buttons are kept mutually exclusive by hand, and the click is marked
            // handled.
            this.rbActiveSessions.IsChecked = true;
            this.rbShortImage.IsChecked = false;
            e.Handled = true;
        }

        private void rbShortImage_Click(object sender, RoutedEventArgs e)
        {
            this.rbActiveSessions.IsChecked = false;
            this.rbShortImage.IsChecked = true;
            e.Handled = true;
        }

        private void tbCommands_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdatePrompt();
        }

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            // Passes the name box text to subscribers, who apply the new title.
            OnTitleChanhed(this, this.tbName.Text);
        }

        private void tbName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rename is enabled only when the name is non-blank and differs from the view model's
            // current Text.
            if (this.tbName.Text == (this.DataContext as SshGroupViewModel).Text || string.IsNullOrWhiteSpace(this.tbName.Text))
            {
                this.btnRename.IsEnabled = false;
                return;
            }
            this.btnRename.IsEnabled = true;
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears the box without sending; the resulting TextChanged resets the prompt column.
            this.tbCommands.Text = string.Empty;
            this.tbCommands.CaretIndex = 0;
            this.tbCommands.ScrollToHome();
        }

        private void btnCtrlC_Click(object sender, RoutedEventArgs e)
        {
            // Each control button sends the console key together with its letter as a tuple.
            sendToAllConsoleKey.Execute((ConsoleKey.C, "C"));
        }

        private void btnCtrlZ_Click(object sender, RoutedEventArgs e)
        {
            sendToAllConsoleKey.Execute((ConsoleKey.Z, "Z"));
        }

        private void btnCtrlD_Click(object sender, RoutedEventArgs e)
        {
            sendToAllConsoleKey.Execute((ConsoleKey.D, "D"));
        }

        private void btnCtrlL_Click(object sender, RoutedEventArgs e)
        {
            sendToAllConsoleKey.Execute((ConsoleKey.L, "L"));
        }

        /// <summary>
        /// Nothing is held by this view that needs releasing here.
        /// </summary>
        public void CleanResource()
        {
        }
    }
}
