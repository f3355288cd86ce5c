/*
 * Public WPF control that displays a PDF for signing. It creates its own PdfDocumentVM as
 * DataContext, forwards the Signatures and Signature dependency properties and the DragSelect,
 * Zoom and CursorMode properties to it, passes the Open overloads through, and resets the view
 * model when the host window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using eSign.Components.Vms;
using eSign.Core.Pdf;

namespace eSign.Components.Views
{
    /// <summary>
    /// Interaction logic for PdfSignatureViewer.xaml
    /// </summary>
    public partial class PdfSignatureViewer : UserControl
    {
        /// <summary>
        /// The change callback copies each new value into the view model.
        /// </summary>
        public static readonly DependencyProperty SignaturesProperty
            = DependencyProperty.Register("Signatures", typeof(IEnumerable<SignatureVM>), typeof(PdfSignatureViewer), new PropertyMetadata(null, new PropertyChangedCallback(OnSignaturesChange)));
        public IEnumerable<SignatureVM> Signatures
        {
            get { return (IEnumerable<SignatureVM>)GetValue(SignaturesProperty); }
            set { SetValue(SignaturesProperty, value); }
        }

        public static readonly DependencyProperty SignatureProperty
            = DependencyProperty.Register("Signature", typeof(SignatureVM), typeof(PdfSignatureViewer), new PropertyMetadata(null, new PropertyChangedCallback(OnSignatureChange)));
        public SignatureVM Signature
        {
            get { return (SignatureVM)GetValue(SignatureProperty); }
            set { SetValue(SignatureProperty, value); }
        }
        /// <summary>
        /// Builds a new list from the view model's annotations on every read.
        /// </summary>
        public List<PdfAnnotation> Annotations { get => vm.Annotations.ToList(); }

        private PdfDocumentVM vm;
        public PdfSignatureViewer()
        {
            // DataContext is set before InitializeComponent so XAML bindings resolve against this
            // view model from the start.
            vm = new PdfDocumentVM();
            DataContext = this.vm;
            InitializeComponent();
        }

        private static void OnSignaturesChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PdfSignatureViewer).vm.Signatures = (IEnumerable<SignatureVM>)e.NewValue;
        }

        private static void OnSignatureChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PdfSignatureViewer).OnSignatureChanged(e);
        }
        private void OnSignatureChanged(DependencyPropertyChangedEventArgs e)
        {
            vm.Signature = Signature;
        }

        public bool DragSelect { get { return vm.DragSelect; } set { vm.DragSelect = value; } }

        public double Zoom
        {
            get { return vm.Zoom; }
            set { vm.Zoom = value; }
        }

        /// <summary>
        /// Goes through DataContext, not the field: if DataContext is no longer a PdfDocumentVM,
        /// get returns Pointer and set does nothing.
        /// </summary>
        public CursorMode CursorMode
        {
            get
            {
                var vm = this.DataContext as PdfDocumentVM;
                if (vm != null) return vm.CursorMode;
                return CursorMode.Pointer;
            }
            set
            {
                var vm = this.DataContext as PdfDocumentVM;
                if (vm != null) vm.CursorMode = value;
            }
        }

        public void Open(string path)
        {
            vm.Open(path);
        }

        public void Open(System.IO.Stream stream)
        {
            vm.Open(stream);
        }

        public void Open(byte[] data)
        {
            vm.Open(data);
        }

        /// <summary>
        /// Hooks the host window's Closed event; with no host window the view model is not reset on
        /// close.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            if (window != null) window.Closed += window_Closed;
        }

        private void window_Closed(object sender, EventArgs e)
        {
            vm.Reset();
        }
    }
}
