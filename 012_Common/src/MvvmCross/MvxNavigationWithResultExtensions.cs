// Navigation with a result, as 002 calls it on IMvxNavigationService (Navigate<TViewModel, TParameter, TResult>,
// Navigate<TViewModel, TResult>, Navigate<TParameter, TResult>(Type, ...), Close(this, result)), built on the
// IMvxViewModelResult<TResult>.CloseCompletionSource that MvxViewModelResult.cs declares.
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModel<TParameter, TResult> : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
    {
    }

    public abstract class MvxViewModel<TParameter, TResult> : MvxViewModel<TParameter>, IMvxViewModel<TParameter, TResult>
    {
        public TaskCompletionSource<object> CloseCompletionSource { get; set; }
    }
}

namespace MvvmCross.Navigation
{
    public static class MvxNavigationWithResultExtensions
    {
        public static Task<TResult> Navigate<TViewModel, TParameter, TResult>(this IMvxNavigationService navigationService, TParameter param,
            IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            return navigationService.Navigate<TParameter, TResult>(typeof(TViewModel), param, presentationBundle, cancellationToken);
        }

        public static async Task<TResult> Navigate<TViewModel, TResult>(this IMvxNavigationService navigationService,
            IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModelResult<TResult>
        {
            var viewModel = (IMvxViewModelResult<TResult>)Mvx.IoCProvider.IoCConstruct(typeof(TViewModel));
            var closed = Expect(viewModel, cancellationToken);
            await navigationService.Navigate(viewModel, presentationBundle, cancellationToken).ConfigureAwait(false);
            return await closed.ConfigureAwait(false);
        }

        public static async Task<TResult> Navigate<TParameter, TResult>(this IMvxNavigationService navigationService, Type viewModelType, TParameter param,
            IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            var viewModel = (IMvxViewModel<TParameter>)Mvx.IoCProvider.IoCConstruct(viewModelType);
            var closed = Expect((IMvxViewModelResult<TResult>)viewModel, cancellationToken);
            await navigationService.Navigate(viewModel, param, presentationBundle, cancellationToken).ConfigureAwait(false);
            return await closed.ConfigureAwait(false);
        }

        /// <summary>Closes the view model and completes its navigation with the result.</summary>
        public static async Task<bool> Close<TResult>(this IMvxNavigationService navigationService, IMvxViewModelResult<TResult> viewModel, TResult result,
            CancellationToken cancellationToken = default)
        {
            var completion = viewModel.CloseCompletionSource;
            var closed = await navigationService.Close(viewModel, cancellationToken).ConfigureAwait(false);
            completion?.TrySetResult(result);
            return closed;
        }

        private static async Task<TResult> Expect<TResult>(IMvxViewModelResult<TResult> viewModel, CancellationToken cancellationToken)
        {
            var completion = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            viewModel.CloseCompletionSource = completion;
            using (cancellationToken.Register(() => completion.TrySetCanceled()))
                return (TResult)await completion.Task.ConfigureAwait(false);
        }
    }
}
