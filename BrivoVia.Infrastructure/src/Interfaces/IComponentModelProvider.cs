/*
 * Contract that looks up models from type strings: a device model, an app for a runtime type on a
 * device, an application block, and the AppTarget for a qualified application block name.
 */
using BrivoVia.Editors.Infrastructure.ABDefinition;
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.Infrastructure.Interfaces
{
    public interface IComponentModelProvider
    {
        BrivoViaDevice GetDeviceModelFromDeviceType(string type);
        App GetAppFromRuntimeType(string type, BrivoViaDevice device);
        ApplicationBlock GetModelFromApplicationBlockType(string type);
        AppTarget GetAppTargetFromApplicationBlockName(string qualifiedAppBlockName);
    }
}
