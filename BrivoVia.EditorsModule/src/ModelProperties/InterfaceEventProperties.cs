/*
 * Builds four property-grid rows for an interface event model: name, type, comment and the
 * associated data fields. Name, Type and Comment follow the model's ReadOnly flag. With is always
 * read-only, so it is shown but never edited through this grid. Other objects go to the base
 * factory.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.ModelProperties
{
    public class InterfaceEventProperties : TypeDescriptorFactory
    {
        protected override IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            var model = dataObject as InterfaceEventModel;
            if (model!= null)
            {
                var props = TypeDescriptor.GetProperties(model);

                var propertyModels = new List<IPropertyModel>
                {
                    new CustomPropertyModel(model, props["EventName"], "Name", "Definition", "Event name")
                    {
                        // Only the name row carries the LostFocusCommand and a custom template.
                        // The type and comment rows set neither.
                        CustomIsValueReadOnly = model.ReadOnly,
                        CustomValueTemplateKey = PropertyEditorKeys.ElementNameValueTemplateKey,
                        Command = model.LostFocusCommand
                    },
                    new CustomPropertyModel(model, props["EventType"], "Type", "Definition", "Event type")
                        {CustomIsValueReadOnly = model.ReadOnly},
                    new CustomPropertyModel(model, props["EventComment"], "Comment", "Definition", "Description")
                        {CustomIsValueReadOnly = model.ReadOnly},
                    new CustomPropertyModel(model, props["With"], "With", "Definition", "Data fields associated with this event")
                        {CustomIsValueReadOnly = true}
                };

                return propertyModels;
            }

            return base.GetPropertyModels(dataObject, request);
        }
    }
}
