// Stand-in for MvvmCross (core, view models): MvxNotifyPropertyChanged with InterceptRaisePropertyChanged (run
// first on each change; PropertyChanged is raised once whatever it returns), the view model bases and their
// lifecycle members, MvxObservableCollection, interactions, view model requests and the view model loader, as
// the project calls them. InvokeOnMainThread and the collection's change events
// (CollectionChanged, Count, Item[]) run through MvxMainThreadDispatcher, on the program's main thread.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Navigation.EventArguments;

namespace MvvmCross.Base
{
    public class MvxValueEventArgs<T> : EventArgs
    {
        public MvxValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}

namespace MvvmCross.ViewModels
{
    /// <summary>What an InterceptRaisePropertyChanged override returns; PropertyChanged is raised whatever it is.</summary>
    public enum MvxInpcInterceptionResult
    {
        NotIntercepted,
        AllowChange,
        AllowPropertyChange,
        AllowRaisePropertyChanged,
        DoNothing
    }

    public interface IMvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        Task RaisePropertyChanged([CallerMemberName] string whichProperty = "");
    }

    public abstract class MvxNotifyPropertyChanged : IMvxNotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Task RaisePropertyChanged([CallerMemberName] string whichProperty = "")
        {
            return RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));
        }

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            if (body is not MemberExpression member)
                throw new ArgumentException("The expression must name a property", nameof(property));
            return RaisePropertyChanged(member.Member.Name);
        }

        public Task RaiseAllPropertiesChanged()
        {
            return RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
        }

        private Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            InterceptRaisePropertyChanged(changedArgs);
            PropertyChanged?.Invoke(this, changedArgs);
            return Task.CompletedTask;
        }

        protected virtual MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            return MvxInpcInterceptionResult.NotIntercepted;
        }

        /// <summary>Runs the action on the main thread and waits for it; with maskExceptions its exceptions are swallowed.</summary>
        protected void InvokeOnMainThread(Action action, bool maskExceptions = true)
        {
            MvxMainThreadDispatcher.ExecuteOnMainThread(action, maskExceptions);
        }
    }

    public interface IMvxViewModel : IMvxNotifyPropertyChanged
    {
        void ViewAppearing();
        void ViewAppeared();
        void Prepare();
        Task Initialize();
    }

    public interface IMvxViewModel<in TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewAppearing()
        {
        }

        public virtual void ViewAppeared()
        {
        }

        public virtual void Prepare()
        {
        }

        public virtual Task Initialize()
        {
            return Task.CompletedTask;
        }
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        public MvxObservableCollection()
        {
        }

        public MvxObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }

        /// <summary>Adds the items and raises one Reset change.</summary>
        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items)
                Items.Add(item);
            RaiseReset();
        }

        /// <summary>Replaces the whole content by the items and raises one Reset change.</summary>
        public void ReplaceWith(IEnumerable<T> items)
        {
            CheckReentrancy();
            var newItems = new List<T>(items);
            Items.Clear();
            foreach (var item in newItems)
                Items.Add(item);
            RaiseReset();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            MvxMainThreadDispatcher.ExecuteOnMainThread(() => base.OnCollectionChanged(e), false);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            MvxMainThreadDispatcher.ExecuteOnMainThread(() => base.OnPropertyChanged(e), false);
        }

        private void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    public interface IMvxInteraction
    {
        event EventHandler Requested;
    }

    public class MvxInteraction : IMvxInteraction
    {
        public event EventHandler Requested;

        public void Raise()
        {
            Requested?.Invoke(this, EventArgs.Empty);
        }
    }

    public interface IMvxInteraction<T>
    {
        event EventHandler<MvxValueEventArgs<T>> Requested;
    }

    public class MvxInteraction<T> : IMvxInteraction<T>
    {
        public event EventHandler<MvxValueEventArgs<T>> Requested;

        public void Raise(T request)
        {
            Requested?.Invoke(this, new MvxValueEventArgs<T>(request));
        }
    }

    /// <summary>Values handed to a navigation; the project only passes null.</summary>
    public interface IMvxBundle
    {
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; set; }
    }

    public class MvxViewModelInstanceRequest : MvxViewModelRequest
    {
        public MvxViewModelInstanceRequest(Type viewModelType)
            : base(viewModelType)
        {
        }

        public MvxViewModelInstanceRequest(IMvxViewModel viewModelInstance)
            : base(viewModelInstance.GetType())
        {
            ViewModelInstance = viewModelInstance;
        }

        public IMvxViewModel ViewModelInstance { get; set; }
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null);
    }

    /// <summary>
    /// Builds the requested view model through Mvx.IoCProvider (or takes the instance of an instance request).
    /// Its Prepare and Initialize run when it is navigated to (the project navigates every loaded view model).
    /// </summary>
    public class MvxDefaultViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState, IMvxNavigateEventArgs navigationArgs = null)
        {
            var viewModel = (request as MvxViewModelInstanceRequest)?.ViewModelInstance
                ?? (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(request.ViewModelType);
            if (request is MvxViewModelInstanceRequest instanceRequest)
                instanceRequest.ViewModelInstance = viewModel;
            return viewModel;
        }
    }
}
