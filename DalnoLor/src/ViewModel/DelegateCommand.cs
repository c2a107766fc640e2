/*
 * ICommand whose behavior comes from two assignable delegates: a missing CanExecuteHandler allows
 * execution, a missing ExecuteHandler makes Execute do nothing, and RaiseCanExecuteChanged
 * notifies listeners with null event args.
 */
using System;
using System.Windows.Input;

namespace DalnoLor.ViewModel
{
public class DelegateCommand : ICommand
{
  public Action<object> ExecuteHandler { get; set; }
  public Func<object, bool> CanExecuteHandler { get; set; }

  public bool CanExecute(object parameter)
  {
    return (CanExecuteHandler == null || CanExecuteHandler(parameter));
  }

  public void Execute(object parameter)
  {
    ExecuteHandler?.Invoke(parameter);
  }

  public event EventHandler CanExecuteChanged;
  public void RaiseCanExecuteChanged()
  {
    CanExecuteChanged?.Invoke(this, null);
  }
}
}
