/*
 * Runs a supplied callback with the request value each time the bound view-model interaction
 * raises Requested for a dialog. ModelToDialogInteractionBase does the binding and handler wiring.
 */
using Dratanor.ConnectionManager.Wpf.Views.Dialogs;
using MvvmCross.Base;
using MvvmCross.ViewModels;
using System;
using System.Linq.Expressions;

namespace Dratanor.ConnectionManager.Wpf.Interactions
{
	public sealed class ModelToDialogInteraction<TDialog, TModel, TRequest> : ModelToDialogInteractionBase<TDialog, TModel, TRequest>
		where TDialog : DialogViewBase
		where TModel : MvxViewModel
	{
		private readonly Action<TRequest> action;

		public ModelToDialogInteraction(TDialog view, Expression<Func<TModel, object>> modelInteractionProperty, Action<TRequest> action) 
			: base(view, modelInteractionProperty)
		{
			this.action = action;
		}

		protected override void InteractionRequested(object sender, MvxValueEventArgs<TRequest> eventArgs)
		{
			// The callback gets only the value, not the sender.
			action.Invoke(eventArgs.Value);
		}
	}
}
