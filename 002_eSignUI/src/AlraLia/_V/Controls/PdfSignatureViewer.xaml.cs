/*
 * Code-behind for a WPF user control: the constructor loads the XAML-defined layout, and the
 * control exposes one auto-implemented integer property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Automation;

namespace AlraLia._V.Controls
{
    /// <summary>
    /// Interaction logic for PdfSignatureViewer.xaml
    /// </summary>
    public partial class PdfSignatureViewer : UserControl
    {
        public PdfSignatureViewer()
        {
            InitializeComponent();
        }

        public int MyProperty { get; set; }
    }
}
