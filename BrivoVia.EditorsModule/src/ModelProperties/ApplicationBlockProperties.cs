/*
 * Builds three fixed property-grid rows for an application block view model and defers every other
 * object to the base factory.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using BrivoVia.EditorsModule.ViewModels.Controls;
using System.Collections.Generic;
using System.ComponentModel;

namespace BrivoVia.EditorsModule.ModelProperties
{
    public class ApplicationBlockProperties : TypeDescriptorFactory
    {
        protected override IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            var appBlockVm = dataObject as ApplicationBlockVm;
            if (appBlockVm != null)
            {
                var properties = TypeDescriptor.GetProperties(appBlockVm);

                // The read-only flags are constants, not taken from the block. The type shown
                // under the "Name" label and the Target are never editable, while Comment always
                // is.
                return new List<IPropertyModel>
                {
                    new CustomPropertyModel(appBlockVm, properties["ApplicationType"], "Name", "Definition", "Application block type")
                        {CustomIsValueReadOnly = true},
                    new CustomPropertyModel(appBlockVm, properties["Comment"], "Comment", "Definition",
                        "Short application block description"){CustomIsValueReadOnly = false},
                    new CustomPropertyModel(appBlockVm, properties["Target"], "Target", "Definition",
                        "Application block target runtime"){CustomIsValueReadOnly = true}
                };
            }

            // A null dataObject also fails the cast and reaches this call.
            return base.GetPropertyModels(dataObject, request);
        }
    }
}
