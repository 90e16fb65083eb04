/*
 * Forwards view events to a typed command on the view model. The command is bound one way into
 * Command, and Execute passes a request to it. Subclasses attach weak handlers to named routed
 * events of the view through AddHandlerToViewEvent.
 */
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;
using System;
using System.Linq.Expressions;
using System.Windows;

namespace Dratanor.ConnectionManager.Wpf.Interactions
{
	public class ViewToModelCommand<TView, TModel, TRequest>
		where TView : MvxWpfView
		where TModel : MvxViewModel
	{
		protected readonly TView view;

		public ViewToModelCommand(TView view, Expression<Func<TModel, object>> modelProperty)
		{
			this.view = view;

			this.view.CreateBindingSet<TView, TModel>()
				.Bind(this).For(i => i.Command).To(modelProperty).OneWay()
				.Apply();
		}

		public IMvxCommand<TRequest> Command
		{
			get;
			set;
		}

		public virtual void Execute(TRequest request)
		{
			Command.Execute(request);
		}

		protected void AddHandlerToViewEvent(string eventName, EventHandler<RoutedEventArgs> handler)
		{
			// An event name the view does not have makes WeakEventManager throw.
			WeakEventManager<MvxWpfView, RoutedEventArgs>.AddHandler(view, eventName, handler);
		}
	}
}
