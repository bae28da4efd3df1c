// Stand-in for RhinoWindows (Rhino's Windows user-interface helper assembly, not served): the WPF
// command that runs a delegate, as the panels' view models bind their buttons to it.
using System;
using System.Windows.Input;

namespace RhinoWindows.Input
{
  public class DelegateCommand : ICommand
  {
    private readonly Action _execute;

    public DelegateCommand(Action execute)
    {
      _execute = execute;
    }

    /// <summary>Never raised: the command can always run.</summary>
    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter) => true;

    public void Execute(object parameter) => _execute();
  }
}
