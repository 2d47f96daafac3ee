// Stand-in for ChahoFW, a framework library that can't be had here: only the members this
// project calls, written from its callers.
using System;
using System.Windows.Input;

namespace ChahoFW
{
    /// <summary>
    /// An ICommand over two delegates; WPF asks CanExecute again whenever CommandManager
    /// suggests a requery.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);
    }

    public static class Logger
    {
        public static void Error(string message, Exception ex)
        {
            Console.Error.WriteLine(message);
            Console.Error.WriteLine(ex);
        }
    }
}
