// Stand-in for Prism's DelegateCommand and DelegateCommand<T> (Prism is not served here): an
// ICommand that runs the action it is given and can always execute.
using System.Windows.Input;

namespace Prism.Commands;

public class DelegateCommand(Action execute) : ICommand
{
    public event EventHandler? CanExecuteChanged { add { } remove { } }

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => execute();
}

public class DelegateCommand<T>(Action<T> execute) : ICommand
{
    public event EventHandler? CanExecuteChanged { add { } remove { } }

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => execute((T)parameter!);
}
