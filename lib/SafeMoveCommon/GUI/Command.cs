using System;
using System.Windows.Input;

namespace SafeMoveCommon.GUI
{
    /// <summary>Command that calls a delegate with the (cast) parameter; it can execute when its predicate says so (always without one).</summary>
    public class Command<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public Command(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            execute((T)parameter);
        }

        /// <summary>Tells the bound controls to ask <see cref="CanExecute"/> again.</summary>
        public void Update(object parameter = null)
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Command : Command<object>
    {
        public Command(Action<object> execute, Func<object, bool> canExecute = null)
            : base(execute, canExecute)
        {
        }
    }
}
