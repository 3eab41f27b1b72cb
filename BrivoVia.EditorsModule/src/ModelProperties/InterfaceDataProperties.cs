/*
 * Builds the property-grid rows for an interface data variable: name, type, array size, initial
 * value and comment, in that order. Every row's read-only state follows the model's ReadOnly flag
 * at build time. A read-only variable therefore yields five uneditable rows. Objects of other
 * types are handed to the base factory.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.ModelProperties
{
    public class InterfaceDataProperties : TypeDescriptorFactory
    {
        protected override IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            var model = dataObject as InterfaceVariableModel;
            if (model!= null)
            {
                var props = TypeDescriptor.GetProperties(model);

                var propertyModels = new List<IPropertyModel>
                {
                    new CustomPropertyModel(model, props["DataName"], "Name", "Definition", "Data name")
                    {
                        // The name row wires LostFocusCommand and the element-name template,
                        // matching the name rows built for devices, app elements and interface
                        // events.
                        CustomIsValueReadOnly = model.ReadOnly,
                        CustomValueTemplateKey = PropertyEditorKeys.ElementNameValueTemplateKey,
                        Command = model.LostFocusCommand
                    }
                };

                // The type row is added in either branch. Only the editable form sets the BrivoVia
                // data-type template; the read-only form sets no custom template.
                if (model.ReadOnly)
                {
                    propertyModels.Add(new CustomPropertyModel(model, props["DataType"], "Type", "Definition", "Data type")
                    {
                        CustomIsValueReadOnly = true
                    });
                    
                }
                else
                {
                    propertyModels.Add(new CustomPropertyModel(model, props["DataType"], "Type", "Definition", "Data type")
                    {
                        CustomIsValueReadOnly = false,
                        CustomValueTemplateKey = PropertyEditorKeys.BrivoViaDataTypeTemplateKey
                    });
                }

                // ArraySize keeps its own template key whether or not the model is read-only,
                // unlike the type row, which sets a template only when editable.
                propertyModels.Add(new CustomPropertyModel(model, props["ArraySize"], "Array Size", "Definition", "Array size")
                {
                    CustomIsValueReadOnly = model.ReadOnly,
                    CustomValueTemplateKey = PropertyEditorKeys.ArraySizeValueTemplateKey
                });

                // The Initial Value and Comment rows set no custom template key.
                propertyModels.Add(new CustomPropertyModel(model, props["InitialValue"], "Initial Value", "Definition", "Initial value")
                {
                    CustomIsValueReadOnly = model.ReadOnly
                });
                propertyModels.Add(new CustomPropertyModel(model, props["Comment"], "Comment", "Definition", "Description")
                {
                    CustomIsValueReadOnly = model.ReadOnly
                });

                return propertyModels;
            }

            // Any object that is not an InterfaceVariableModel, null included, gets the base
            // factory's rows.
            return base.GetPropertyModels(dataObject, request);
        }

        
    }
}
