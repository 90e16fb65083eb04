/*
 * Binds a dialog's Command property one way to a command on its view model through an MvvmCross
 * binding set, so the dialog can call model commands by request type. Execute forwards a request
 * to whatever command is currently bound. Derived classes hook dialog routed events through a weak
 * event manager.
 */
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Linq.Expressions;
using System.Windows;
using Dratanor.ConnectionManager.Wpf.Views.Dialogs;

namespace Dratanor.ConnectionManager.Wpf.Interactions
{
    public class DialogToModelCommand<TDialog, TModel, TRequest> where TDialog : DialogViewBase where TModel : MvxViewModel
    {
        public IMvxCommand<TRequest> Command { get; set; }
        public DialogToModelCommand(TDialog dialog, Expression<Func<TModel, object>> modelProperty)
        {
            this.dialog = dialog;
            var commandSet = dialog.CreateBindingSet<TDialog, TModel>();
            // One-way binding updates Command whenever the model property changes.
            commandSet.Bind(this).For(i => i.Command).To(modelProperty).OneWay();
            commandSet.Apply();
        }
        protected readonly TDialog dialog;
        
        public virtual void Execute(TRequest request)
        {
             Command.Execute(request);
        }

        protected void AddHandlerToViewEvent(string eventName, EventHandler<RoutedEventArgs> handler)
        {
            // The weak event manager keeps the dialog from holding the handler's target alive.
            WeakEventManager<DialogViewBase, RoutedEventArgs>.AddHandler(dialog, eventName, handler);
        }
    }
}
