using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using System.Collections.Generic;
using BrivoVia.EditorsModule.ViewModels.Controls;
using System.ComponentModel;

namespace BrivoVia.EditorsModule.ModelProperties
{
    /// <summary>
    /// Property grid factory for run environments. Editability follows the environment's ReadOnly
    /// flag, read once when the models are built.
    /// </summary>
    public class RunEnvironmentProperties : TypeDescriptorFactory
    {
        /// <summary>
        /// Called when to get the property models from a 'primary data object'.
        /// </summary>
        /// <returns>An <see cref="IList{IPropertyModel}"/> with 'property model' objects.</returns>
        protected override IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            // Get the state object for the specified data object
            EnvironmentViewModel item = dataObject as EnvironmentViewModel;
            if (item != null)
            {

                // Get the descriptor for the state object
                PropertyDescriptorCollection descriptor = TypeDescriptor.GetProperties(item);

                // The descriptor property is EnvironmentName, but the grid labels it "Name".
                // Renaming the view model property breaks this lookup.
                CustomPropertyModel name = new CustomPropertyModel(item, descriptor["EnvironmentName"], "Name", "Definition", "Environment name") 
                {    CustomIsValueReadOnly = item.ReadOnly ,
                     CustomValueTemplateKey = PropertyEditorKeys.ElementNameValueTemplateKey
                };
                CustomPropertyModel comment = new CustomPropertyModel(item, descriptor["Comment"], "Comment", "Definition", "Short environment description")
                { CustomIsValueReadOnly = item.ReadOnly };

                // Any other selection skips this block and gets the base factory's models.
                return new List<IPropertyModel>() { name, comment };

            }

            return base.GetPropertyModels(dataObject, request);

        }
    }
}
