/*
 * Code-behind for a toolbar view, exported to MEF so Prism can create it for ToolbarTrayRegion.
 */
using BrivoVia.Infrastructure.Commands;
using System.ComponentModel.Composition;
using System.Windows;

namespace JaldaVan.Views
{
	/// <summary>
	/// Interaction logic for ApplicationToolbar.xaml
	/// </summary>
	[Export]
	public partial class ApplicationToolbar
	{
		public ApplicationToolbar()
		{
			InitializeComponent();
		}
	}
}
