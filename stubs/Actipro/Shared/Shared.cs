// Stand-in for Actipro's shared library (ActiproSoftware.Windows, .Windows.Controls, .Windows.Input,
// .Windows.Extensions): written from this project's callers.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ActiproSoftware.Windows
{
    /// <summary>Routed event arguments whose handler can cancel the action reported.</summary>
    public class CancelRoutedEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }
    }
}

namespace ActiproSoftware.Windows.Controls
{
    public enum Side
    {
        Left,
        Top,
        Right,
        Bottom
    }

    /// <summary>Shows its content with a grip at the bottom right corner that resizes it.</summary>
    public class ResizableContentControl : ContentControl
    {
        public ResizableContentControl()
        {
            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var grip = new FrameworkElementFactory(typeof(Thumb));
            grip.SetValue(WidthProperty, 10.0);
            grip.SetValue(HeightProperty, 10.0);
            grip.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            grip.SetValue(VerticalAlignmentProperty, VerticalAlignment.Bottom);
            grip.SetValue(CursorProperty, Cursors.SizeNWSE);
            grip.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(OnGripDragDelta));
            grid.AppendChild(grip);
            Template = new ControlTemplate(typeof(ResizableContentControl)) { VisualTree = grid };
        }

        private void OnGripDragDelta(object sender, DragDeltaEventArgs e)
        {
            Width = Math.Max(MinWidth, ActualWidth + e.HorizontalChange);
            Height = Math.Max(MinHeight, ActualHeight + e.VerticalChange);
        }
    }
}

namespace ActiproSoftware.Windows.Input
{
    /// <summary>A command that runs a delegate with its parameter.</summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(Cast(parameter));

        public void Execute(object parameter) => _execute(Cast(parameter));

        private static T Cast(object parameter) => parameter == null ? default(T) : (T)parameter;
    }
}

namespace ActiproSoftware.Windows.Extensions
{
    public static class IListExtensions
    {
        /// <summary>Removes every item that matches, one by one from the end, so an observable
        /// collection reports each removal; returns how many went.</summary>
        public static int RemoveAll<T>(this IList<T> list, Func<T, bool> match)
        {
            int removed = 0;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (match(list[i]))
                {
                    list.RemoveAt(i);
                    removed++;
                }
            }
            return removed;
        }
    }
}
