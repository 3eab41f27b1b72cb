/*
 * Supplies the property-grid rows for a StateMachineStateVm. These are a name row with the
 * element-name template and LostFocusCommand, an IsStartState row, and rows for entry actions and
 * outgoing transitions placed in their own Actions and Transitions categories. Every row is
 * read-only exactly when the view model's ReadOnly flag is set, and other objects get the base
 * factory's models.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using System.Collections.Generic;
using BrivoVia.EditorsModule.ViewModels.Controls;
using System.ComponentModel;

namespace BrivoVia.EditorsModule.ModelProperties
{
    public class StateMachineStateProperties : TypeDescriptorFactory
    {
        /// <summary>
        /// Called when to get the property models from a 'primary data object'.
        /// </summary>
        /// <returns>An <see cref="IList{IPropertyModel}"/> with 'property model' objects.</returns>
        protected override IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            // Get the state object for the specified data object
            StateMachineStateVm item = dataObject as StateMachineStateVm;
            // A null or foreign data object skips straight to the base factory.
            if (item != null)
            {

                // Get the descriptor for the state object
                PropertyDescriptorCollection descriptor = TypeDescriptor.GetProperties(item);

                CustomPropertyModel name = new CustomPropertyModel(item, descriptor["Name"], "Name", "Definition", "State name")
                {
                    CustomIsValueReadOnly = item.ReadOnly,
                    CustomValueTemplateKey = PropertyEditorKeys.ElementNameValueTemplateKey,
                    Command = item.LostFocusCommand
                };

                // The StartState descriptor is shown under the IsStartState label.
                CustomPropertyModel startState = new CustomPropertyModel(item, descriptor["StartState"], "IsStartState", "Definition", "Start state when checked")
                { CustomIsValueReadOnly = item.ReadOnly };

                // The actions and transitions rows get empty display names and descriptions, so
                // only the category argument tells them apart.
                CustomPropertyModel actions = new CustomPropertyModel(item, descriptor["EntryActions"], "", "Actions", "")
                { CustomIsValueReadOnly = item.ReadOnly };

                CustomPropertyModel trans = new CustomPropertyModel(item, descriptor["OutTransitions"], "", "Transitions", "")
                { CustomIsValueReadOnly = item.ReadOnly };

                return new List<IPropertyModel>() { name, startState, actions, trans};

            }

            return base.GetPropertyModels(dataObject, request);

        }
    }
}
