namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    using Editors.Infrastructure.Models.DeviceDefinition;
    using Infrastructure.Interfaces;
    using Prism.Events;
    using Prism.Mvvm;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Application event
    /// </summary>
    /// <seealso cref="Prism.Mvvm.BindableBase" />
    public class DeviceAppEventVm : BindableBase
    {
        private string _name;
        private string _mapType;
        private string _comment;
        private bool _loading;
        private IEventAggregator _eventAggregator;
        private IComponentResolver _componentResolver;

        /// <summary>
        /// Gets or sets the application identifier.
        /// </summary>
        /// <value>
        /// The application identifier.
        /// </value>
        public Guid AppId { get; set; }

        /// <summary>
        /// Gets or sets the event identifier.
        /// </summary>
        /// <value>
        /// The event identifier.
        /// </value>
        public Guid EventId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        /// <summary>
        /// Gets or sets the map type.
        /// </summary>
        /// <value>
        /// The map type.
        /// </value>
        public string MapType
        {
            get { return _mapType; }
            set
            {
                SetProperty(ref _mapType, value);
            }
        }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        public string Comment
        {
            get { return _comment; }
            set
            {
                SetProperty(ref _comment, value);
            }
        }

        /// <summary>
        /// Gets the map types.
        /// </summary>
        /// <value>
        /// The map types.
        /// </value>
        public List<string> MapTypes
        {
            get
            {
                return _componentResolver.GetTypesForAllDataMaps();
            }
        }

        /// <summary>
        /// Initializes the specified event aggregator.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="componentResolver">The component resolver.</param>
        /// <param name="appId">The application identifier.</param>
        /// <param name="eventId">The event identifier.</param>
        /// <param name="name">The name.</param>
        public void Initialize(IEventAggregator eventAggregator, IComponentResolver componentResolver, Guid appId, Guid eventId, string name = null)
        {
            _eventAggregator = eventAggregator;
            _componentResolver = componentResolver;
            AppId = appId;
            EventId = eventId;
            // Assigning the field directly skips SetProperty, so initialising never publishes
            // AppEventUpdated and works before any aggregator exists.
            _name = name;
        }

        /// <summary>
        /// Loads from model.
        /// </summary>
        /// <param name="model">The model.</param>
        public void LoadFromModel(Event model)
        {
            // While loading, property changes still notify the view but do not publish
            // AppEventUpdated, so loading is not announced as an edit.
            _loading = true;
            Name = model.Name;
            Comment = model.Comment;
            MapType = model.MapType;
            // EventId is a plain property and never raises notifications or publishes, even
            // outside loading.
            EventId = model.ID;
            _loading = false;
        }

        /// <summary>
        /// Saves to model.
        /// </summary>
        /// <param name="model">The model.</param>
        public void SaveToModel(ref Event model)
        {
            // EventId and AppId are not written back; only the editable text fields are saved.
            model.Name = Name;
            model.Comment = Comment;
            model.MapType = MapType;
        }

        /// <summary>
        /// Every change made through SetProperty outside loading publishes this event, so a name
        /// edit publishes once per changed value.
        /// </summary>
        protected override bool SetProperty<T>(ref T storage, T value, string propertyName = null)
        {
            var ret = base.SetProperty(ref storage, value, propertyName);
            // An assignment of an equal value returns false and publishes nothing.
            if (ret && !_loading)
            {
                // This needs Initialize to have run, since the aggregator is only set there.
                _eventAggregator.GetEvent<AppEventUpdated>().Publish(this);
            }

            return ret;
        }
    }

}
