using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using BrivoVia.Infrastructure.Interfaces;
using System.Collections.Generic;
using System.ComponentModel;

namespace BrivoVia.EditorsModule.ModelProperties
{
    /// <summary>
    /// Property grid factory for project items. Any other object falls back to the default
    /// descriptor-based models, so unrelated selections still show their properties.
    /// </summary>
    public class ProjectItemProperties : TypeDescriptorFactory
    {
        /// <summary>
        /// Called when to get the property models from a 'primary data object'.
        /// </summary>
        /// <returns>An <see cref="IList{IPropertyModel}"/> with 'property model' objects.</returns>
        protected override IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            // Get the state object for the specified data object
            IProjectItemViewModel item = dataObject as IProjectItemViewModel;
            // Objects that are not project items get the base factory's models rather than an
            // empty grid.
            if (item == null) return base.GetPropertyModels(dataObject, request);

            // Get the descriptor for the state object
            PropertyDescriptorCollection descriptor = TypeDescriptor.GetProperties(item);

            // The descriptor name passed here must match a public property on the item; the grid
            // shows the display name "Name" under the "Definition" category instead.
            CustomPropertyModel name = new CustomPropertyModel(item, descriptor["Name"], "Name", "Definition", "Project element name.")
            { CustomIsValueReadOnly = false, CustomValueTemplateKey = PropertyEditorKeys.ElementNameValueTemplateKey };
            
            // Read-only because the grid shows the file path under the display name "FullPath" but
            // never lets it be edited.
            CustomPropertyModel path = new CustomPropertyModel(item, descriptor["FilePath"], "FullPath", "Definition", "Full path to project element file")
            { CustomIsValueReadOnly = true };

            CustomPropertyModel comment = new CustomPropertyModel(item, descriptor["Tooltip"], "Comment", "Definition", "Short project element description")
            { CustomIsValueReadOnly = false };

            // List order sets the order of the rows within the category.
            return new List<IPropertyModel>() { name, path, comment };
        }
    }
}
