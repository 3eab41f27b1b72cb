using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using BrivoVia.EditorsModule.ViewModels.Controls;

namespace BrivoVia.EditorsModule.Behaviours
{
    /// <summary>
    /// This behavior is attached to the set elements and used to notify this element has been selected by the user
    /// </summary>
    public class SelectElement : Behavior<UIElement>
    {


        /// <summary>
        /// The DataContext is read once when attached, so a later change is not seen.
        /// </summary>
        protected override void OnAttached()
        {
            SaveContext();

            AssociatedObject.MouseLeftButtonDown += (sender, e) =>
            {

                // Clicks on a button that already holds the mouse do not select the element.
                if (Mouse.Captured is System.Windows.Controls.Primitives.ButtonBase)
                    return;

                // The event is not marked handled, so other handlers on the element still run.
                _item?.ElementClicked();

            };


        }

        private void SaveContext()
        {
            FrameworkElement fi = AssociatedObject as FrameworkElement;
            _item = fi?.DataContext as InterfaceElementVm;
        }

        #region Member Data

        private InterfaceElementVm _item;

        #endregion
    }
}
