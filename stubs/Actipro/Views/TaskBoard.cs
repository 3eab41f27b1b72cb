// Stand-in for Actipro's TaskBoard (ActiproSoftware.Windows.Controls.Views): written from this
// project's callers. A plain WPF items control whose items are the columns; each column's template
// shows its cards in an inner items control. Cards and columns are tapped and dragged with the
// mouse; the handlers of the events may cancel a drop. A card dropped on a card moves to that
// card's place in the lists behind the columns; a column dropped on a column moves to its place.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ActiproSoftware.Windows.Controls.Views
{
    public class TaskCardEventArgs : CancelRoutedEventArgs
    {
        public TaskCardEventArgs(object sourceColumn, object targetColumn)
        {
            SourceColumn = sourceColumn;
            TargetColumn = targetColumn;
        }

        public object SourceColumn { get; }

        /// <summary>The column under the card when it is dropped; null before.</summary>
        public object TargetColumn { get; }
    }

    public class TaskColumnEventArgs : CancelRoutedEventArgs
    {
    }

    public class TaskBoard : ItemsControl
    {
        private Hit _pressed;
        private Point _pressedAt;

        public TaskBoard()
        {
            AllowDrop = true;
            var columns = new FrameworkElementFactory(typeof(StackPanel));
            columns.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(columns);
        }

        public event System.EventHandler<TaskColumnEventArgs> ColumnDragging;

        public event System.EventHandler<TaskColumnEventArgs> ColumnDropped;

        public event System.EventHandler<TaskCardEventArgs> CardDragging;

        public event System.EventHandler<TaskCardEventArgs> CardDropped;

        public event System.EventHandler<TaskCardEventArgs> CardTapped;

        /// <summary>What the mouse is over: a column, and maybe one of its cards with the list holding it.</summary>
        private sealed class Hit
        {
            public object Column;
            public object Card;
            public IList Cards;
        }

        private Hit HitAt(DependencyObject element)
        {
            var hit = new Hit();
            for (var d = element; d != null && d != this; d = VisualTreeHelper.GetParent(d))
            {
                var owner = ItemsControlFromItemContainer(d);
                if (owner == this)
                {
                    hit.Column = ItemContainerGenerator.ItemFromContainer(d);
                    return hit;
                }
                if (owner != null && hit.Card == null)
                {
                    hit.Card = owner.ItemContainerGenerator.ItemFromContainer(d);
                    hit.Cards = owner.ItemsSource as IList ?? owner.Items;
                }
            }
            return null;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            _pressed = HitAt(e.OriginalSource as DependencyObject);
            _pressedAt = e.GetPosition(this);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (_pressed?.Card != null)
                CardTapped?.Invoke(this, new TaskCardEventArgs(_pressed.Column, null));
            _pressed = null;
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            var pressed = _pressed;
            if (pressed == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            var offset = e.GetPosition(this) - _pressedAt;
            if (System.Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance
                && System.Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            _pressed = null;
            CancelRoutedEventArgs dragging = pressed.Card != null
                ? new TaskCardEventArgs(pressed.Column, null)
                : (CancelRoutedEventArgs)new TaskColumnEventArgs();
            if (pressed.Card != null)
                CardDragging?.Invoke(this, (TaskCardEventArgs)dragging);
            else
                ColumnDragging?.Invoke(this, (TaskColumnEventArgs)dragging);
            if (!dragging.Cancel)
                DragDrop.DoDragDrop(this, new DataObject(typeof(Hit), pressed), DragDropEffects.Move);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            var source = e.Data.GetData(typeof(Hit)) as Hit;
            var target = HitAt(e.OriginalSource as DependencyObject);
            if (source == null || target == null)
                return;
            e.Handled = true;
            if (source.Card != null)
            {
                var dropped = new TaskCardEventArgs(source.Column, target.Column);
                CardDropped?.Invoke(this, dropped);
                if (dropped.Cancel || target.Cards == null || Equals(target.Card, source.Card))
                    return;
                source.Cards.Remove(source.Card);
                target.Cards.Insert(System.Math.Max(0, target.Cards.IndexOf(target.Card)), source.Card);
            }
            else
            {
                var dropped = new TaskColumnEventArgs();
                ColumnDropped?.Invoke(this, dropped);
                var columns = ItemsSource as IList ?? Items;
                if (dropped.Cancel || Equals(source.Column, target.Column))
                    return;
                columns.Remove(source.Column);
                columns.Insert(columns.IndexOf(target.Column) < 0 ? columns.Count : columns.IndexOf(target.Column), source.Column);
            }
        }
    }
}
