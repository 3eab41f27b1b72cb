/*
 * Builds the property-grid rows for a device view model: six fixed rows, then a Deploy Path row
 * whose description depends on the device platform. Whichever branch runs, the result has seven
 * rows, and the deploy path follows the same read-only rule. Objects of other types go to the base
 * factory.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BrivoVia.EditorsModule.ModelProperties
{
    public class DeviceProperties : TypeDescriptorFactory
    {
        protected override IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            var diagram = dataObject as DeviceExViewModel;
            if (diagram != null)
            {
                var props = TypeDescriptor.GetProperties(diagram);

                // Every row except Type follows the device's ReadOnly flag, copied at build time;
                // Type is always read-only. The name row also carries the view model's
                // LostFocusCommand alongside the element-name template.
                var propertyModels = new List<IPropertyModel>
                {
                    new CustomPropertyModel(diagram,props["DeviceName"], "Name", "Definition", "Device instance name")
                        {CustomIsValueReadOnly = diagram.ReadOnly, CustomValueTemplateKey = PropertyEditorKeys.ElementNameValueTemplateKey, Command = diagram.LostFocusCommand},
                    new CustomPropertyModel(diagram, props["DeviceType"], "Type", "Definition", "Device type")
                        {CustomIsValueReadOnly = true},
                    new CustomPropertyModel(diagram, props["Comment"], "Comment", "Definition", "Short device description")
                        {CustomIsValueReadOnly = diagram.ReadOnly},
                    new CustomPropertyModel(diagram, props["Active"], "Active", "Definition", "When disabled applications will not run on device")
                        {CustomIsValueReadOnly = diagram.ReadOnly},
                    new CustomPropertyModel(diagram, props["Platform"], "Platform", "Properties", "Device platform")
                        {CustomIsValueReadOnly = diagram.ReadOnly},
                    new CustomPropertyModel(diagram, props["Ip"], "Ip", "Properties", "Device Ip address")
                        {CustomIsValueReadOnly = diagram.ReadOnly}
                };
                // Platform is read once while the rows are built. After the Platform row is
                // changed, the Deploy Path description keeps its old text until rows are built
                // again.
                if (diagram.Platform == BrivoViaDevicePlatform.raspbian || diagram.Platform == BrivoViaDevicePlatform.pixtend_v2)
                {
                    // The note says the home prefix is added automatically. Entering BrivoVia or
                    // /home/userName/BrivoVia both end up at /home/userName/BrivoVia.
                    // Environment.NewLine splits the text into lines.
                    string note = $"/home/userName/ path automatically added in your deploy path.{Environment.NewLine} For example: if user write /home/userName/BrivoVia in deploy path then project will copy at /home/userName/BrivoVia this path. {Environment.NewLine} If user write 'BrivoVia' in deploy path then project also depoly at /home/userName/BrivoVia path.";

                    propertyModels.Add(new CustomPropertyModel(diagram, props["DeployPath"], "Deploy Path", "Properties",
                       note)
                    { CustomIsValueReadOnly = diagram.ReadOnly });
                }
                else
                {
                    // Any platform other than raspbian and pixtend_v2 gets this generic
                    // description. Only the description text differs between the two branches; the
                    // bound property and read-only rule are the same.
                    propertyModels.Add(new CustomPropertyModel(diagram, props["DeployPath"], "Deploy Path", "Properties",
                        "Default path where the Apps will be deployed")
                    { CustomIsValueReadOnly = diagram.ReadOnly });
                }

                return propertyModels;
            }

            return base.GetPropertyModels(dataObject, request);
        }
    }
}
