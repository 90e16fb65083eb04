/*
 * Binds a parameterless command from the view model one way into Command on a view, so view code
 * can run it through Execute without holding the model.
 */
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;
using System;
using System.Linq.Expressions;

namespace Dratanor.ConnectionManager.Wpf.Interactions
{
    public class ViewToModelSimpleCommand<TView, TModel>
		where TView : MvxWpfView
		where TModel : MvxViewModel
    {
		protected readonly TView view;

		public ViewToModelSimpleCommand(TView view, Expression<Func<TModel, object>> modelProperty)
		{
			this.view = view;

			this.view.CreateBindingSet<TView, TModel>()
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
			// The binding must have supplied Command before this is called.
			Command.Execute();
		}
	}
}
