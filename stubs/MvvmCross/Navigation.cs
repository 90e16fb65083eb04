// Stand-in for MvvmCross (core, navigation): IMvxNavigationService and MvxNavigationService. A navigation builds
// the view model through Mvx.IoCProvider, runs Prepare(), Prepare(parameter) and Initialize(), and hands it to the
// IMvxViewPresenter registered in Mvx.IoCProvider, if any (the WPF layer registers one); Close goes to the same presenter.
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation.EventArguments
{
    /// <summary>Details of a navigation; the project only passes null.</summary>
    public interface IMvxNavigateEventArgs
    {
    }
}

namespace MvvmCross.Presenters
{
    /// <summary>Shows and closes the views of view models; the platform layer implements and registers it.</summary>
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel;

        Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>;

        Task<bool> Navigate(IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);

        Task<bool> Navigate<TParameter>(IMvxViewModel<TParameter> viewModel, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);

        Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        public Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
        {
            return Navigate(Construct(typeof(TViewModel)), presentationBundle, cancellationToken);
        }

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
        {
            return Navigate((IMvxViewModel<TParameter>)Construct(typeof(TViewModel)), param, presentationBundle, cancellationToken);
        }

        public async Task<bool> Navigate(IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            viewModel.Prepare();
            await viewModel.Initialize().ConfigureAwait(false);
            return await Show(viewModel).ConfigureAwait(false);
        }

        public async Task<bool> Navigate<TParameter>(IMvxViewModel<TParameter> viewModel, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            viewModel.Prepare();
            viewModel.Prepare(param);
            await viewModel.Initialize().ConfigureAwait(false);
            return await Show(viewModel).ConfigureAwait(false);
        }

        public Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
        {
            var presenter = Presenter;
            return presenter == null ? Task.FromResult(true) : presenter.Close(viewModel);
        }

        private static IMvxViewModel Construct(Type viewModelType)
        {
            return (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(viewModelType);
        }

        private static Task<bool> Show(IMvxViewModel viewModel)
        {
            var presenter = Presenter;
            return presenter == null ? Task.FromResult(true) : presenter.Show(new MvxViewModelInstanceRequest(viewModel));
        }

        private static IMvxViewPresenter Presenter
            => Mvx.IoCProvider != null && Mvx.IoCProvider.TryResolve<IMvxViewPresenter>(out var presenter) ? presenter : null;
    }
}
