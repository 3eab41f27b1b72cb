/*
 * Builds the property-grid rows for the mapping editor view model: memory size, view type and
 * column count. All three are editable, and no read-only flag is consulted. A pattern-matching
 * type test stands in for the as-and-null check used by the other factories, with the same
 * fallback to the base factory.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using BrivoVia.EditorsModule.ViewModels;

namespace BrivoVia.EditorsModule.ModelProperties
{
    public class MappingMemoryProperties : TypeDescriptorFactory
    {
        protected override IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            if (dataObject is MappingEditorViewModel model)
            {
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(model);

                // Column Count reuses the memory-size template key, so both numeric rows share one
                // editor template, while View Type sets none.
                return new List<IPropertyModel>
                {
                    new CustomPropertyModel(model, properties["MemorySize"], "Memory Size", "Definition", "Map memory size")
                    {
                        CustomIsValueReadOnly = false,
                        CustomValueTemplateKey = PropertyEditorKeys.MemorySizeValueTemplateKey
                    },
                    new CustomPropertyModel(model, properties["ViewType"], "View Type", "Definition", "Byte or Bit view of memeory")
                    {
                        CustomIsValueReadOnly = false,
                    },
                    new CustomPropertyModel(model, properties["ColumnCount"], "Column Count", "Definition", "Number of columns to be used for view")
                    {
                        CustomIsValueReadOnly = false,
                        CustomValueTemplateKey = PropertyEditorKeys.MemorySizeValueTemplateKey
                    }
                    
                };
            }

            return base.GetPropertyModels(dataObject, request);
        }
    }
}
