/*
 * Runs a supplied callback with the request value whenever the bound view-model interaction raises
 * Requested for an MvxWpfView. ModelToViewInteractionBase does the binding and handler wiring.
 */
using MvvmCross.Base;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;
using System;
using System.Linq.Expressions;

namespace Dratanor.ConnectionManager.Wpf.Interactions
{
	public sealed class ModelToViewInteraction<TView, TModel, TRequest> : ModelToViewInteractionBase<TView, TModel, TRequest>
		where TView : MvxWpfView
		where TModel : MvxViewModel
	{
		private readonly Action<TRequest> action;

		public ModelToViewInteraction(TView view, Expression<Func<TModel, object>> modelInteractionProperty, Action<TRequest> action) 
			: base(view, modelInteractionProperty)
		{
			this.action = action;
		}

		protected override void InteractionRequested(object sender, MvxValueEventArgs<TRequest> eventArgs)
		{
			// Only the request value reaches the callback; the sender is dropped.
			action.Invoke(eventArgs.Value);
		}
	}
}
