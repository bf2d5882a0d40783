using System;
using System.Windows.Input;

namespace PokerShowdown_BusinessLogic
{
    /// <summary>
    /// An ICommand that runs an Action with the command parameter. It can always execute, so a
    /// bound control is enabled or disabled through its own IsEnabled.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;

        public DelegateCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        // CanExecute never changes, so there is nothing to raise.
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
