/*
 * Contract for writing a start file for an app under a given file name and device platform,
 * reporting success as a bool.
 */
using BrivoVia.Editors.Infrastructure.Models.DeviceDefinition;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.Infrastructure.Interfaces.Build
{
    public interface IStartFileCreator
    {
        bool CreateStartFile(App app, string fileName, BrivoViaDevicePlatform platform);
    }
}
