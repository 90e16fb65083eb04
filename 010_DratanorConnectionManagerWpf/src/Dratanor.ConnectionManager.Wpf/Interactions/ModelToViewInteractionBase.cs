/*
 * Binds an IMvxInteraction property of the view model one way to Interaction on an MvxWpfView. It
 * moves the weak Requested handler to each new interaction, so subclasses answer in
 * InteractionRequested.
 */
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;
using System;
using System.Linq.Expressions;
using System.Windows;

namespace Dratanor.ConnectionManager.Wpf.Interactions
{
	public abstract class ModelToViewInteractionBase<TView, TModel, TRequest>
		where TView : MvxWpfView
		where TModel : MvxViewModel
	{
		private IMvxInteraction<TRequest> interaction;

		protected readonly TView view;

		protected abstract void InteractionRequested(object sender, MvxValueEventArgs<TRequest> eventArgs);

		public ModelToViewInteractionBase(TView view, Expression<Func<TModel, object>> modelInteractionProperty)
		{
			this.view = view;

			this.view.CreateBindingSet<TView, TModel>()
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
				// Detaching first means an interaction swapped out by the binding stops delivering
				// requests to this object.
				if(interaction != null)
				{
					WeakEventManager<IMvxInteraction<TRequest>, MvxValueEventArgs<TRequest>>.RemoveHandler(interaction, "Requested", InteractionRequested);
				}

				interaction = value;
				
				// A null value leaves no subscription; requests resume once a non-null interaction
				// is bound.
				if(interaction != null)
				{
					WeakEventManager<IMvxInteraction<TRequest>, MvxValueEventArgs<TRequest>>.AddHandler(interaction, "Requested", InteractionRequested);
				}
			}
		}
	}
}
