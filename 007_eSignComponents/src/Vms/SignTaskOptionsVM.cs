/*
 * Holds the options for one signing task and lazily builds a preview view model from the chosen
 * appearance template, placement, signature data and options. Changing placement, options or data
 * discards the cached preview and clears _signatureCreated, so the next read of SignatureVm
 * rebuilds it. Changing the appearance instead updates an existing preview's signature in place.
 * The text properties such as SignedBy forward to SignatureData and raise notifications for the
 * field, SignatureData and SignatureVm. OnCertChange fills SignatureData from a chosen
 * certificate, and ManageSignaturesCommand opens the template manager window modally.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using eSign.Core.Helpers;
using eSign.Core.Signatures;
using Org.BouncyCastle.Security;
using iTextSharp.text.pdf.security;
using iTextSharp.text.pdf;
using System.Windows;

namespace eSign.Components.Vms
{
    public class SignTaskOptionsVM : ViewModelBase
    {
        /// <summary>
        /// True when _signatureVm matches the current inputs, including a cached null; false tells
        /// the SignatureVm getter to rebuild on its next read.
        /// </summary>
        bool _signatureCreated;


        SignatureAppearanceVM _signatureAppearance;
        SignaturePlacement _signaturePlacement;
        SignatureOptions _signatureOptions;
        SignatureData _signatureData;
        SignatureVM _signatureVm;


        /// <summary>
        /// _signatureAppearance is still null here, so CreateSignatureVM returns null and that null
        /// is marked as already built.
        /// </summary>
        public SignTaskOptionsVM()
        {
            _signatureVm = CreateSignatureVM();
            _signatureCreated = true;
            ManageSignaturesCommand = new Command(ManageSignatures, true);
        }

        public bool ShowSignatureSelect { get; set; }
        public List<SignatureAppearanceVM> Signatures { get; set; }
        public SignatureAppearanceVM SignatureAppearance
        {
            get { return _signatureAppearance; }
            set
            {
                if (value != _signatureAppearance)
                {
                    _signatureAppearance = value;
                    // Clearing the appearance caches a null preview; changing it updates the
                    // existing preview in place, or marks a missing one for rebuilding.
                    if (value == null)
                    {
                        _signatureVm = null;
                        _signatureCreated = true;
                    }
                    else if (_signatureVm != null)
                    {
                        _signatureVm.Signature = value.Signature;
                    }
                    else
                    {
                        _signatureCreated = false;
                    }
                    NotifyPropertyChanged("SignatureAppearance");
                    NotifyPropertyChanged("SignatureVm");
                }
            }
        }
        /// <summary>
        /// The setter raises no change notification; NotifySignaturePlacementChanged is the member
        /// that announces placement changes.
        /// </summary>
        public SignaturePlacement SignaturePlacement
        {
            get { return _signaturePlacement; }
            set
            {
                if (value != _signaturePlacement)
                {
                    _signaturePlacement = value;
                    _signatureVm = null;
                    _signatureCreated = false;
                }
            }
        }
        public SignatureOptions SignatureOptions
        {
            get { return _signatureOptions; }
            set
            {
                if (value != _signatureOptions)
                {
                    _signatureOptions = value;
                    _signatureVm = null;
                    _signatureCreated = false;
                }
            }
        }
        public SignatureData SignatureData
        {
            get { return _signatureData; }
            set
            {
                if (value != _signatureData)
                {
                    _signatureData = value;
                    _signatureVm = null;
                    _signatureCreated = false;
                }
            }
        }
        /// <summary>
        /// This and the forwarding properties below read and write SignatureData directly, so
        /// SignatureData must be set before they are used or bound. They leave _signatureCreated
        /// alone: the preview is not rebuilt, only re-announced through the SignatureVm
        /// notification.
        /// </summary>
        public string SignedBy
        {
            get { return SignatureData.SignedBy; }
            set
            {
                SignatureData.SignedBy = value;
                NotifyPropertyChanged("SignedBy");
                NotifyPropertyChanged("SignatureData");
                NotifyPropertyChanged("SignatureVm");
            }
        }
        public string Orgnization
        {
            get { return SignatureData.Orgnization; }
            set
            {
                SignatureData.Orgnization = value;
                NotifyPropertyChanged("Orgnization");
                NotifyPropertyChanged("SignatureData");
                NotifyPropertyChanged("SignatureVm");
            }
        }
        public string Reason
        {
            get { return SignatureData.Reason; }
            set
            {
                SignatureData.Reason = value;
                NotifyPropertyChanged("Reason");
                NotifyPropertyChanged("SignatureData");
                NotifyPropertyChanged("SignatureVm");
            }
        }
        public string Location
        {
            get { return SignatureData.Location; }
            set
            {
                SignatureData.Location = value;
                NotifyPropertyChanged("Location");
                NotifyPropertyChanged("SignatureData");
                NotifyPropertyChanged("SignatureVm");
            }
        }
        public string Email
        {
            get { return SignatureData.Email; }
            set
            {
                SignatureData.Email = value;
                NotifyPropertyChanged("Email");
                NotifyPropertyChanged("SignatureData");
                NotifyPropertyChanged("SignatureVm");
            }
        }
        public DateTime SignedTime
        {
            get { return SignatureData.SignedTime; }
            set
            {
                SignatureData.SignedTime = value;
                NotifyPropertyChanged("SignedTime");
                NotifyPropertyChanged("SignatureData");
                NotifyPropertyChanged("SignatureVm");
            }
        }
        /// <summary>
        /// Setting this stores the value without touching _signatureCreated and raises no
        /// notification, so a later placement, options or data change still discards it.
        /// </summary>
        public SignatureVM SignatureVm
        {
            get
            {
                // Rebuilding can still yield null when no appearance is chosen; that null is
                // cached too, until an appearance is set.
                if (!_signatureCreated)
                {
                    _signatureVm = CreateSignatureVM();
                    _signatureCreated = true;
                }
                return _signatureVm;
            }
            set
            {
                _signatureVm = value;
            }
        }
        public bool SignatureAppearanceVisible { get; set; }
        public Command ManageSignaturesCommand { get; private set; }

        /// <summary>
        /// Always returns true; no option is checked.
        /// </summary>
        public bool Validate()
        {
            return true;
        }

        /// <summary>
        /// param is the command parameter; anything other than a Window leaves the dialog without
        /// an owner. ShowDialog blocks until the manager window closes.
        /// </summary>
        private void ManageSignatures(object param)
        {
            SignatureManagerWindow wnd = new SignatureManagerWindow
            {
                Owner = param as Window
            };
            wnd.ShowDialog();

        }

        /// <summary>
        /// Returns null when no appearance or no appearance signature is chosen; otherwise it
        /// returns a SignaturePlacementVM built from the current placement, data and options, any
        /// of which may still be null.
        /// </summary>
        private SignatureVM CreateSignatureVM()
        {
            if (SignatureAppearance == null || SignatureAppearance.Signature == null)
            {
                return null;
            }
            return new SignaturePlacementVM(
                SignatureAppearance.Signature, 
                SignaturePlacement,
                SignatureData,
                SignatureOptions);
        }

        /// <summary>
        /// The .NET certificate is converted to a BouncyCastle certificate because iTextSharp's
        /// PdfPkcs7.GetSubjectFields reads the subject name from that type. The user name and
        /// organization come from the subject fields, the email from the original certificate.
        /// </summary>
        public void OnCertChange(X509Certificate2 cert)
        {
            iTextSharp.text.pdf.PdfPkcs7.X509Name subjectFields 
                = iTextSharp.text.pdf.PdfPkcs7.GetSubjectFields(
                DotNetUtilities.FromX509Certificate(cert));


            // Fields are written straight to SignatureData, so no SignedBy, Email or similar
            // notification is raised, only the two below. SignedTime takes the local clock time at
            // the moment the certificate changes.
            if (SignatureData != null)
            {
                SignatureData.SignedTime = DateTime.Now;
                SignatureData.SignedBy = CertificateHelper.GetUserName(subjectFields);
                SignatureData.Email = CertificateHelper.GetEmail(cert);
                SignatureData.Orgnization = CertificateHelper.GetOrgnization(subjectFields);
            }

            // Raised even when SignatureData is null and nothing was filled in.
            NotifyPropertyChanged("SignatureData");
            NotifyPropertyChanged("SignatureVm");
        }

        /// <summary>
        /// Lets other code in the assembly announce a placement change, since the
        /// SignaturePlacement setter raises none.
        /// </summary>
        internal void NotifySignaturePlacementChanged()
        {
            NotifyPropertyChanged("SignaturePlacement");
        }
    }
}
