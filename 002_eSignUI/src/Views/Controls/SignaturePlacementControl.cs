using eSign.Components.Vms;
using eSign.Core.Signatures;
using System.Windows;
using System.Windows.Controls;

namespace eSign.UI.Views.Controls
{
	/// <summary>
	/// Interaction logic for SignaturePlacementControl.xaml
	/// </summary>
	public partial class SignaturePlacementControl : UserControl
	{
		public SignaturePlacementControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Runs on every Loaded, so the sample document is reopened whenever the control is
		/// reattached to the visual tree.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.pdfViewer.Open(Components.Properties.Resources.dummy);

			var vm = (SignaturesVM)this.DataContext;
			// With no SignaturesVM in DataContext the viewer gets no signature and shows only the
			// sample document.
			if (vm != null)
			{
				// Create a dummy placement for setting default position
				var dummySgnv = new SignaturePlacementVM(null, vm.Placement, null, null);
				this.pdfViewer.Signature = dummySgnv;
			}
		}
	}
}
