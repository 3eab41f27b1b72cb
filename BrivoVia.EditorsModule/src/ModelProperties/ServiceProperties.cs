/*
 * Builds the property-grid rows shown for a DeviceServiceVm. The factory reads the object's
 * component-model property descriptors and wraps five of them in CustomPropertyModel rows: name,
 * type, provider and comment under Definition, then the service parameters under their own
 * category. Any other object falls back to the base factory.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using System.Collections.Generic;
using BrivoVia.EditorsModule.ViewModels.Controls;
using System.ComponentModel;

namespace BrivoVia.EditorsModule.ModelProperties
{
    public class ServiceProperties : TypeDescriptorFactory
    {
        /// <summary>
        /// Called when to get the property models from a 'primary data object'.
        /// </summary>
        /// <returns>An <see cref="IList{IPropertyModel}"/> with 'property model' objects.</returns>
        protected override IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            // Get the state object for the specified data object
            DeviceServiceVm item = dataObject as DeviceServiceVm;
            // Any data object that is not a DeviceServiceVm, including null, skips this branch and
            // gets the base factory's models.
            if (item != null)
            {

                // Get the descriptor for the state object
                PropertyDescriptorCollection descriptor = TypeDescriptor.GetProperties(item);

                // The name row can be edited unless the view model is ReadOnly. It uses the
                // element-name template and carries the view model's LostFocusCommand.
                CustomPropertyModel name = new CustomPropertyModel(item, descriptor["Name"], "Name", "Definition", "Service name")
                {
                    CustomIsValueReadOnly = item.ReadOnly,
                    CustomValueTemplateKey = PropertyEditorKeys.ElementNameValueTemplateKey,
                    Command = item.LostFocusCommand
                };

                // The type and provider rows are always read-only, whatever the ReadOnly flag
                // says.
                CustomPropertyModel typeName = new CustomPropertyModel(item, descriptor["TypeName"], "Type", "Definition", "Service type")
                { CustomIsValueReadOnly = true };

                CustomPropertyModel provider = new CustomPropertyModel(item, descriptor["Provider"], "Provider", "Definition", "Provider name")
                {CustomIsValueReadOnly = true };

                CustomPropertyModel comment = new CustomPropertyModel(item, descriptor["Comment"], "Comment", "Definition", "Short service description")
                { CustomIsValueReadOnly = item.ReadOnly };

                var result = new List<IPropertyModel>() { name,  typeName, provider, comment };

                // Parameters are appended after the four Definition rows, so they appear last in
                // their own Parameters category.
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
