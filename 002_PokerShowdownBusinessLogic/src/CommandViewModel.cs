/*
 * Pairs a display name with an ICommand so a view can bind a labelled action. The constructor
 * rejects a null command but accepts a null name, storing it in the inherited DisplayName.
 */
using System;
using System.Windows.Input;
using System.ComponentModel;

//see https://docs.microsoft.com/en-us/dotnet/api/system.windows.input.icommand?view=netframework-4.7.2

namespace PokerShowdown_BusinessLogic
{
    public class CommandViewModel : ViewModelBase
    {
        public CommandViewModel(string displayName, ICommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            DisplayName = displayName;
            Command = command;
        }

        public ICommand Command { get; private set; }
    }
}
