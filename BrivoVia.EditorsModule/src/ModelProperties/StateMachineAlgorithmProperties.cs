using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using System.Collections.Generic;
using BrivoVia.EditorsModule.ViewModels.Controls;
using System.ComponentModel;

namespace BrivoVia.EditorsModule.ModelProperties
{
    /// <summary>
    /// Property grid factory for state-machine algorithms. No ReadOnly flag is consulted here, so
    /// name and comment stay editable.
    /// </summary>
    public class StateMachineAlgorithmProperties : TypeDescriptorFactory
    {
        /// <summary>
        /// Called when to get the property models from a 'primary data object'.
        /// </summary>
        /// <returns>An <see cref="IList{IPropertyModel}"/> with 'property model' objects.</returns>
        protected override IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            // Get the state object for the specified data object
            StateMachineAlgorithmVm item = dataObject as StateMachineAlgorithmVm;
            if (item != null)
            {

                // Get the descriptor for the state object
                PropertyDescriptorCollection descriptor = TypeDescriptor.GetProperties(item);

                // CustomIsValueReadOnly is not set, so editability of the name depends on the
                // property model's default.
                CustomPropertyModel name = new CustomPropertyModel(item, descriptor["Name"], "Name", "Definition", "Algorithm name")
                {
                    CustomValueTemplateKey = PropertyEditorKeys.ElementNameValueTemplateKey,
                    Command = item.LostFocusCommand
                };

                var result = new List<IPropertyModel>() { name };

                CustomPropertyModel commnet = new CustomPropertyModel(item, descriptor["Comment"], "Comment", "Definition", "Description")
                { CustomIsValueReadOnly = false };
                result.Add(commnet);

                // The algorithm type is shown but never editable here.
                CustomPropertyModel typ = new CustomPropertyModel(item, descriptor["Type"], "Type", "Definition", "Alogrithm type")
                {
                    CustomIsValueReadOnly = true
                };

                result.Add(typ);

                // Rows appear in the order name, comment, type.
                return result;

            }

            return base.GetPropertyModels(dataObject, request);

        }
    }
}
