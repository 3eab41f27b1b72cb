/*
 * Builds the property-grid rows for a DeviceServiceProviderVm: name, extension, contract and
 * comment rows under Definition, followed by a Parameters row bound to ServiceParameters. The
 * descriptors come from TypeDescriptor, and only the name, comment and parameters rows follow the
 * view model's ReadOnly flag.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using System.Collections.Generic;
using BrivoVia.EditorsModule.ViewModels.Controls;
using System.ComponentModel;

namespace BrivoVia.EditorsModule.ModelProperties
{
    public class ServiceProviderProperties : TypeDescriptorFactory
    {
        /// <summary>
        /// Called when to get the property models from a 'primary data object'.
        /// </summary>
        /// <returns>An <see cref="IList{IPropertyModel}"/> with 'property model' objects.</returns>
        protected override IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            // Get the state object for the specified data object
            DeviceServiceProviderVm item = dataObject as DeviceServiceProviderVm;
            // A null data object, or one of any other type, falls through to the base factory.
            if (item != null)
            {

                // Get the descriptor for the state object
                PropertyDescriptorCollection descriptor = TypeDescriptor.GetProperties(item);

                // Descriptors are fetched by name string. If the view model had no property of
                // that name, the collection indexer would return null, and that null would be
                // handed to the row.
                CustomPropertyModel name = new CustomPropertyModel(item, descriptor["Name"], "Name", "Definition", "Provider name")
                {
                    CustomIsValueReadOnly = item.ReadOnly,
                    CustomValueTemplateKey = PropertyEditorKeys.ElementNameValueTemplateKey,
                    Command = item.LostFocusCommand
                };

                // The extension and contract rows are shown but can never be edited from the grid.
                CustomPropertyModel extension = new CustomPropertyModel(item, descriptor["Extension"], "Extension", "Definition", "Provider extension")
                { CustomIsValueReadOnly = true };

                CustomPropertyModel contract = new CustomPropertyModel(item, descriptor["Contract"], "Contract", "Definition", "Provider contract ")
                { CustomIsValueReadOnly = true };

                CustomPropertyModel comment = new CustomPropertyModel(item, descriptor["Comment"], "Comment", "Definition", "Short provider description")
                { CustomIsValueReadOnly = item.ReadOnly };

                // Order here is display order: name, extension, contract and comment, then
                // parameters.
                var result = new List<IPropertyModel>() { name, extension, contract, comment };

                var parameters = new CustomPropertyModel(item, descriptor["ServiceParameters"], "Parameters", "Parameters", "ServiceParameters")
                {
                    CustomIsValueReadOnly = item.ReadOnly
                };
                result.Add(parameters);

                return result;



            }

            return base.GetPropertyModels(dataObject, request);

        }
    }
}
