/*
 * Defines WPF commands that run a delegate on a thread-pool thread through Task.Run. There is a
 * parameterless form and a generic form that converts the binding parameter to T.
 * CanExecuteChanged forwards to CommandManager.RequerySuggested, so WPF re-queries the enabled
 * state whenever it suggests a requery. Execute checks CanExecute first, but ExecuteAsync skips
 * that check.
 */
using SyroNo.Base;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace ValroRex.UI;

public interface IAsyncRelayCommand : ICommand
{
    Task ExecuteAsync(object parameter);
}

public interface IAsyncRelayCommand<T> : ICommand
{
    Task ExecuteAsync(T parameter);
}

public class AsyncRelayCommand : IAsyncRelayCommand
{
    private readonly Action _execute;
    private readonly Func<bool> _canExecute;

    public AsyncRelayCommand(Action execute)
        : this(execute, null)
    {
    }

    public AsyncRelayCommand(Action execute, Func<bool> canExecute)
    {
        _execute = execute ?? throw new ArgumentNullException("execute");
        _canExecute = canExecute;
    }

    public event EventHandler CanExecuteChanged
    {
        add { CommandManager.RequerySuggested += value; }
        remove { CommandManager.RequerySuggested -= value; }
    }

    public bool CanExecute(object parameter)
    {
        return _canExecute == null || _canExecute();
    }

    /// <summary>
    /// Because this method is async void, an exception from the delegate is rethrown on the calling
    /// synchronization context rather than returned to a caller.
    /// </summary>
    public async void Execute(object parameter)
    {
        if (!CanExecute(parameter))
        {
            return;
        }

        await ExecuteAsync(parameter);
    }

    public async Task ExecuteAsync(object parameter)
    {
        // The parameter is ignored, because the delegate takes none.
        await Task.Run(_execute);
    }
}

public class AsyncRelayCommand<T> : IAsyncRelayCommand<T>
{
    private readonly Action<T> _execute;
    private readonly Func<T, bool> _canExecute;

    public AsyncRelayCommand(Action<T> execute)
        : this(execute, null)
    {
    }

    public AsyncRelayCommand(Action<T> execute, Func<T, bool> canExecute)
    {
        _execute = execute ?? throw new ArgumentNullException("execute");
        _canExecute = canExecute;
    }

    public event EventHandler CanExecuteChanged
    {
        add { CommandManager.RequerySuggested += value; }
        remove { CommandManager.RequerySuggested -= value; }
    }

    public bool CanExecute(object parameter)
    {
        // WPF passes the raw parameter here, so it is converted as in Execute, and null becomes
        // default(T).
        if (parameter is not null && parameter.GetType() != typeof(T) && parameter is IConvertible)
        {
            parameter = Convert.ChangeType(parameter, typeof(T), null);
        }

        return _canExecute == null || _canExecute(parameter is null ? default(T) : (T)parameter);
    }

    public async void Execute(object parameter)
    {
        object convertedParameter = parameter;

        // Example: with T = int, the string "5" is IConvertible and becomes 5. A value already of
        // type T, or one that is not IConvertible, passes through unchanged. A string that cannot
        // be parsed makes ChangeType throw.
        if (parameter is not null && parameter.GetType() != typeof(T) && parameter is IConvertible)
        {
            convertedParameter = Convert.ChangeType(parameter, typeof(T), null);
        }

        // CanExecute runs the same conversion again, but the value here is usually already of type
        // T, so nothing changes.
        if (!CanExecute(convertedParameter))
        {
            return;
        }

        // Null becomes default(T), for example 0 for int. A non-null value that is not a T fails
        // the cast.
        await ExecuteAsync(convertedParameter is null ? default(T) : (T)convertedParameter);
    }

    public async Task ExecuteAsync(T parameter)
    {
        await Task.Run(() => _execute(parameter));
    }
}
