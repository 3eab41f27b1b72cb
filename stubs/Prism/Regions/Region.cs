// Stand-in for Prism 6 (Prism.Regions): written from this project's callers; does the real work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Prism.Regions
{
    /// <summary>
    /// A read-only view of a region's views that reports its changes.
    /// </summary>
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
    }

    /// <summary>
    /// A named place in the shell that holds views, some of them active.
    /// </summary>
    public interface IRegion
    {
        string Name { get; set; }

        IViewsCollection Views { get; }

        IViewsCollection ActiveViews { get; }

        void Add(object view);

        void Remove(object view);

        void Activate(object view);
    }

    /// <summary>
    /// A region in which views are activated and deactivated one by one.
    /// </summary>
    public class Region : IRegion
    {
        private readonly ViewsCollection _views = new ViewsCollection();
        private readonly ViewsCollection _activeViews = new ViewsCollection();
        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                if (_name != null && _name != value)
                {
                    throw new InvalidOperationException("A region's name cannot be changed once set.");
                }
                _name = value;
            }
        }

        public IViewsCollection Views => _views;

        public IViewsCollection ActiveViews => _activeViews;

        public virtual void Add(object view)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }
            if (_views.Contains(view))
            {
                throw new InvalidOperationException("The view is already in region " + Name + ".");
            }
            _views.Items.Add(view);
        }

        public virtual void Remove(object view)
        {
            if (!_views.Contains(view))
            {
                throw new ArgumentException("The view is not in region " + Name + ".", nameof(view));
            }
            _activeViews.Items.Remove(view);
            _views.Items.Remove(view);
        }

        public virtual void Activate(object view)
        {
            if (!_views.Contains(view))
            {
                throw new ArgumentException("The view is not in region " + Name + ".", nameof(view));
            }
            if (!_activeViews.Contains(view))
            {
                _activeViews.Items.Add(view);
            }
        }

        public virtual void Deactivate(object view)
        {
            _activeViews.Items.Remove(view);
        }

        private sealed class ViewsCollection : IViewsCollection
        {
            public ViewsCollection()
            {
                Items.CollectionChanged += (sender, e) => CollectionChanged?.Invoke(this, e);
            }

            public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

            public event NotifyCollectionChangedEventHandler CollectionChanged;

            public bool Contains(object value) => Items.Contains(value);

            public IEnumerator<object> GetEnumerator() => Items.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    /// <summary>
    /// A region in which at most one view is active: activating a view deactivates the others.
    /// </summary>
    public class SingleActiveRegion : Region
    {
        public override void Activate(object view)
        {
            foreach (object active in ActiveViews.Where(v => v != view).ToList())
            {
                Deactivate(active);
            }
            base.Activate(view);
        }
    }

    /// <summary>
    /// A region in which every view is active from the moment it is added.
    /// </summary>
    public class AllActiveRegion : Region
    {
        public override void Add(object view)
        {
            base.Add(view);
            Activate(view);
        }
    }
}
