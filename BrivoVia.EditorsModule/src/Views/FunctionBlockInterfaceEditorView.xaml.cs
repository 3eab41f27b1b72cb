namespace BrivoVia.EditorsModule.Views {
	using System.ComponentModel.Composition;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using BrivoVia.EditorsModule.ViewModels;

	/// <summary>
	/// Interaction logic for FunctionBlockInterfaceEditorView.xaml
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public partial class FunctionBlockInterfaceEditorView : UserControl {
		/// <summary>
		/// Constructor.
		/// </summary>
		[ImportingConstructor]
		public FunctionBlockInterfaceEditorView() {
			// Must run first, since the ZoomControl field stays null until the markup is loaded.
			this.InitializeComponent();

			// Sets the cursor before any input arrives, because MEF creates a new instance for
			// each import and each starts unseen.
			this.ZoomControl.UpdateCursor();
		}

		#region Event Handlers

		/// <summary>
		/// Invoked if the control has been loaded.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			// Fitting waits for Loaded because the control has no measured size in the
			// constructor.
			this.ZoomControl.ZoomToFit(true);
		}

		/// <summary>
		/// A click outside the function block clears the interface selection.
		/// </summary>
		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			(this.DataContext as FunctionBlockInterfaceEditorViewModel)?.ClearSelection(sender, e);
		}

		#endregion
	}
}
