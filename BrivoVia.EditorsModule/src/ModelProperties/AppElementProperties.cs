/*
 * Builds the property-grid rows for a device application element view model, and for a block adds
 * one row per block setting. GetPropertyModels casts the incoming object and reads its descriptors
 * through TypeDescriptor. It wraps chosen descriptors in CustomPropertyModel rows and returns them
 * in list order. Any other object, null included, falls through to the base factory's default
 * rows.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using BrivoVia.EditorsModule.ViewModels.Controls;
using System.Collections.Generic;
using System.ComponentModel;

namespace BrivoVia.EditorsModule.ModelProperties
{
    public class AppElementProperties : TypeDescriptorFactory
    {
        protected override IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            var deviceAppElementVm = dataObject as DeviceAppElementVm;
            if (deviceAppElementVm != null)
            {
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(deviceAppElementVm);

                IList<IPropertyModel> propertyModels = new List<IPropertyModel>
                {
                    new CustomPropertyModel(deviceAppElementVm, properties["Name"], "Name", "Definition", "Block Name")
                    {
                        // The element's ReadOnly flag is copied into the row as a bool when the
                        // list is built, so toggling it later only takes effect once this factory
                        // is asked for rows again.
                        CustomIsValueReadOnly = deviceAppElementVm.ReadOnly,
                        CustomValueTemplateKey = PropertyEditorKeys.ElementNameValueTemplateKey,
                        Command = deviceAppElementVm.LostFocusCommand
                    },
                    new CustomPropertyModel(deviceAppElementVm, properties["TypeName"], "Type", "Definition", "Type")
                    {CustomIsValueReadOnly = true},
                    new CustomPropertyModel(deviceAppElementVm, properties["Comment"], "Comment", "Definition",
                        "Short block description")
                        {CustomIsValueReadOnly = deviceAppElementVm.ReadOnly}
                };

                // This test is reached only by objects that already passed the DeviceAppElementVm
                // cast. A block therefore gets the three definition rows first and its setting
                // rows after them.
                if (dataObject is DeviceAppBlockVm)
                {
                    var blockVm = dataObject as DeviceAppBlockVm;
                    foreach (var blockSetting in blockVm.BlockSettings)
                    {

                        // Each setting row edits that setting's own Name property and is labelled
                        // with the name it had at build time. For example, a setting named "Speed"
                        // appears as a "Speed" row under Settings, read-only whenever the block
                        // is.
                        propertyModels.Add(new CustomPropertyModel(blockSetting, TypeDescriptor.GetProperties(blockSetting)["Name"],
                            blockSetting.Name, "Settings", "Application block public setting")
                            {CustomIsValueReadOnly = blockVm.ReadOnly} );
                    }
                }

                return propertyModels;
            }

            return base.GetPropertyModels(dataObject, request);
        }
    }
}
