// Stand-in for Actipro's property grid data (ActiproSoftware.Windows.Controls.Grids.PropertyData):
// written from this project's callers; property models read and write their object's properties
// through its type descriptor.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ActiproSoftware.Windows.Controls.Grids.PropertyData
{
    /// <summary>One row of a property grid.</summary>
    public interface IPropertyModel : INotifyPropertyChanged
    {
        string DisplayName { get; }

        string Category { get; }

        string Description { get; }

        object Value { get; set; }

        Type ValueType { get; }

        bool IsValueReadOnly { get; }

        /// <summary>The resource key of a data template that edits the value; null for the default
        /// editor.</summary>
        object ValueTemplateKey { get; }
    }

    /// <summary>The request a data factory answers; it carries nothing the factories here read.</summary>
    public interface IDataFactoryRequest
    {
    }

    /// <summary>A property model over one property descriptor of a target object.</summary>
    public class PropertyDescriptorPropertyModel : IPropertyModel
    {
        public PropertyDescriptorPropertyModel(object target, PropertyDescriptor propertyDescriptor)
        {
            Target = target;
            PropertyDescriptor = propertyDescriptor ?? throw new ArgumentNullException(nameof(propertyDescriptor));
            DisplayName = propertyDescriptor.DisplayName;
            Category = propertyDescriptor.Category;
            Description = propertyDescriptor.Description;
        }

        public object Target { get; }

        public PropertyDescriptor PropertyDescriptor { get; }

        public virtual string DisplayName { get; set; }

        public virtual string Category { get; set; }

        public virtual string Description { get; set; }

        public virtual object Value
        {
            get => PropertyDescriptor.GetValue(Target);
            set
            {
                if (IsValueReadOnly || Equals(Value, value))
                    return;
                PropertyDescriptor.SetValue(Target, value);
                OnPropertyChanged(nameof(Value));
            }
        }

        public virtual Type ValueType => PropertyDescriptor.PropertyType;

        public virtual bool IsValueReadOnly => PropertyDescriptor.IsReadOnly;

        public virtual object ValueTemplateKey => null;

        private PropertyChangedEventHandler _propertyChanged;

        /// <summary>Also reports the target's own changes of the property. The model listens to the
        /// target only while someone listens to the model, so the target does not keep it alive.</summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                if (_propertyChanged == null && Target is INotifyPropertyChanged target)
                    target.PropertyChanged += OnTargetPropertyChanged;
                _propertyChanged += value;
            }
            remove
            {
                _propertyChanged -= value;
                if (_propertyChanged == null && Target is INotifyPropertyChanged target)
                    target.PropertyChanged -= OnTargetPropertyChanged;
            }
        }

        protected virtual void OnPropertyChanged(string propertyName) =>
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == PropertyDescriptor.Name)
                OnPropertyChanged(nameof(Value));
        }
    }

    /// <summary>
    /// Builds property models for a data object. By default one model per browsable property of
    /// its type descriptor; subclasses pick and describe their own.
    /// </summary>
    public class TypeDescriptorFactory
    {
        /// <summary>The models for the object, as a property grid asks for them.</summary>
        public IList<IPropertyModel> GetPropertyModels(object dataObject)
        {
            if (dataObject == null)
                return new List<IPropertyModel>();
            return GetPropertyModels(dataObject, new DataFactoryRequest());
        }

        protected virtual IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            return TypeDescriptor.GetProperties(dataObject).Cast<PropertyDescriptor>()
                .Where(descriptor => descriptor.IsBrowsable)
                .Select(descriptor => (IPropertyModel)new PropertyDescriptorPropertyModel(dataObject, descriptor))
                .ToList();
        }

        private sealed class DataFactoryRequest : IDataFactoryRequest
        {
        }
    }
}
