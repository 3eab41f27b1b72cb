/*
 * Builds property-grid rows for two closed forms of ApplicationBlockElementVm: one over
 * InterfaceViewModel and one over IoBlockViewModel. Each form is tried with its own cast in turn,
 * and the first match returns its list. Function block elements get five rows and interface block
 * elements three. Anything else reaches the base factory.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using BrivoVia.EditorsModule.ViewModels.Controls;
using System.Collections.Generic;
using System.ComponentModel;

namespace BrivoVia.EditorsModule.ModelProperties
{
    public class ApplicationElementProperties : TypeDescriptorFactory
    {
        protected override IList<IPropertyModel> GetPropertyModels(object dataObject, IDataFactoryRequest request)
        {
            // Constructions of one generic class with different type arguments are unrelated
            // types. An element over IoBlockViewModel therefore fails this cast and is picked up
            // by the second one.
            var appElement = dataObject as ApplicationBlockElementVm<InterfaceViewModel>;
            if (appElement != null)
            {
                var props = TypeDescriptor.GetProperties(appElement);

                // The name row edits InstanceName on ElementDetails rather than on the element, so
                // its descriptor comes from ElementDetails' own property collection. Name, Comment
                // and Locked stay editable whatever state the element is in, while Source and File
                // are always read-only.
                return new List<IPropertyModel>
                {
                    new CustomPropertyModel(appElement.ElementDetails, TypeDescriptor.GetProperties(appElement.ElementDetails)["InstanceName"], "Name", "Definition",
                        "Function block name"){CustomIsValueReadOnly = false, CustomValueTemplateKey = PropertyEditorKeys.ElementNameValueTemplateKey },
                    new CustomPropertyModel(appElement, props["Comment"], "Comment", "Definition",
                        "Function block description"){CustomIsValueReadOnly = false},
                    new CustomPropertyModel(appElement, props["TypeSource"], "Source", "Source",
                        "Function block category"){CustomIsValueReadOnly = true},
                    new CustomPropertyModel(appElement, props["RelativePath"], "File", "Source",
                        "Function block definition file"){CustomIsValueReadOnly = true},
                    new CustomPropertyModel(appElement, props["Locked"], "Locked", "Layout",
                        "Locked elements cannot be deleted"){CustomIsValueReadOnly = false}
                };
            }

            var ioBlockElementVm = dataObject as ApplicationBlockElementVm<IoBlockViewModel>;
            if (ioBlockElementVm != null)
            {
                var props = TypeDescriptor.GetProperties(ioBlockElementVm);

                // This follows the same layout without the Source and Locked rows. It has the name
                // on ElementDetails, an editable comment and a read-only definition file row.
                return new List<IPropertyModel>
                {
                    new CustomPropertyModel(ioBlockElementVm.ElementDetails, TypeDescriptor.GetProperties(ioBlockElementVm.ElementDetails)["InstanceName"], "Name", "Definition",
                        "Interface block name"){CustomIsValueReadOnly = false, CustomValueTemplateKey = PropertyEditorKeys.ElementNameValueTemplateKey },
                    new CustomPropertyModel(ioBlockElementVm, props["Comment"], "Comment", "Definition",
                        "Interface block description"){CustomIsValueReadOnly = false},
                    new CustomPropertyModel(ioBlockElementVm, props["RelativePath"], "File", "Source",
                        "InterfaceBlock block definition file"){CustomIsValueReadOnly = true},
                };
            }

            return base.GetPropertyModels(dataObject, request);
        }
    }
}
