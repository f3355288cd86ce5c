/*
 * A dialog for editing one origin's client settings. Both public constructors wrap their inputs in
 * a ClientSettingsVM and pass it to the private constructor, which titles the window with the
 * origin and binds the view model. After the dialog closes, the caller reads Result, which turns
 * the view model's named signatures into a new settings object.
 */
using eSign.Core.ClientSettings;
using static eSign.Core.Log;
using eSign.Core.Signatures;
using eSign.Core;
using eSign.UI.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace eSign.UI
{
    public partial class ClientSettingsWindow : Window
    {
        /// <summary>
        /// Built on the first read of Result and then reused, so edits made to the view model after
        /// that read do not change it.
        /// </summary>
        private Core.ClientSettings.ClientSettings _result;

        public ClientSettingsWindow(ClientSettingsSchema schema, Core.ClientSettings.ClientSettings settings, IEnumerable<Signature> signatures, bool showAlert)
            : this(schema.Origin, showAlert, new ClientSettingsVM(schema, settings, signatures))
        {
        }

        public ClientSettingsWindow(ClientSettingsSchema schema, Core.ClientSettings.ClientSettings settings, IEnumerable<Components.Vms.SignatureAppearanceVM> signatures, bool showAlert)
            : this(schema.Origin, showAlert, new ClientSettingsVM(schema, settings, signatures))
        {
        }

        /// <summary>
        /// DataContext is assigned before InitializeComponent, so the bindings created from the
        /// XAML already see the view model.
        /// </summary>
        private ClientSettingsWindow(string origin, bool showAlert, ClientSettingsVM vm)
        {
            ShowAlert = showAlert;
            Title = $"[{origin}] Tùy chọn";

            DataContext = vm;
            InitializeComponent();
        }

        public bool ShowAlert { get; set; }

        public Core.ClientSettings.ClientSettings Result
        {
            get
            {
                if (_result == null) 
                {
                    var vm = DataContext as ClientSettingsVM;

                    // Only entries with a non-null SignatureId are copied, each into a new
                    // NamedSignature with that id; for example {A: 5, B: null} yields a dictionary
                    // holding only A.
                    _result = new Core.ClientSettings.ClientSettings()
                    {
                        NamedSignatures = vm.NamedSignatures
                            .Where(x => x.Value.SignatureId != null)
                            .ToDictionary(x => x.Key, x => new NamedSignature()
                            {
                                SignatureId = x.Value.SignatureId
                            })
                    };
                }

                return _result;
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (ShowAlert)
            {
                Win32Helper.FocusToWindow(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            }
        }
    }
}
