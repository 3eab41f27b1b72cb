/*
 * Shows a navigation page whose data context comes from the navigation parameter and handles task
 * board drag and tap events. Only the card-drop handler acts: it cancels drops whose source and
 * target columns differ.
 */
using ActiproSoftware.Windows;
using ActiproSoftware.Windows.Controls.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Xpf.WindowsUI;
using DevExpress.Xpf.WindowsUI.Navigation;

namespace BrivoVia.EditorsModule.Views.Controls
{
    /// <summary>
    /// Interaction logic for DeviceServicesView.xaml
    /// </summary>
    public partial class DeviceServicesView : NavigationPage
    {
        public DeviceServicesView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // A null parameter leaves whatever DataContext was already set, rather than clearing
            // the bindings.
            if (e.Parameter != null) DataContext = e.Parameter;
        }

        private void OnTaskBoardColumnDragging(object sender, TaskColumnEventArgs e)
        {
        }

        private void OnTaskBoardColumnDropped(object sender, TaskColumnEventArgs e)
        {
        }

        private void OnTaskBoardCardDragging(object sender, TaskCardEventArgs e)
        {
        }

        /// <summary>
        /// The static Equals treats two null columns as equal, so such a drop is not cancelled.
        /// </summary>
        private void OnTaskBoardCardDropped(object sender, TaskCardEventArgs e)
        {
            // Only allow dragging within the same column
            if (!Equals(e.SourceColumn, e.TargetColumn)) e.Cancel = true;
        }

        private void OnTaskBoardCardTapped(object sender, TaskCardEventArgs e)
        {
        }
    }
}
