/*
 * Commands for view model bindings. The two async commands mark themselves running for the whole
 * awaited call and raise CanExecuteChanged when they start and when they end. That lets bound
 * controls disable and then re-enable, and CanExecute refuses a second run in the meantime.
 * TryExecute applies the same check to calls made from code. RelayCommand runs a synchronous
 * action and has no running state.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace vStock.ViewModels
{
    /// <summary>
    /// A command running an async method; it cannot run again while it runs. TryExecute runs it
    /// when it can.
    /// </summary>
    public class AsyncCommand : ICommand
    {
        private readonly Func<Task> execute;
        private readonly Func<bool> canExecute;

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsRunning { get; private set; }

        public bool CanExecute(object parameter)
        {
            // While running this returns false whatever the predicate says. With no predicate it
            // returns true whenever the command is idle.
            return !IsRunning && (canExecute == null || canExecute());
        }

        /// <summary>
        /// The finally block clears IsRunning and notifies even when execute throws, so a failed
        /// run does not leave the command disabled.
        /// </summary>
        public async void Execute(object parameter)
        {
            IsRunning = true;
            RaiseCanExecuteChanged();
            try
            {
                await execute();
            }
            finally
            {
                IsRunning = false;
                RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Execute does not check CanExecute itself, so calls from code go through here to avoid
        /// overlapping runs.
        /// </summary>
        public void TryExecute()
        {
            if (CanExecute(null))
                Execute(null);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>An async command taking a parameter of type T.</summary>
    public class AsyncCommand<T> : ICommand
    {
        private readonly Func<T, Task> execute;
        private readonly Func<T, bool> canExecute;

        public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsRunning { get; private set; }

        public bool CanExecute(object parameter)
        {
            // The parameter is cast to T, so a binding that passes another type throws
            // InvalidCastException.
            return !IsRunning && (canExecute == null || canExecute((T)parameter));
        }

        public async void Execute(object parameter)
        {
            IsRunning = true;
            RaiseCanExecuteChanged();
            try
            {
                await execute((T)parameter);
            }
            finally
            {
                IsRunning = false;
                RaiseCanExecuteChanged();
            }
        }

        public void TryExecute(T parameter)
        {
            if (CanExecute(parameter))
                Execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A command running a plain method.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Only the optional predicate decides; the command never disables itself.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            execute();
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
