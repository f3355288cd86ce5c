/*
 * Holds a byte-field header struct and the code-behind for a WPF signature placement window. The
 * window binds to its own properties and lazily builds a view model from them, which the XAML
 * reaches through SignaturePlacementVM.
 */
using LibWS;
using LibESign;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using AlraLia._VM;
using AlraLia.Signatures;
using LibESign.Utils;

namespace AlraLia
{
    struct SignProtocolHeader
    {
        public byte Usage;
        public byte HookCode;
        public byte Convention;
        public byte TYPE;
        public byte Extension1;
        public byte Extension2;
        public byte EMPTY;
        public byte SourceAddress;
        public byte Checksum;
        public byte Operation;
        /// <summary>
        /// Example: Extension1=5, Extension2=0, EMPTY=7 gives 3; only Extension1 being zero gives
        /// 1.
        /// </summary>
        public int GetLength()
        {
            if (Extension1 == 0)
            {
                return 1;
            }
            if (Extension2 == 0 && EMPTY == 0)
            {
                return 2;
            }
            return 3;
        }
    }
    /// <summary>
    /// Interaction logic for SignaturePlacementWindow.xaml
    /// </summary>
    public partial class SignaturePlacementWindow : Window
    {
        private SignaturePlacementVM _sgnPlVm;

        public SignaturePlacementWindow(SignatureAppearanceStore store, string pdf)
        {
            this.Loaded += SignaturePlacementWindow_Loaded;
            // Uses the result of Clone() rather than the store's object itself.
            SignaturePlacement = store.SignaturePlacement.Clone();
            // Set before InitializeComponent so bindings created there resolve against this
            // window.
            DataContext = this;
            InitializeComponent();
            // Must follow InitializeComponent, which is what assigns the named viewer element.
            viewer.Open(pdf);
        }

        private void SignaturePlacementWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public LibESign.Signature Signature { get; set; }

        public LibESign.SignatureOptions SignatureOptions { get; set; }

        public LibESign.SignatureData SignatureData { get; set; }

        public SignaturePlacement SignaturePlacement { get; set; }

        public SignaturePlacementVM SignaturePlacementVM
        {
            // Created on first read from the four properties as they are at that moment; setting
            // them later does not reach the cached view model.
            get
            {
                if (_sgnPlVm == null)
                {
                    _sgnPlVm = new SignaturePlacementVM(Signature, SignaturePlacement, SignatureData, SignatureOptions);
                }
                return _sgnPlVm;
            }
        }

        private void vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog, and
            // that call then returns true.
            DialogResult = true;
            Close();
        }
    }
}
