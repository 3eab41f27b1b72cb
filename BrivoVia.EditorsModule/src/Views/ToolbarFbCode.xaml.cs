namespace BrivoVia.EditorsModule.Views {
	using System.ComponentModel.Composition;
	using System.Windows.Controls;
	using NorvaRio.Views;

	/// <summary>
	/// Interaction logic for ToolbarFbCode.xaml.
	/// </summary>
	[Export]
	public partial class ToolbarFbCode : ActiveToolbarView {
		/// <summary>
		/// Constructor.
		/// </summary>
		public ToolbarFbCode() {
			// Builds the algorithm and variable buttons from the markup.
			InitializeComponent();
		}
	}
}
