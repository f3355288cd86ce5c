/*
 * A picker window that serves as its own data context. It loads signature appearances from a
 * provider and certificates filtered by the user's settings, all before InitializeComponent
 * creates the bindings. The default appearance is preselected by matching the provider's default
 * ID.
 */
using eSign.Core.Certificates;
using eSign.Core;
using eSign.Components.Vms;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;

namespace eSign.UI
{
    /// <summary>
    /// Interaction logic for WndPicker.xaml
    /// </summary>
    public partial class WndPicker : Window
    {
        public List<SignatureAppearanceVM> Signatures { get; set; }
        public SignatureAppearanceVM SelectedSignature { get; set; }
        public X509Certificate2Collection Certificates { get; set; }

        public WndPicker()
        {
            {
                var provider = new Core.Signatures.SignatureAppearanceProvider();

                Signatures = (from x in provider.Items select new SignatureAppearanceVM(x, false)).ToList();

                // If no item has the default ID, FirstOrDefault leaves SelectedSignature null and
                // nothing is preselected.
                SelectedSignature = Signatures.FirstOrDefault(x => x.ID == provider.DefaultId);
            }

            // The issuer argument is null when issuer filtering is switched off.
            Certificates = DigitalCertificate.GetCertificates(
                Settings.ShowValidCert,
                Settings.FilterByCertIssuer ? Settings.CertIssuer : null,
                Settings.ShowLocalCert);

            DataContext = this;

            InitializeComponent();
        }
    }
}
