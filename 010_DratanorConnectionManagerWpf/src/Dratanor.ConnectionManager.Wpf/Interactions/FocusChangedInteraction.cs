/*
 * Forwards a view's focus changes to a bool command on its view model. GotFocus executes the
 * command with true and LostFocus with false, through weak handlers registered by the base class.
 */
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;
using System;
using System.Linq.Expressions;
using System.Windows;

namespace Dratanor.ConnectionManager.Wpf.Interactions
{
	public class FocusChangedInteraction<TView, TModel> : ViewToModelCommand<TView, TModel, bool>
		where TView : MvxWpfView
		where TModel : MvxViewModel
	{
		public FocusChangedInteraction(TView view, Expression<Func<TModel, object>> modelProperty)
			: base(view, modelProperty)
		{
			AddHandlerToViewEvent("GotFocus", GotFocus);
			AddHandlerToViewEvent("LostFocus", LostFocus);
		}

		private void LostFocus(object sender, RoutedEventArgs e)
		{
			Execute(false);
		}

		private void GotFocus(object sender, RoutedEventArgs e)
		{
			Execute(true);
		}
	}
}
