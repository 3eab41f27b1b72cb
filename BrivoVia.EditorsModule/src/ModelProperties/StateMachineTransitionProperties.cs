using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using System.Collections.Generic;
using BrivoVia.EditorsModule.ViewModels.Controls;
using System.ComponentModel;


namespace BrivoVia.EditorsModule.ModelProperties
{
    /// <summary>
    /// Property grid factory for state-machine transitions. Both rows follow the transition's
    /// ReadOnly flag.
    /// </summary>
    public class StateMachineTransitionProperties : TypeDescriptorFactory
    {
        /// <summary>
        /// Called when to get the property models from a 'primary data object'.
        /// </summary>
        /// <returns>An <see cref="IList{IPropertyModel}"/> with 'property model' objects.</returns>
        protected override IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            // Get the state object for the specified data object
            StateMachineTransitionVm item = dataObject as StateMachineTransitionVm;
            if (item != null)
            {

                // Get the descriptor for the state object
                PropertyDescriptorCollection descriptor = TypeDescriptor.GetProperties(item);

                CustomPropertyModel name = new CustomPropertyModel(item, descriptor["Name"], "Name", "Definition", "Transition name")
                {
                    CustomIsValueReadOnly = item.ReadOnly,
                    CustomValueTemplateKey = PropertyEditorKeys.ElementNameValueTemplateKey,
                    Command = item.LostFocusCommand
                };

                // No display name; the condition appears under the "Transition condition" category
                // only.
                CustomPropertyModel condition = new CustomPropertyModel(item, descriptor["Condition"], "", "Transition condition", "")
                { CustomIsValueReadOnly = item.ReadOnly };


                return new List<IPropertyModel>() { name, condition };

            }

            return base.GetPropertyModels(dataObject, request);

        }
    }
}
