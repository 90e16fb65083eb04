/*
 * Extends MvvmCross navigation with calls that await a result from the opened view model.
 * Overloads pick the target by instance, Type, path string or generic type argument, each
 * optionally with a parameter, and all accept an optional presentation bundle and cancellation
 * token.
 */
using MvvmCross.ViewModels;
using MvvmCross.Views;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationWithResultService : IMvxNavigationService
    {
        /// <summary>
        /// Instance overloads navigate to an already built view model.
        /// </summary>
        Task<TResult> Navigate<TResult>(IMvxViewModelResult<TResult> viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<TResult> Navigate<TParameter, TResult>(IMvxViewModel<TParameter, TResult> viewModel, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Type- and path-based overloads cannot check at compile time that the target returns
        /// TResult.
        /// </summary>
        Task<TResult> Navigate<TResult>(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<TResult> Navigate<TParameter, TResult>(Type viewModelType, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<TResult> Navigate<TResult>(string path, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<TResult> Navigate<TParameter, TResult>(string path, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// The constraint ties TViewModel to TResult, so a mismatched result type fails to compile.
        /// </summary>
        Task<TResult> Navigate<TViewModel, TResult>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken))
            where TViewModel : IMvxViewModelResult<TResult>;

        /// <summary>
        /// Here the constraint also fixes the parameter type to TParameter.
        /// </summary>
        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default(CancellationToken))
            where TViewModel : IMvxViewModel<TParameter, TResult>;

        /// <summary>
        /// Closes the specified view
        /// </summary>
        /// <returns>True if the view model was closed</returns>
        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default(CancellationToken));
    }
}
