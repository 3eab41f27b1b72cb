using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using JaldaVan.ViewModels;

namespace JaldaVan.Views
{
    /// <summary>
    /// The main window: hosts the regions the modules fill (MainRegion on the dock site, the View
    /// and Window menus, the toolbar tray and the status bar) and the application's menus.
    /// Exported under its own type, as the bootstrapper asks for it.
    /// </summary>
    [Export]
    public partial class Shell : Window
    {
        public Shell()
        {
            InitializeComponent();
            // The bootstrapper sets the view model once; its Exit command closes this window.
            DataContextChanged += (sender, e) => ((ShellViewModel)e.NewValue).CloseRequested += (s, args) => Close();
        }

        /// <summary>
        /// The view model closes the documents and announces the exit; the window stays open when
        /// the user cancels.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = !((ShellViewModel)DataContext).CanClose();
        }
    }
}
