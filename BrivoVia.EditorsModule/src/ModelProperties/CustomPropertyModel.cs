using System.ComponentModel;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;

namespace BrivoVia.EditorsModule.ModelProperties
{
    /// <summary>
    /// A property grid row whose name, category and description are given by the property
    /// factories rather than read from attributes. CustomIsValueReadOnly and
    /// CustomValueTemplateKey are set once when the row list is built; Command is run by the
    /// value template named by the key, such as a name check when its editor loses focus.
    /// </summary>
    public class CustomPropertyModel : PropertyDescriptorPropertyModel
    {
        public CustomPropertyModel(object target, PropertyDescriptor propertyDescriptor, string displayName,
            string category, string description)
            : base(target, propertyDescriptor)
        {
            DisplayName = displayName;
            Category = category;
            Description = description;
        }

        public bool CustomIsValueReadOnly { get; set; }

        public object CustomValueTemplateKey { get; set; }

        public ICommand Command { get; set; }

        /// <summary>
        /// A property without a setter stays read-only whatever CustomIsValueReadOnly says.
        /// </summary>
        public override bool IsValueReadOnly => CustomIsValueReadOnly || base.IsValueReadOnly;

        public override object ValueTemplateKey => CustomValueTemplateKey;
    }
}
