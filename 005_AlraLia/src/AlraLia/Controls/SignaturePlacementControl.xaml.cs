/*
 * Code-behind that opens a bundled PDF resource in the viewer once the control is loaded. When a
 * data context is set, it also gives the viewer a placement view model built from that model's
 * Placement.
 */
using eSign.Components.vm;
using System.Windows;
using System.Windows.Controls;

using AlraLia.Properties;
using AlraLia.ViewModels;
using AlraLia._VM;

namespace AlraLia.Controls
{
    /// <summary>
    /// Interaction logic for SignaturePlacementControl.xaml
    /// </summary>
    public partial class SignaturePlacementControl : UserControl
    {
        public SignaturePlacementControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            pdfViewer.Open(AlraLia.Properties.Resources.dummy);
            // The direct cast throws if the data context is another type; only a null context
            // skips the placement setup.
            var model = (SignaturesVM)this.DataContext;
            if (model != null)
            {
                var placementVM = new SignaturePlacementVM(null, model.Placement, null, null);
                this.pdfViewer.Signature = placementVM;
            }
        }
    }
}
