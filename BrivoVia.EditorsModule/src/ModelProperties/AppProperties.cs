/*
 * Builds the property-grid rows for a device app view model, choosing rows by the app's Target and
 * its ShowBootUpEnabled flag. The four definition rows come first, then the optional boot-up row,
 * then the target-specific port and layout rows. An InitSequence row closes the list. With boot-up
 * shown, a UserInterface app gets 9 rows and any other target gets 11; without it, 8 and 10.
 * Objects of any other type go to the base factory.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using BrivoVia.EditorsModule.ViewModels.Controls;
using BrivoVia.Infrastructure.Common;
using System.Collections.Generic;
using System.ComponentModel;

namespace BrivoVia.EditorsModule.ModelProperties
{
    public class AppProperties : TypeDescriptorFactory
    {
        protected override IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            var deviceAppVm = dataObject as DeviceAppVm;
            if (deviceAppVm != null)
            {
                // PropertyDescriptorCollection's string indexer returns null for a name it does
                // not contain, so each key below must match a property TypeDescriptor reports for
                // DeviceAppVm.
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(deviceAppVm);

                // Name and Target are always read-only. Comment and Enabled follow the app's
                // ReadOnly flag as it stands when the rows are built.
                var propertyModels = new List<IPropertyModel>
                {
                    new CustomPropertyModel(deviceAppVm,props["AppName"] ,"Name", "Definition","App name"){CustomIsValueReadOnly = true},
                    new CustomPropertyModel(deviceAppVm,props["Comment"] ,"Comment", "Definition","Short app description"){CustomIsValueReadOnly = deviceAppVm.ReadOnly},
                    new CustomPropertyModel(deviceAppVm,props["Target"] ,"Target", "Definition","App target"){CustomIsValueReadOnly = true},
                    new CustomPropertyModel(deviceAppVm,props["Enabled"] ,"Enabled", "Definition","When disabled applications will not run on device"){CustomIsValueReadOnly = deviceAppVm.ReadOnly}
                };
                // The boot-up row is read-only if either ReadOnly or PlcNextReadOnly is set, so
                // both must be false for it to be edited.
                if (deviceAppVm.ShowBootUpEnabled)
                    propertyModels.Add(new CustomPropertyModel(deviceAppVm, props["BootUpEnabled"], "BootUpEnabled", "Definition", "When disabled applications will not run at startup")
                        { CustomIsValueReadOnly = deviceAppVm.ReadOnly || deviceAppVm.PlcNextReadOnly });

                // UserInterface apps get the management port plus the window Bounds and Grid rows. Every
                // other target gets three ports, ShowWindow and AppEvents instead. Port1 appears
                // in both branches.
                if (deviceAppVm.Target == AppTarget.UserInterface)
                {
                    propertyModels.Add(new CustomPropertyModel(deviceAppVm, props["Port1"], "Management Port", "Definition", "Port used for app management."){CustomIsValueReadOnly = deviceAppVm.ReadOnly, CustomValueTemplateKey = PropertyEditorKeys.ManagementPortValueTemplateKey});
                    // The description asks for four comma-separated values in
                    // Left,Top,Width,Height order; the newline in the string splits the format
                    // onto its own line.
                    propertyModels.Add(new CustomPropertyModel(deviceAppVm, props["Bounds"], "Bounds", "Layout", "Window position and size in following format:\nLeft,Top,Width,Height"){CustomIsValueReadOnly = deviceAppVm.ReadOnly, CustomValueTemplateKey = PropertyEditorKeys.BoundsValueTemplateKey});
                    propertyModels.Add(new CustomPropertyModel(deviceAppVm, props["Grid"], "Grid", "Layout", "Window pannel rows and columns"){CustomIsValueReadOnly = deviceAppVm.ReadOnly, CustomValueTemplateKey = PropertyEditorKeys.GridValueTemplateKey});
                }
                else
                {
                    propertyModels.Add(new CustomPropertyModel(deviceAppVm, props["Port1"], "Management Port", "Definition", "Port used for app management."){CustomIsValueReadOnly = deviceAppVm.ReadOnly, CustomValueTemplateKey = PropertyEditorKeys.ManagementPortValueTemplateKey});
                    // Port2 and Port3 are fixed read-only even when the app is editable, and both
                    // reuse the management-port template key.
                    propertyModels.Add(new CustomPropertyModel(deviceAppVm, props["Port2"], "Monitoring Port", "Definition", "Port used for app monitoring."){CustomIsValueReadOnly = true, CustomValueTemplateKey = PropertyEditorKeys.ManagementPortValueTemplateKey});
                    propertyModels.Add(new CustomPropertyModel(deviceAppVm, props["Port3"], "Reserved Port", "Definition", "Reserved Port."){CustomIsValueReadOnly = true, CustomValueTemplateKey = PropertyEditorKeys.ManagementPortValueTemplateKey});
                    propertyModels.Add(new CustomPropertyModel(deviceAppVm, props["ShowWindow"], "Show window", "Layout", "Show console window for this app"){CustomIsValueReadOnly = deviceAppVm.ReadOnly});
                    propertyModels.Add(new CustomPropertyModel(deviceAppVm, props["AppEvents"], "AppEvents", "Events", "App events"){CustomIsValueReadOnly = deviceAppVm.ReadOnly});
                }

                // The InitSequence row is given empty strings for both its label and its
                // description, unlike every other row built here.
                propertyModels.Add(new CustomPropertyModel(deviceAppVm, props["InitSequence"], "", "Settings", "")
                {CustomIsValueReadOnly = deviceAppVm.ReadOnly});

                return propertyModels;
            }

            return base.GetPropertyModels(dataObject, request);
        }
    }
}
