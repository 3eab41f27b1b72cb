/*
 * View model for a service provider shown as an element on the device application canvas.
 * LoadFromProvider mirrors the provider's services as binding points. AddService and RemoveService
 * keep those points in step with the services, and UpdateBindings refreshes point names from them.
 * A service marked as input becomes an output point, and the reverse also holds. Checking the
 * provider publishes AppProvidersChanged.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using BrivoVia.EditorsModule.Events;
using BrivoVia.Infrastructure;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.ViewModels.Controls
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class DeviceAppProviderVm : DeviceAppElementVm
    {
        private bool _isChecked;

        /// <summary>
        /// AppProvidersChanged is published on every assignment, even while Loading is set; only
        /// the AppChanged notice is suppressed during loading.
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                SetProperty(ref _isChecked, value);
                EventAggregator.GetEvent<AppProvidersChanged>().Publish(new ProviderInfo { AppId = AppId, ServiceName = Name, IsChecked = _isChecked });
                NotifyAppChanged();
            }
        }

        /// <summary>
        /// Reads always come from BindedProvider, so it must be set before Name is read.
        /// Assignments still go through the base setter.
        /// </summary>
        public override string Name
        {
            get =>BindedProvider.Name;
        }
        public DeviceServiceProviderVm BindedProvider { get; set; }

        [ImportingConstructor]
        public DeviceAppProviderVm()
        {
        }

        /// <summary>
        /// BindedProvider is assigned before Name so that later reads of Name resolve.
        /// </summary>
        public void LoadFromProvider(DeviceServiceProviderVm provider)
        {
            Loading = true;
            BindedProvider = provider;
            Name = provider.Name;
            TypeName = provider.Contract;
            foreach (var deviceService in provider.Services)
            {
                var bindingPointVm = new DeviceAppBindingPointVm(false, EventAggregator, BindingTargetType.service, EditorType.DeviceEditor)
                {
                    PointQualifiedName = deviceService.QualifiedName,
                    PointName = deviceService.Name,
                    AppId = AppId,
                    IsInput = !deviceService.IsInput,
                    BindedService = deviceService,
                    EditorType = EditorType.DeviceEditor
                };
                // A point's direction is the reverse of its service's: a service with IsInput true
                // is added to OutPoints with IsInput false.
                if (deviceService.IsInput)
                    OutPoints.Add(bindingPointVm);
                else
                    InPoints.Add(bindingPointVm);
            }
            Loading = false;
        }

        /// <summary>
        /// Re-reads the qualified name and name of every point from its bound service, so every
        /// point must have a BindedService.
        /// </summary>
        public void UpdateBindings()
        {
            foreach (var inPoint in InPoints)
            {
                inPoint.PointQualifiedName = inPoint.BindedService.QualifiedName;
                inPoint.PointName = inPoint.BindedService.Name;
            }
            foreach (var outPoint in OutPoints)
            {
                outPoint.PointQualifiedName = outPoint.BindedService.QualifiedName;
                outPoint.PointName = outPoint.BindedService.Name;
            }
        }
      
        /// <summary>
        /// Returns null for a null service or one that does not belong to the bound provider.
        /// Otherwise it returns the new point, added with the same reversed direction as in
        /// LoadFromProvider.
        /// </summary>
        public DeviceAppBindingPointVm AddService(DeviceServiceVm service)
        {
            if (service == null)
                return null;
            if (!BindedProvider.Services.Contains(service))
                return null;

            var bindingPointVm = new DeviceAppBindingPointVm(false, EventAggregator, BindingTargetType.service, EditorType.DeviceEditor)
            {
                PointQualifiedName = service.QualifiedName,
                PointName = service.Name,
                AppId = AppId,
                IsInput = !service.IsInput,
                BindedService = service,
                EditorType = EditorType.DeviceEditor
            };
            if (service.IsInput)
                OutPoints.Add(bindingPointVm);
            else
                InPoints.Add(bindingPointVm);

            return bindingPointVm;
        }

        /// <summary>
        /// Searches InPoints before OutPoints and removes only the first point bound to the
        /// service. Returns that point, or null when none matches.
        /// </summary>
        public DeviceAppBindingPointVm RemoveService(DeviceServiceVm service)
        {
            if (service == null)
                return null;

            var point = InPoints.FirstOrDefault(entry => entry.BindedService == service);
            if (point != null)
            {
                InPoints.Remove(point);
                return point;
            }

            point = OutPoints.FirstOrDefault(entry => entry.BindedService == service);

            if (point != null)
            {
                OutPoints.Remove(point);
                return point;
            }

            return null;
        }

        /// <summary>
        /// Checks the provider without publishing AppChanged; AppProvidersChanged is still
        /// published.
        /// </summary>
        public void InitialySelected()
        {
            Loading = true;
            IsChecked = true;
            Loading = false;
        }
    }
}
