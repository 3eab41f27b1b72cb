/*
 * Property grid tool window. AttachToObject chooses a TypeDescriptorFactory for the selected
 * object's runtime type and exposes the object itself, so a bound grid can show the matching
 * property set.
 */
using System.ComponentModel.Composition;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using BrivoVia.EditorsModule.ModelProperties;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Editors.Infrastructure.Interfaces;
using BrivoVia.Infrastructure.Common;
using BrivoVia.Infrastructure.Interfaces;
using NorvaRio.ViewModels;
using Prism.Mvvm;

namespace BrivoVia.EditorsModule.ViewModels
{
    [Export]
    [Export(typeof(IPropertyGrid))]
    public class PropertiesViewModel : ToolItemViewModel, IPropertyGrid
    {
        public const string SerializationIdText = "PropertiesToolWindow";

        /// <summary>
        /// Both fields are changed only through their properties, so each assignment goes through
        /// SetProperty and raises a change notification.
        /// </summary>
        private object _attachedObject;
        private TypeDescriptorFactory _propertyProvider;

        public PropertiesViewModel()
        {
            DefaultDockSide = ToolItemDockSide.Right;
            SerializationId = SerializationIdText; // Unique ID used for serialization/deserialization
            Title = "Properties";
        }

        public TypeDescriptorFactory PropertyProvider
        {
            get => _propertyProvider;
            set => SetProperty(ref _propertyProvider, value);
        }

        public object AttachedObject
        {
            get => _attachedObject;
            set => SetProperty(ref _attachedObject, value);
        }

        /// <summary>
        /// Checks types in order and the first match wins. A type that also matches a later check
        /// never reaches it. Null or an unrecognised object leaves PropertyProvider null, but the
        /// object is still attached.
        /// </summary>
        public void AttachToObject(object attachedObject)
        {
            if (attachedObject is IProjectItemViewModel)
            {
                PropertyProvider = new ProjectItemProperties();
            }
            else if (attachedObject is MappingEditorViewModel)
            {
                PropertyProvider = new MappingMemoryProperties();
            }
            else if (attachedObject is ApplicationBlockVm)
            {
                PropertyProvider = new ApplicationBlockProperties();
            }
            else if (attachedObject is InterfaceEventModel)
            {
                PropertyProvider = new InterfaceEventProperties();
            }
            else if (attachedObject is InterfaceVariableModel)
            {
                PropertyProvider = new InterfaceDataProperties();
            }
            else if (attachedObject is StateMachineStateVm)
            {
                PropertyProvider = new StateMachineStateProperties();
            }
            else if (attachedObject is StateMachineTransitionVm)
            {
                PropertyProvider = new StateMachineTransitionProperties();
            }
            else if (attachedObject is EnvironmentViewModel)
            {
                PropertyProvider = new RunEnvironmentProperties();
            }
            else if (attachedObject is DeviceEditorExViewModel)
            {
                // DeviceEditorExViewModel and DeviceExViewModel share the same DeviceProperties
                // provider.
                PropertyProvider = new DeviceProperties();
            }
            else if (attachedObject is DeviceExViewModel)
            {
                PropertyProvider = new DeviceProperties();
            }
            else if (attachedObject is DeviceServiceProviderVm)
            {
                PropertyProvider = new ServiceProviderProperties();
            }
            else if (attachedObject is DeviceServiceVm)
            {
                PropertyProvider = new ServiceProperties();
            }
            else if (attachedObject is DeviceAppVm)
            {
                PropertyProvider = new AppProperties();
            }
            else if (attachedObject is DeviceAppElementVm)
            {
                PropertyProvider = new AppElementProperties();
            }
            else if (attachedObject is ApplicationBlockElementVm<InterfaceViewModel> || attachedObject is ApplicationBlockElementVm<IoBlockViewModel>)
            {
                PropertyProvider = new ApplicationElementProperties();
            }
            else if (attachedObject is StateMachineAlgorithmVm)
            {
                PropertyProvider = new StateMachineAlgorithmProperties();
            }
            else
            {
                PropertyProvider = null;
            }
            // The provider is set before the object, so anything reacting to the AttachedObject
            // change already sees the provider that matches it.
            AttachedObject = attachedObject;
        }
    }
}
