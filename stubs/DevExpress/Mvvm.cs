// Stand-in for DevExpress MVVM (DevExpress.Mvvm, .Mvvm.UI, .Mvvm.Native, .Mvvm.POCO): written from
// this project's callers; the services, the view locator and the command do the real work.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    /// <summary>Moves a frame between views named by their type name.</summary>
    public interface INavigationService
    {
        bool CanGoBack { get; }

        /// <summary>The view model of the view shown.</summary>
        object Current { get; }

        /// <summary>Shows the named view and hands it the parameter. The parent view model is not
        /// used here.</summary>
        void Navigate(string viewType, object param, object parentViewModel);

        void GoBack();
    }

    public enum ServiceSearchMode
    {
        PreferLocal
    }

    public interface IServiceContainer
    {
        void RegisterService(object service);

        T GetService<T>(ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class;
    }

    /// <summary>A view model whose views register services with it.</summary>
    public interface ISupportServices
    {
        IServiceContainer ServiceContainer { get; }
    }

    /// <summary>The services registered for one owner; the latest of a type wins.</summary>
    public class ServiceContainer : IServiceContainer
    {
        private readonly List<object> _services = new List<object>();

        public ServiceContainer(object owner)
        {
        }

        public void RegisterService(object service)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));
            _services.Remove(service);
            _services.Add(service);
        }

        public T GetService<T>(ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class =>
            _services.OfType<T>().LastOrDefault();
    }

    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;

        public DelegateCommand(Action execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute(parameter == null ? default(T) : (T)parameter);
    }
}

namespace DevExpress.Mvvm.UI
{
    /// <summary>Finds a view type by its name in the given assemblies and creates it.</summary>
    public class ViewLocator
    {
        private readonly Assembly[] _assemblies;

        public ViewLocator(IEnumerable<Assembly> assemblies)
        {
            _assemblies = assemblies.ToArray();
        }

        public virtual Type ResolveViewType(string viewName) =>
            _assemblies.SelectMany(assembly => assembly.GetTypes())
                .FirstOrDefault(type => type.Name == viewName || type.FullName == viewName);

        public virtual object ResolveView(string viewName)
        {
            var type = ResolveViewType(viewName)
                ?? throw new InvalidOperationException($"No view named '{viewName}' was found.");
            return Activator.CreateInstance(type);
        }
    }
}

namespace DevExpress.Mvvm.Native
{
    public static class LinqExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }
}

namespace DevExpress.Mvvm.POCO
{
    /// <summary>Only holds this namespace, which the project imports and takes nothing from.</summary>
    public static class PocoNamespace
    {
    }
}
