/*
 * Calls a parameterless callback whenever the view model's non-generic IMvxInteraction raises
 * Requested. The interaction is bound one way from the given model property, using the view's
 * binding set.
 */
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;
using System;
using System.Linq.Expressions;
using System.Windows;

namespace Dratanor.ConnectionManager.Wpf.Interactions
{
	public class ModelToViewSimpleInteraction<TView, TModel>
		where TView : MvxWpfView
		where TModel : MvxViewModel
	{
		private IMvxInteraction interaction;
		protected readonly TView view;

		private readonly Action action;

		public ModelToViewSimpleInteraction(TView view, Expression<Func<TModel, object>> modelInteractionProperty, Action action)
		{
			this.view = view;
			this.action = action;
			this.view.CreateBindingSet<TView, TModel>()
				.Bind(this).For(i => i.Interaction).To(modelInteractionProperty).OneWay()
				.Apply();
		}
		public IMvxInteraction Interaction
		{
			get
			{
				return interaction;
			}
			set
			{
				// Swapping interactions first removes the weak handler from the old one, so only
				// the current interaction can trigger the callback.
				if (interaction != null)
				{
					WeakEventManager<IMvxInteraction, EventArgs>.RemoveHandler(interaction, "Requested", InteractionRequested);
				}

				interaction = value;

				if (interaction != null)
				{
					WeakEventManager<IMvxInteraction, EventArgs>.AddHandler(interaction, "Requested", InteractionRequested);
				}
			}
		}

		/// <summary>
		/// The event arguments carry no value here, so the callback takes none.
		/// </summary>
		private void InteractionRequested(object sender, EventArgs e)
		{
			action.Invoke();
		}
	}
}
