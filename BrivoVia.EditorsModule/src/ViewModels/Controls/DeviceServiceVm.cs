/*
 * View model for one device service that a property grid can bind to, validate and edit. It loads
 * from either of two model shapes and saves back to one of them. Every edit marks the editor dirty
 * through an event, except while the Loading flag is set. Renames are checked by publishing an
 * AppElementRename event, and a subscriber is expected to write the result into IsError. On losing
 * focus with a bad name, the view model keeps trying suffixed names until IsError clears, then
 * stores the accepted name.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Input;
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Models.SC;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceServiceVm : BindableBase,IDataErrorInfo
    {
        private string _Id;
        /// <summary>
        /// While true, property setters skip rename validation and the dirty event. Every load
        /// method sets it and resets it to false at the end.
        /// </summary>
        public bool Loading;
        private bool _isSelected;
        private string _name;
        private string _typeName;
        private string _comment;
        private string _provider;
        readonly IEventAggregator _eventAggregator;
        private string _qualifiedName;

        public Guid EditorId { get; set; }
        public Guid DeviceId { get; set; }
        public Guid ProviderId { get; set; }
        public Guid ServiceId { get; set; }

        /// <summary>
        /// The setter rebuilds QualifiedName as provider + "." + name before it stores the new
        /// name. For example, provider "Net" and value "Rx" give "Net.Rx".
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {

                QualifiedName = _provider + "." + value;
                // During loading the name is taken as it is, without publishing a rename check.
                if (!Loading)
                {
                    IsValidName(value);
                }

                SetPropertyEx(ref _name, value);
            }
        }

        public string ID
        {
            get
            {
                return _Id;
            }
            set
            {
                SetProperty(ref _Id, value);
            }
        }

        public string TypeName
        {
            get { return _typeName; }
            set { SetPropertyEx(ref _typeName, value); }
        }

        public string Comment
        {
            get { return _comment; }
            set { SetPropertyEx(ref _comment, value); }
        }

        /// <summary>
        /// QualifiedName is refreshed after the provider is stored, so it combines the new provider
        /// with the current _name.
        /// </summary>
        public string Provider
        {
            get { return _provider; }
            set
            {
                SetPropertyEx(ref _provider, value);
                QualifiedName = _provider + "." + _name;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        /// <summary>
        /// Plain property with no change notification. It reports whether the last rename check
        /// found the name invalid and drives the indexer's "Name" error.
        /// </summary>
        public bool IsError { get; set; }

        public bool IsInput { get; set; }
        public bool ReadOnly { get; set; }

        public string QualifiedName
        {
            get { return _qualifiedName; }
            set { SetProperty(ref _qualifiedName, value); }
        }

        public ParametersVm ServiceParameters { get; set; }
        [Import]
        private IComponentResolver ComponentResolver { get; set; }
        [Import]
        private IModelProvider ModelProvider { get; set; }
        [Import]
        private IDependency Dependency { get; set; }

        [ImportingConstructor]
        public DeviceServiceVm(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            ServiceParameters = new ParametersVm();
            LostFocusCommand = new DelegateCommand<string>(OnLostFocusCommand);
        }

        /// <summary>
        /// Only publishes the candidate name with this device and service id. The outcome arrives
        /// through IsError, set by whichever subscriber handles the event.
        /// </summary>
        private void IsValidName(string value)
        {
            var info = new AppElementInfo() {DeviceId = DeviceId, NewName = value, ElementId = ServiceId, ElementType = AppElementName.Service};
            _eventAggregator.GetEvent<AppElementRename>().Publish(info);
        }
               
        /// <summary>
        /// Loading is set to true so that assigning Name here does not publish another rename
        /// check. If IsError is set, names obj_1, obj_2, … are tried until a check clears IsError.
        /// For example, "Temp" rejected, then "Temp_1" rejected, then "Temp_2" accepted gives Name
        /// "Temp_2". The loop exits only if a subscriber resets IsError during Publish.
        /// </summary>
        private void OnLostFocusCommand(string obj)
        {
              Loading = true;
              var tempname = obj;
              if (IsError)
              {
                  var prefix = obj + "_";
                  var id = 1;
                  do
                  {
                    tempname = prefix + id;
                  IsValidName(tempname);
                  id++;
                  }
                  while (IsError);
              }

              Name = tempname;
            // Publishes a ProviderServices notice for the owning provider once the service name is
            // settled.
            _eventAggregator.GetEvent<AppElementRename>().Publish(new AppElementInfo() {DeviceId = DeviceId, ElementId = ProviderId, ElementType = AppElementName.ProviderServices});
              Loading = false;
              }


        /// <summary>
        /// Loads from the device-definition Service, where direction is the string "In" or another
        /// value and TypeName comes from service.TypeName. Loading suppresses validation and dirty
        /// events for the whole load.
        /// </summary>
        public void LoadFromModel(Editors.Infrastructure.Models.DeviceDefinition.Service service,string versionNumber)
        {
            Loading = true;
            Name = service.Name;
            TypeName = service.TypeName;
            Comment = service.Comment;
            Provider = service.ProviderName;
            IsInput = service.Direction == "In";

            foreach (var p in service.Parameter)
            {
                var myParameter = new ParameterVm();
                myParameter.Initialize(_eventAggregator,EditorId);
                myParameter.LoadFrom(p,versionNumber);
                ServiceParameters.Add(myParameter);
                // Runs on every iteration, but the result is that ID holds the first parameter's
                // value. With no parameters, ID keeps its previous value.
                if (ServiceParameters.Count > 0)
                {
                    ID = ServiceParameters[0].Value;
                }
            }
            Loading = false;
        }
        /// <summary>
        /// Overload for the infrastructure Service model. Direction comes from ServiceType.In, and
        /// TypeName is taken from service.Name, not from a separate type name.
        /// </summary>
        public void LoadFromModel(Service service, string providerName, string versionNumber)
        {
            Loading = true;
            Name = service.Name;
            TypeName = service.Name;
            Comment = service.Comment;
            Provider = providerName;
            IsInput = service.Type == ServiceType.In;

            foreach (var p in service.Parameters)
            {
                var myParameter = new ParameterVm();
                myParameter.Initialize(_eventAggregator, EditorId);
                myParameter.LoadFrom(p, versionNumber);
                ServiceParameters.Add(myParameter);
                if (ServiceParameters.Count > 0)
                {
                    ID = ServiceParameters[0].Value;
                }
            }

            Loading = false;

        }

        /// <summary>
        /// Used when the owning provider is renamed. QualifiedName is recomputed without marking
        /// the editor dirty.
        /// </summary>
        public void UpdateProvider(string provider)
        {
            Loading = true;
            Provider = provider;
            Loading = false;
        }

        /// <summary>
        /// Copies fields and parameters into item. Parameters are appended to item.Parameter
        /// without clearing it first, so item is expected to start empty.
        /// </summary>
        public void SaveToModel(ref Editors.Infrastructure.Models.DeviceDefinition.Service item)
        {
            item.Name = Name;
            item.TypeName = TypeName;
            item.ProviderName = Provider;
            item.Comment = Comment;
            item.Direction = IsInput ? "In" : "Out";
            foreach (var p in ServiceParameters)
            {
                item.Parameter.Add(new Editors.Infrastructure.Models.DeviceDefinition.Parameter()
                {
                    Name = p.Name, Value = p.Value, Comment = p.Comment
                    , AllowedValues = p.AllowedValues, Range = p.Range,DataType = p.DataType
                });

            }
            if (ServiceParameters.Count > 0)
            {
                ID = ServiceParameters[0].Value;
            }
        }
        /// <summary>
        /// Wraps SetProperty and publishes EditorGotDirty only when the value actually changed and
        /// no load is in progress.
        /// </summary>
        protected bool SetPropertyEx<T>(ref T storage, T value, string propertyName = null)
        {
            var retval =  SetProperty(ref storage, value, propertyName);
            if (retval && !Loading)
            {
                _eventAggregator.GetEvent<EditorGotDirty>().Publish(EditorId);
            }

            return retval;
        }

        #region IDataErrorInfo interface implementation

        /// <summary>
        /// Only the "Name" column can report an error, and only while IsError is true.
        /// </summary>
        public string this[string columnName] => columnName == "Name" ? (IsError ? "Wrong name" : null) : null;

        public string Error { get; }

        #endregion

        public ICommand LostFocusCommand { get; set; }

    }
}
