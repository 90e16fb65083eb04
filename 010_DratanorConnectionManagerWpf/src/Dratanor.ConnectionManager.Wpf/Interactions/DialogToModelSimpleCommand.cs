/*
 * Binds a parameterless command from the dialog's view model one way into Command. Dialog code can
 * then call Execute to run whatever command the model exposes at that moment.
 */
using Dratanor.ConnectionManager.Wpf.Views.Dialogs;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Linq.Expressions;

namespace Dratanor.ConnectionManager.Wpf.Interactions
{
	public class DialogToModelSimpleCommand<TDialog, TModel>
		where TDialog : DialogViewBase
		where TModel : MvxViewModel
	{
		protected readonly TDialog dialog;

		public DialogToModelSimpleCommand(TDialog dialog, Expression<Func<TModel, object>> modelProperty)
		{
			this.dialog = dialog;

			this.dialog.CreateBindingSet<TDialog, TModel>()
				.Bind(this).For(i => i.Command).To(modelProperty).OneWay()
				.Apply();
		}

		public IMvxCommand Command
		{
			get;
			set;
		}

		public void Execute()
		{
			// Needs a non-null Command supplied by the binding.
			Command.Execute();
		}
	}
}
