// Stand-in for MvvmCross (core, commands): MvxCommand, MvxCommand<T>, MvxAsyncCommand, MvxAsyncCommand<T> and
// their interfaces. A command runs its action, answers CanExecute from its predicate and raises CanExecuteChanged.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute();
        bool CanExecute();
    }

    public interface IMvxCommand<T> : IMvxCommand
    {
        void Execute(T parameter);
        bool CanExecute(T parameter);
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    public interface IMvxAsyncCommand<T> : IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
    }

    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        protected static T ToParameter<T>(object parameter)
        {
            return parameter == null ? default : (T)parameter;
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute() => _canExecute == null || _canExecute();

        public bool CanExecute(object parameter) => CanExecute();

        public void Execute()
        {
            if (CanExecute())
                _execute();
        }

        public void Execute(object parameter) => Execute();
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => _canExecute == null || _canExecute(parameter);

        public bool CanExecute() => CanExecute(default(T));

        bool ICommand.CanExecute(object parameter) => CanExecute(ToParameter<T>(parameter));

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
                _execute(parameter);
        }

        public void Execute() => Execute(default(T));

        void ICommand.Execute(object parameter) => Execute(ToParameter<T>(parameter));
    }

    /// <summary>
    /// Runs a Task-returning action; unless concurrent runs are allowed, CanExecute is false while it runs.
    /// Execute starts the action without waiting for it; ExecuteAsync can be awaited.
    /// </summary>
    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        private readonly bool _allowConcurrentExecutions;
        private int _running;

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        protected bool CanStart => _allowConcurrentExecutions || Volatile.Read(ref _running) == 0;

        protected async Task Run(Func<Task> execute)
        {
            if (Interlocked.Increment(ref _running) == 1 && !_allowConcurrentExecutions)
                RaiseCanExecuteChanged();
            try
            {
                await execute();
            }
            finally
            {
                if (Interlocked.Decrement(ref _running) == 0 && !_allowConcurrentExecutions)
                    RaiseCanExecuteChanged();
            }
        }
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute() => CanStart && (_canExecute == null || _canExecute());

        public bool CanExecute(object parameter) => CanExecute();

        public async Task ExecuteAsync(object parameter = null)
        {
            if (CanExecute())
                await Run(_execute);
        }

        public void Execute() => _ = ExecuteAsync();

        public void Execute(object parameter) => Execute();
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => CanStart && (_canExecute == null || _canExecute(parameter));

        public bool CanExecute() => CanExecute(default(T));

        bool ICommand.CanExecute(object parameter) => CanExecute(ToParameter<T>(parameter));

        public async Task ExecuteAsync(T parameter)
        {
            if (CanExecute(parameter))
                await Run(() => _execute(parameter));
        }

        public void Execute(T parameter) => _ = ExecuteAsync(parameter);

        public void Execute() => Execute(default(T));

        void ICommand.Execute(object parameter) => Execute(ToParameter<T>(parameter));
    }
}
