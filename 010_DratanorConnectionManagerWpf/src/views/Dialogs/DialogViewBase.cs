/*
 * Base window for the application's dialogs. It adds an automation name dependency property, binds
 * CloseDialogCommand one-way from any view model implementing ICloseDialog, routes Alt+F4 to that
 * command, and has a left-button handler that lets the window be dragged.
 */
using System.Windows;
using System.Windows.Input;

using MvvmCross.Commands;
using MvvmCross.Binding.BindingContext;

using MvvmCross.Platforms.Wpf.Views;
using MvvmCross;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    public class DialogViewBase : MvxWindow
    {
        public static readonly DependencyProperty AutomationDialogNameProperty = DependencyProperty.Register(
            nameof(AutomationDialogName), typeof(string), typeof(DialogViewBase)
        );

        public string AutomationDialogName 
        {
            get => (string)GetValue(AutomationDialogNameProperty);
            set => SetValue(AutomationDialogNameProperty, value);
        }

        public IMvxCommand CloseDialogCommand { get; set; }

        public DialogViewBase()
        {
            this.KeyDown += new KeyEventHandler(DialogViewBase_Altf4Handler);

            var set = this.CreateBindingSet<DialogViewBase, ICloseDialog>();

            set.Bind(this).
                For(view => view.CloseDialogCommand).
                To(model => model.CloseDialogCommand).
                OneWay();

            set.Apply();
        }



        private void DialogViewBase_Altf4Handler(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so this
            // matches Alt+F4 and closes through the view model's command.
            if (e.Key == Key.System && e.SystemKey == Key.F4)
            {
                CloseDialogCommand.Execute();
            }
        }



        private void DialogViewBase_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }
    }
}
