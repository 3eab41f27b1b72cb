/*
 * Hosts the run environment editor: when it is given the editor view model as its data context, it
 * rebinds to that model's environment view model. Any other context is left as it is.
 */
using DevExpress.Xpf.WindowsUI.Navigation;
using BrivoVia.EditorsModule.ViewModels;
using System.Windows;

namespace BrivoVia.EditorsModule.Views.Controls
{
    /// <summary>
    /// Interaction logic for RunEnvironmentControl.xaml
    /// </summary>
    public partial class RunEnvironmentControl
    {
        public RunEnvironmentControl()
        {
            InitializeComponent();

            DataContextChanged += RunEnvironmentControl_DataContextChanged;
        }

        private void RunEnvironmentControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Setting DataContext below raises this handler again with the inner model. That value
            // fails this type test unless it is itself a RunEnvironmentEditorViewModel, so the
            // swap happens only once.
            if (e.NewValue is RunEnvironmentEditorViewModel vm)
            {
                this.DataContext = vm.EnvironmentVm;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }
    }
}
