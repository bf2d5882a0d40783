/*
 * Command contract adding an awaitable, Task-returning execution alongside ICommand's synchronous
 * Execute.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace PokerShowdown_WPF
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync(object parameter);
    }
}
