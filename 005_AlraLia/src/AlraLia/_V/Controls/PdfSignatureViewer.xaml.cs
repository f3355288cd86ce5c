/*
 * Code-behind for a PDF signature viewer control that loads its XAML and exposes a plain integer
 * auto-property.
 */
using System.Windows;
using System.Windows.Controls;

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
