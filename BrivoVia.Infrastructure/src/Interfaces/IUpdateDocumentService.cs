/*
 * Contract that refreshes documents after project changes: app-block and device connectors,
 * deletions, renames, and every document at once.
 */
using BrivoVia.Infrastructure.Events.Editors;
using BrivoVia.Infrastructure.Events.ProjectExplorer;

namespace BrivoVia.Infrastructure.Interfaces
{
    public interface IUpdateDocumentService
    {
        void AppBlockConnectorsUpdate(ApplicationElementInfo aeInfo);
        void DeviceConnectorUpdate(ApplicationElementInfo aeInfo, bool deleteConnections);
        void UpdateAfterDeleteEvent(ModifiedElementInfo aeInfo);
        void RenameProjectElementAutoUpdate(ProjectElementInfo peInfo);
        void AllDocumentsUpdate();
    }
}
