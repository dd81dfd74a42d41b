/*
 * Adapts a parameterless action and an optional guard to WPF's ICommand, ignoring the command
 * parameter. CanExecuteChanged fires only when RaiseCanExecuteChanged is called, either by the
 * owner or automatically after each Execute if the flag was set.
 */
using System;
using System.Windows.Input;

namespace seltemex.messschieber;

public class DelegateCommand : ICommand
{
    /// <summary>
    /// When null, CanExecute reports true, so the command stays enabled.
    /// </summary>
    private readonly Func<bool> _canExecute;

    private readonly bool _raiseCanExecuteChangedAuto;

    private readonly Action _execute;

    public DelegateCommand(Action execute,
        Func<bool> canExecute = null,
        bool raiseCanExecuteChangedAuto = false
        )
    {
        _execute = execute;
        _canExecute = canExecute;
        _raiseCanExecuteChangedAuto = raiseCanExecuteChangedAuto;
    }

    public bool CanExecute(object parameter)
        => _canExecute == null || _canExecute.Invoke();

    public void Execute(object parameter)
    {
        _execute.Invoke();

        if (_raiseCanExecuteChangedAuto)
            RaiseCanExecuteChanged();
    }

    public event EventHandler CanExecuteChanged;
    public void RaiseCanExecuteChanged()
    {
        if (CanExecuteChanged != null)
            CanExecuteChanged(this, EventArgs.Empty);
    }
}
