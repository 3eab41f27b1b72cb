namespace BrivoVia.EditorsModule.Views {
	using System.ComponentModel.Composition;
	using System.Windows.Controls;
	using NorvaRio.Views;

	/// <summary>
	/// Interaction logic for ToolbarFbInterface.xaml.
	/// </summary>
	[Export]
	public partial class ToolbarFbInterface : ActiveToolbarView {
		/// <summary>
		/// Constructor.
		/// </summary>
		public ToolbarFbInterface() {
			// Builds the four input and output buttons from the markup; their named fields stay
			// null before this call.
			InitializeComponent();
		}
	}
}
