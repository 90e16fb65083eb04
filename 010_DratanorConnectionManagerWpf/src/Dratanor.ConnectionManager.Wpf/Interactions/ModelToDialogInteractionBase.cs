/*
 * Binds an IMvxInteraction property of the view model one way to Interaction. It keeps a Requested
 * handler on whichever interaction is current, so subclasses react in InteractionRequested.
 */
using Dratanor.ConnectionManager.Wpf.Views.Dialogs;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using System;
using System.Linq.Expressions;
using System.Windows;

namespace Dratanor.ConnectionManager.Wpf.Interactions
{
	public abstract class ModelToDialogInteractionBase<TDialog, TModel, TRequest>
		where TModel : MvxViewModel
		where TDialog : DialogViewBase
	{
		private IMvxInteraction<TRequest> interaction;

		protected readonly TDialog view;

		protected abstract void InteractionRequested(object sender, MvxValueEventArgs<TRequest> eventArgs);

		public ModelToDialogInteractionBase(TDialog view, Expression<Func<TModel, object>> modelInteractionProperty)
		{
			this.view = view;

			this.view.CreateBindingSet<TDialog, TModel>()
				.Bind(this).For(i => i.Interaction).To(modelInteractionProperty).OneWay()
				.Apply();
		}

		public IMvxInteraction<TRequest> Interaction
		{
			get
			{
				return interaction;
			}
			set
			{
				// The old interaction is unsubscribed before it is replaced, so rebinding never
				// leaves the handler on two interactions at once.
				if (interaction != null)
				{
					WeakEventManager<IMvxInteraction<TRequest>, MvxValueEventArgs<TRequest>>.RemoveHandler(interaction, "Requested", InteractionRequested);
				}

				interaction = value;

				if (interaction != null)
				{
					// WeakEventManager holds the handler weakly, so the interaction does not keep
					// this object alive through the subscription.
					WeakEventManager<IMvxInteraction<TRequest>, MvxValueEventArgs<TRequest>>.AddHandler(interaction, "Requested", InteractionRequested);
				}
			}
		}
	}
}
