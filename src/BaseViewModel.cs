/*
 * Small shared helpers: a view-model base with a title and a busy flag, an ICommand wrapper with a
 * typed variant, and a registry that hands out one service per exact type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace syreFen
{
    public class BaseViewModel
    {
        public string Title { get; set; } = string.Empty;

        public bool IsBusy { get; set; }
    }

    public class Command : ICommand
    {
        private readonly Action<object> _execute;

        public event EventHandler CanExecuteChanged;

        public Command(Action execute) : this(_ => execute())
        {
        }

        protected Command(Action<object> execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// Commands can always run.
        /// </summary>
        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter);
    }

    public class Command<T> : Command
    {
        /// <summary>
        /// The parameter is cast to T: a wrong type throws InvalidCastException, and null throws
        /// when T is a value type.
        /// </summary>
        public Command(Action<T> execute) : base(o => execute((T)o))
        {
        }
    }

    /// <summary>
    /// Holds the services the app registers at start, one per type.
    /// </summary>
    public class ServiceLocator
    {
        public static ServiceLocator Instance { get; } = new ServiceLocator();

        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        /// <summary>
        /// Registering the same type again replaces the earlier service.
        /// </summary>
        public void Register<T>(T service) => _services[typeof(T)] = service;

        /// <summary>
        /// The key is the exact type given to Register, so Get&lt;T&gt; for an unregistered type
        /// throws KeyNotFoundException.
        /// </summary>
        public T Get<T>() => (T)_services[typeof(T)];
    }
}
