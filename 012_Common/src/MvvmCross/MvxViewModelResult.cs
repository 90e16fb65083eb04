/*
 * View model with a settable Object completion source for its close result.
 */
using System;
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModelResult<TResult> : IMvxViewModel
    {
        System.Threading.Tasks.TaskCompletionSource<Object> CloseCompletionSource { get; set; }
    }
}
