/*
 * Keeps the event list and current selection for one application's binding. An AppSelectBinding
 * message reloads the list when needed and preselects the payload's event. Picking a different
 * event writes its id into that same payload object and republishes it as AppSetBinding. MEF
 * shares one instance, so all importers see the same state. The file also declares the
 * AppEventUpdated message type.
 */
namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    using Events;
    using Infrastructure.Interfaces;
    using Prism.Events;
    using Prism.Mvvm;
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Linq;

    /// <summary>
    /// AppEventSelectionViewModel
    /// </summary>
    /// <seealso cref="Prism.Mvvm.BindableBase" />
    [Export(typeof(AppEventSelectionViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AppEventSelectionViewModel : BindableBase
    {
        private DeviceAppEventVm _selectedEvent;
        private BindingPayload _currentPoint;
        private Guid _currentApp;
        /// <summary>
        /// Starts true and is set true again by an app change or an edit to the source collection;
        /// only a completed load clears it.
        /// </summary>
        private bool _updateRequired;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDependency _dependency = null;

        [Import] private IComponentResolver _componentResolver;

        /// <summary>
        /// Gets or sets the selected event.
        /// </summary>
        /// <value>
        /// The selected event.
        /// </value>
        public DeviceAppEventVm SelectedEvent
        {
            get
            {
                return _selectedEvent;
            }
            set
            {
                SetProperty(ref _selectedEvent, value);

                if (null == _selectedEvent)
                {
                    return;
                }

                // When SelectEventHandler preselects, the ids already match, so nothing is
                // republished. Only a user choice of another event publishes.
                if (_currentPoint.EventId != _selectedEvent.EventId)
                {
                    _currentPoint.EventId = _selectedEvent.EventId;
                    _eventAggregator.GetEvent<AppSetBinding>()?.Publish(_currentPoint);
                }
            }
        }

        /// <summary>
        /// Gets or sets the possible events.
        /// </summary>
        /// <value>
        /// The possible events.
        /// </value>
        public ObservableCollection<DeviceAppEventVm> PossibleEvents { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppEventSelectionViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="dependency">The dependency container.</param>
        [ImportingConstructor]
        public AppEventSelectionViewModel(IEventAggregator eventAggregator, IDependency dependency)
        {
            this._eventAggregator = eventAggregator;
            this._dependency = dependency;
            _currentPoint = null;
            _updateRequired = true;
            PossibleEvents = new ObservableCollection<DeviceAppEventVm>();
            _eventAggregator.GetEvent<AppSelectBinding>().Subscribe(SelectEventHandler);
        }

        private void LoadAppEvents(Guid appId)
        {
            if (appId != _currentApp)
            {
                _updateRequired = true;
            }
            if (!_updateRequired)
            {
                return;
            }
            // The app id is recorded and the list cleared before the lookup. If no collection is
            // registered, the list stays empty and _updateRequired stays true, so the next
            // selection retries.
            _currentApp = appId;

            PossibleEvents.Clear();
            DeviceAppEventsVm selects = _dependency.Resolve<DeviceAppEventsVm>(appId.ToString());
            if (null == selects)
            {
                return;
            }
            // Any later add or remove in the source collection marks the list stale, and the next
            // selection reloads it.
            selects.CollectionChanged += (sender, args) => { _updateRequired = true; };
            foreach (var select in selects)
            {
                PossibleEvents.Add(select);
            }

            // A "None" entry with Guid.Empty is appended last, so a payload whose EventId is empty
            // selects it.
            var item = new DeviceAppEventVm();
            item.Initialize(_eventAggregator, _componentResolver, appId, Guid.Empty, "None");
            PossibleEvents.Add(item);
            _updateRequired = false;
        }

        private void SelectEventHandler(BindingPayload obj)
        {
            // The list is reloaded before the payload is stored. If no event id matches,
            // FirstOrDefault yields null and the setter stops after clearing the selection.
            LoadAppEvents(obj.AppId);
            _currentPoint = obj;
            SelectedEvent = PossibleEvents.FirstOrDefault(el => el.EventId == _currentPoint.EventId);
        }
    }

    /// <summary>
    /// AppEventUpdated
    /// </summary>
    public class AppEventUpdated : PubSubEvent<DeviceAppEventVm>
    {

    }
}
