/*
 * Shows the device dashboard page, which takes its data context from the navigation parameter when
 * one is passed.
 */
using DevExpress.Xpf.WindowsUI.Navigation;

namespace BrivoVia.EditorsModule.Views.Controls
{
    /// <summary>
    /// Interaction logic for DeviceDashboardView.xaml
    /// </summary>
    public partial class DeviceDashboardView
    {
        public DeviceDashboardView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // A null parameter leaves whatever data context was already set, such as one inherited
            // from the host.
            if (e.Parameter != null)
            {
                this.DataContext = e.Parameter;
            }
        }
    }
}
