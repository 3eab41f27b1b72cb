/*
 * Picks the WPF data template for an interface event connector according to its connector type,
 * looking the template up by key in the container's resources.
 */
using System.Windows;
using System.Windows.Controls;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;

namespace BrivoVia.EditorsModule.Selectors
{
    public class EventConnectorSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var el = container as FrameworkElement;
            // Returns null for items that are not connectors or containers that are not framework
            // elements, leaving template choice to WPF.
            if (el == null || !(item is InterfaceEventConnectorVm))
            {
                return null;
            }

            switch (((InterfaceEventConnectorVm)item).ConnectorType)
            {
                case EConnectorType.Empty:
                    return el.FindResource("EDEventEmptyTemplate") as DataTemplate;

                case EConnectorType.EventConnection:
                    return el.FindResource("EDEventConnectionTemplate") as DataTemplate;

                case EConnectorType.DataConnection:
                    return el.FindResource("EDDataConnectionTemplate") as DataTemplate;

                // Any other connector type falls back to the empty template.
                default:
                    return el.FindResource("EDEventEmptyTemplate") as DataTemplate;
            }
        }
    }
}
