/*
 * Declares a selectable page that loads from and saves to a service contract.
 */
using BrivoVia.Infrastructure.Models.SC;

namespace BrivoVia.EditorsModule.Interfaces
{
    public interface IServiceInterfacePage
    {
        bool IsSelected { get; set; }
        bool IsReadOnly { get; set; }

        void LoadContent(BrivoViaServiceContract module);
        void SaveContent(BrivoViaServiceContract module);
    }
}
