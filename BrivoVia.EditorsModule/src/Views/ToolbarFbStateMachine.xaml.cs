namespace BrivoVia.EditorsModule.Views {
	using System.ComponentModel.Composition;
	using System.Windows.Controls;
	using NorvaRio.Views;

	/// <summary>
	/// Interaction logic for ToolbarFbStateMachine.xaml.
	/// </summary>
	[Export]
	public partial class ToolbarFbStateMachine : ActiveToolbarView {
		/// <summary>
		/// Constructor.
		/// </summary>
		public ToolbarFbStateMachine() {
			// Builds the four state machine buttons declared in the markup; those named controls
			// exist only after this call returns.
			InitializeComponent();
		}
	}
}
