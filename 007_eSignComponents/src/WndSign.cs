/*
 * Drives a WPF signing dialog where the user picks a certificate, places each signature on a PDF
 * page and adds text annotations before confirming. The constructors record the file source, then
 * Init builds the signature tasks from the supplied options, creates the commands, makes the
 * window its own data context and loads the XAML, in that order. The selected task, the selected
 * certificate and the task's own validation decide through UpdateSignCommandState whether signing
 * is enabled. A lazily opened PdfReader supplies page counts and sizes and is released by Dispose.
 * Signing closes the window with DialogResult true, and the caller can then read the configured
 * tasks through GetTasks.
 */
using eSign.Components.Commands;
using eSign.Components.Controls;
using eSign.Components.Vms;
using eSign.Core;
using eSign.Core.Certificates;
using eSign.Core.Pdf;
using eSign.Core.Signatures;
using iTextSharp.text;
using iTextSharp.text.pdf;
using SysDrawing = System.Drawing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Cursors = System.Windows.Input.Cursors;
using FlowDirection = System.Windows.FlowDirection;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using PdfAnnotation = eSign.Core.Pdf.PdfAnnotation;

namespace eSign.Components
{
    /// <summary>
    /// Interaction logic for WndSign.xaml
    /// </summary>
    public partial class WndSign : Window, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Current pointer mode; DoAddAnnotation creates an annotation only while it is Annotation,
        /// then switches it back to Pointer.
        /// </summary>
        private CursorMode _cursorMode;

        /// <summary>
        /// Backing field that InitTasks also writes directly, so the setter's side effects do not
        /// run before the tasks exist.
        /// </summary>
        private X509Certificate2 _selectedCert;
        private Step _selectedStep;

        private PdfAnnotation _selectedAnnotation;
        public ObservableCollection<PdfAnnotation> Annotations { get; } = new ObservableCollection<PdfAnnotation>();
        /// <summary>
        /// Holds a Step or a PdfAnnotation, whichever was last picked by DoSelectDragable or
        /// created by DoAddAnnotation; null means nothing is picked.
        /// </summary>
        private object _selectedDragable;

        /// <summary>
        /// Opened on first use by GetPdfReader and kept until Dispose.
        /// </summary>
        private PdfReader _pdfReader;

        public WndSign(string filePath, List<SignatureOptions> signOptions, int defaultSignatureIndex,
            SignatureData signData, WndSignUiOptions uiOpts)
        {
            UIOptions = uiOpts;
            FileSource = filePath;
            // A null path selects the Drawing preview instead of File.
            PreviewMode = filePath == null? PreviewMode.Drawing : PreviewMode.File;
            Init(signOptions, defaultSignatureIndex, signData);
        }
        /// <summary>
        /// FileSource stays null here; the page lookups in InitTasks run inside try blocks, so
        /// placements that need page data keep their values if reading fails.
        /// </summary>
        public WndSign(List<string> filePaths, List<SignatureOptions> signOptions, int defaultSignatureIndex,
            SignatureData signData, WndSignUiOptions uiOpts)
        {
            UIOptions = uiOpts;
            FilePaths = filePaths;
            PreviewMode = PreviewMode.Files;
            Init(signOptions, defaultSignatureIndex, signData);
        }
        /// <summary>
        /// InitTasks runs before InitCommands, so the SelectedTask setter's call to
        /// UpdateSignCommandState finds SignCommand still null and does nothing; InitCommands then
        /// evaluates the state once. DataContext is set before InitializeComponent so the XAML
        /// bindings resolve against this window as soon as they are created.
        /// </summary>
        private void Init(List<SignatureOptions> signOptions, int defaultSignatureIndex, SignatureData signData)
        {
            InitTasks(signOptions, defaultSignatureIndex, signData);
            InitCommands();
            DataContext = this;
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;      
        public PreviewMode PreviewMode { get; }
        public string FileSource { get; }
        public List<string> FilePaths { get; set; }
        public WndSignUiOptions UIOptions { get; }
        public X509Certificate2Collection Certificates { get; set; }
        public X509Certificate2 SelectedCertificate
        {
            get { return _selectedCert; }
            set
            {
                // Assigning the same certificate again skips the command update, the push to every
                // task and the change notification.
                if (value != _selectedCert)
                {
                    _selectedCert = value;
                    UpdateShowCertCommandState();
                    // Pushes the new certificate into every SignTaskOptionsVM so their signer
                    // details follow the selection.
                    OnCertChange();
                    NotifyPropertyChange(nameof(SelectedCertificate));
                }
            }
        }
        public PdfAnnotation SelectedAnnotation
        {
            get { return _selectedAnnotation; }
            set
            {
                if (value != _selectedAnnotation)
                {
                    _selectedAnnotation = value;
                    NotifyPropertyChange(nameof(SelectedAnnotation));
                    // Removal is enabled only while an annotation is selected.
                    RemoveAnnotationCommand.CanExecute = value != null;
                }
            }
        }
        public ObservableCollection<Step> Tasks { get; set; }
        public Step SelectedTask
        {
            get => _selectedStep;
            // Unlike the other setters there is no equality check, so assigning the same step
            // again still re-evaluates SignCommand and raises a change notification.
            set
            {
                _selectedStep = value;
                UpdateSignCommandState();
                NotifyPropertyChange(nameof(SelectedTask));
            }
        }
        public object SelectedDragable
        {
            get => _selectedDragable;
            set
            {
                if (value != _selectedDragable)
                {
                    _selectedDragable = value;
                    NotifyPropertyChange(nameof(SelectedDragable));
                }
            }
        }
        public bool AllowAddTask { get; set; }
        public CursorMode CursorMode
        {
            get => _cursorMode;
            set
            {
                if (value != _cursorMode)
                {
                    _cursorMode = value;
                    NotifyPropertyChange(nameof(CursorMode));
                }
            }
        }

        public Command ManageSignaturesCommand { get; private set; }

        public Command ShowCertCommand { get; private set; }

        public Command SignCommand { get; private set; }

        public Command AddAnnotationCommand { get; private set; }

        public Command SignatureDrawCommand { get; private set; }

        public Command SelectDragableCommand { get; private set; }

        public Command RemoveAnnotationCommand { get; private set; }

        public Command SignatureDragEndCommand { get; private set; }

        public Command OnSignatureResizeCommand { get; private set; }

        /// <summary>
        /// RemoveAnnotationCommand's CanExecute starts from whether an annotation is selected,
        /// which is false at this point; the last two calls then set SignCommand and
        /// ShowCertCommand from the current task and certificate.
        /// </summary>
        private void InitCommands()
        {
            ManageSignaturesCommand = new Command(DoManageSignatures, true);
            ShowCertCommand = new Command(DoShowCertDetail, true);
            SignCommand = new Command(DoSign, true);
            AddAnnotationCommand = new Command(DoAddAnnotation, true);
            SignatureDrawCommand = new Command(DoSignatureDraw, true);
            SelectDragableCommand = new Command(DoSelectDragable, true);
            RemoveAnnotationCommand = new Command(DoRemoveAnnotation, true) { CanExecute = SelectedAnnotation != null };
            SignatureDragEndCommand = new Command(DoSignatureDragEnd, true);
            OnSignatureResizeCommand = new Command(DoOnSignatureResize, true);
            UpdateSignCommandState();
            UpdateShowCertCommandState();
        }
        /// <summary>
        /// Checks in order: a selected task, a selected certificate, then a task tag that is a
        /// SignTaskOptionsVM whose Validate returns true; the first failure disables signing. The
        /// null check on SignCommand covers calls made before InitCommands.
        /// </summary>
        private void UpdateSignCommandState()
        {
            if (SignCommand != null)
            {
                if (SelectedTask == null)
                {
                    SignCommand.CanExecute = false;
                    return;
                }
                if (SelectedCertificate == null)
                {
                    SignCommand.CanExecute = false;
                    return;
                }
                if (!(SelectedTask.Tag is SignTaskOptionsVM stvm) || !stvm.Validate())
                {
                    SignCommand.CanExecute = false;
                }
                else
                {
                    SignCommand.CanExecute = true;
                }
            }
        }
        private void UpdateShowCertCommandState()
        {
            if (ShowCertCommand != null)
            {
                ShowCertCommand.CanExecute = SelectedCertificate != null;
            }
        }
        /// <summary>
        /// Opens the signature manager modally with this window as owner, blocking input here until
        /// it closes.
        /// </summary>
        private void DoManageSignatures()
        {
            var wnd = new SignatureManagerWindow();
            wnd.Owner = this;
            wnd.ShowDialog();
        }
        private void DoShowCertDetail()
        {
            if (SelectedCertificate != null)
            {
                // The native handle makes this window the parent of the certificate dialog.
                var hWnd = new WindowInteropHelper(this).Handle;
                X509Certificate2UI.DisplayCertificate(SelectedCertificate, hWnd);
            }
        }
        /// <summary>
        /// Stores the chosen certificate's thumbprint so InitTasks preselects it next time, then
        /// closes with a positive result. Exceptions from setting DialogResult or closing are
        /// swallowed, so the settings are already saved even if the result cannot be reported.
        /// </summary>
        private void DoSign()
        {
            if (SelectedCertificate != null)
            {
                Core.Settings.LastUsedCert = SelectedCertificate.Thumbprint;
                Core.Settings.Save();
            }
            try
            {
                DialogResult = true;
                Close();
            }
            catch
            {
                //ignore
            }
        }
        private void DoAddAnnotation(object param)
        {
            if (CursorMode == CursorMode.Annotation)
            {
                AddAnnotationArgs args;
                // The parameter is either a factory that builds the arguments or the arguments
                // themselves; any other type fails the cast.
                if (param is AddAnnotationArgsFactory afac)
                {
                    args = afac.BuildArgs();
                }
                else
                {
                    args = (AddAnnotationArgs)param;
                }

                //get page width
                Rectangle psize = GetPdfReader().GetPageSize(args.Page);
                // The annotation starts 85 from the left and its width is the rounded page width
                // less 85 and a further 57; for a page 595 wide, Width is 595 - 85 - 57 = 453.
                double maxLeft = 85;
                double maxWidth = Math.Round(psize.Width) - maxLeft - 57;

                // Only the page and vertical position come from the click; left, width, height,
                // font size and color are fixed defaults.
                var annot = new PdfAnnotation
                {
                    Page = args.Page,
                    Text = "Nhập ghi chú",
                    Left = maxLeft,
                    Top = args.Y,
                    Width = maxWidth,
                    Height = 28,
                    FontSize = 14,
                    Color = 0xFF0070C0
                };
                Annotations.Add(annot);
                SelectedAnnotation = annot;
                SelectedDragable = annot;
                // Switching back to Pointer means each entry into Annotation mode adds just one
                // annotation.
                CursorMode = CursorMode.Pointer;
                NotifyPropertyChange(nameof(Annotations));
            }
            else
            {
                // In any other mode a click deselects the annotation; in Pointer mode it also
                // clears the picked item.
                SelectedAnnotation = null;
                if (CursorMode == CursorMode.Pointer)
                {
                    SelectedDragable = null;
                }
            }
        }
        private void DoSignatureDraw(object param)
        {
            // Writes the drawn box into the selected task's placement, creating a placement if the
            // task has none.
            var pgPos = (DrawSignatureArgs)param;
            var stvm = SelectedTask.Tag as SignTaskOptionsVM;
            var placement = stvm.SignaturePlacement ?? (stvm.SignaturePlacement = new SignaturePlacement());

            // A drawn side under 10 keeps the placement's current size, and the result is held to
            // at least 50 wide and 12 high; a 30 by 20 drag gives 50 by 20, while a 5 by 5 click
            // on a 150 by 40 placement keeps 150 by 40.
            var width = pgPos.Width < 10 ? placement.Width : pgPos.Width;
            var height = pgPos.Height < 10 ? placement.Height : pgPos.Height;

            // The page is stored as an ascending index with near alignment, so X and Y are plain
            // offsets, matching the form InitTasks normalises placements into.
            placement.Page = pgPos.PageInfo.PageIndex;
            placement.PageCountDirection = PageOrder.Ascending;
            placement.HAlignment = Alignment.Near;
            placement.VAlignment = Alignment.Near;
            placement.X = pgPos.X;
            placement.Y = pgPos.Y;
            placement.Width = Math.Max(width, 50);
            placement.Height = Math.Max(height, 12);

            // Tasks itself is unchanged; raising the notification makes bindings on it re-read the
            // placements.
            NotifyPropertyChange(nameof(Tasks));
        }
        private void DoSelectDragable(object param)
        {
            // Picking a step selects that task and drops any annotation selection; picking
            // anything else sets SelectedAnnotation to it when it is a PdfAnnotation, or to null
            // otherwise.
            if (param is Step step)
            {
                SelectedTask = step;
                if (SelectedAnnotation != null)
                    SelectedAnnotation = null;
            }
            else
            {
                SelectedAnnotation = param as PdfAnnotation;
            }
            SelectedDragable = param;
        }
        private void DoRemoveAnnotation()
        {
            // Does nothing without a selection; clearing SelectedAnnotation afterwards also
            // disables the command.
            if (SelectedAnnotation != null)
            {
                Annotations.Remove(SelectedAnnotation);
                SelectedAnnotation = null;
                NotifyPropertyChange(nameof(Annotations));
            }
        }
        private void DoSignatureDragEnd(object param)
        {
            // The dragged ContentPresenter holds a Step whose tag is a SignTaskOptionsVM; its
            // canvas position is converted from Dpis.Screen to Dpis.Document units and written
            // back as a near-aligned offset.
            var cp = (ContentPresenter)param;
            var placement = ((SignTaskOptionsVM)((Step)cp.Content).Tag).SignaturePlacement;
            placement.X = (float)Dpis.Convert((double)cp.GetValue(Canvas.LeftProperty), Dpis.Screen, Dpis.Document);
            placement.Y = (float)Dpis.Convert((double)cp.GetValue(Canvas.TopProperty), Dpis.Screen, Dpis.Document);
            placement.HAlignment = Alignment.Near;
            placement.VAlignment = Alignment.Near;
        }

        private void DoOnSignatureResize(object param)
        {
            // Parameters that are not steps, and steps without a SignTaskOptionsVM tag, are
            // ignored.
            if ((param as Step)?.Tag is SignTaskOptionsVM stvm)
            {
                stvm.NotifySignaturePlacementChanged();
            }
        }

        /// <summary>
        /// Walks up the visual tree one parent at a time and returns the nearest ancestor of type
        /// T, or null once the root is passed.
        /// </summary>
        private static T FindParent<T>(DependencyObject child)
        where T : DependencyObject
        {
            var parentObject = System.Windows.Media.VisualTreeHelper.GetParent(child);
            if (parentObject == null) return null;

            var parent = parentObject as T;
            if (parent == null)
                return FindParent<T>(parentObject);
            return parent;
        }

        /// <summary>
        /// The reader is opened once from FileSource and shared by DoAddAnnotation and InitTasks;
        /// Dispose releases it.
        /// </summary>
        private PdfReader GetPdfReader()
        {
            if (_pdfReader == null)
            {
                _pdfReader = new PdfReader(FileSource);
            }
            return _pdfReader;
        }

        public List<SignTaskOptionsVM> GetTasks()
        {
            // Returns the SignTaskOptionsVM of every step, skipping steps whose tag is null or
            // another type.
            return Tasks.Select(x => x.Tag as SignTaskOptionsVM).Where(x => x != null).ToList();
        }

        private void InitTasks(List<SignatureOptions> signOptions, int defaultSignatureIndex, SignatureData signData)
        {
            SignatureAppearanceProvider provider = new SignatureAppearanceProvider();
            // Every task with User or default selection shares this one list of appearances.
            List<SignatureAppearanceVM> signAps = provider.Items.Select(x => new SignatureAppearanceVM(x, false)).ToList();

            // Certificate filters come from the saved settings; the issuer is passed only when
            // FilterByCertIssuer is set.
            Certificates = DigitalCertificate.GetCertificates(Core.Settings.ShowValidCert,
                Core.Settings.FilterByCertIssuer ? Core.Settings.CertIssuer : null,
                Core.Settings.ShowLocalCert);
            string lastUsedCert = Core.Settings.LastUsedCert;
            if (!string.IsNullOrEmpty(lastUsedCert))
            {
                var certEnum = Certificates.GetEnumerator();
                while (certEnum.MoveNext())
                {
                    var cert = certEnum.Current;
                    if (cert.Thumbprint == lastUsedCert)
                    {
                        // The field is written directly rather than through SelectedCertificate;
                        // the tasks do not exist yet, so OnCertChange runs for it at the end.
                        _selectedCert = cert;
                        break;
                    }
                }
            }
            // If the saved thumbprint is empty or matches nothing, the first listed certificate is
            // preselected; with no certificates the field stays null and signing stays disabled.
            if (_selectedCert == null) //Didn't find last used cert
            {
                if (Certificates.Count > 0)
                {
                    _selectedCert = Certificates[0];
                }
            }
            Tasks = new ObservableCollection<Step>();

            // Without options one task is still created, with User selection.
            if (signOptions == null || signOptions.Count == 0)
            {
                signOptions = new List<SignatureOptions>
                {
                    new SignatureOptions
                    {
                        Selection = SignatureSelection.User
                    }
                };
            }

            foreach (var sgnOpt in signOptions)
            {
                SignatureAppearanceVM sgnApp;
                SignaturePlacement sgnPlt;
                // Each task gets the result of its own Clone call rather than the shared instance;
                // without input data it gets a new SignatureData.
                SignatureData sgnData = signData != null ? signData.Clone() : new SignatureData();
                // None gives a task with no appearance or placement; Preset wraps the given
                // appearance; any other selection looks up the requested appearance ID, or the
                // provider default, in signAps and falls back to the first entry, or to null when
                // the list is empty.
                switch (sgnOpt.Selection)
                {
                    case SignatureSelection.None:
                        sgnApp = null;
                        sgnPlt = null;
                        break;
                    case SignatureSelection.Preset:
                        sgnApp = new SignatureAppearanceVM(sgnOpt.Appearance, false);
                        sgnPlt = sgnOpt.Placement;
                        break;
                    default:
                        var sgnId = sgnOpt.Appearance?.Id ?? provider.DefaultId;
                        sgnApp = signAps.FirstOrDefault(x => x.ID == sgnId) ?? (signAps.Count > 0 ? signAps[0] : null);
                        sgnPlt = sgnOpt.Placement;
                        break;
                }
                if (sgnPlt != null)
                {
                    if (sgnPlt.PageCountDirection == PageOrder.Descending)
                    {
                        try
                        {
                            // A descending page number counts from the last page and is turned
                            // into an ascending index. If that fails, the page and the descending
                            // direction stay as they were.
                            sgnPlt.Page = sgnPlt.GetActualPageIndex(GetPdfReader().NumberOfPages);
                            sgnPlt.PageCountDirection = PageOrder.Ascending;
                        }
                        catch
                        {
                            //ignore
                        }
                    }
                    try
                    {
                        // Far alignments are mirrored into near offsets from the page size: on a
                        // page 595 wide, X 20 and Width 150 become X 595 - 20 - 150 = 425 with
                        // Near, and Y is treated the same with the height. If the page size cannot
                        // be read, the alignment stays Far.
                        if (sgnPlt.HAlignment == Alignment.Far || sgnPlt.VAlignment == Alignment.Far)
                        {
                            var psize = GetPdfReader().GetPageSize(sgnPlt.Page);
                            if (sgnPlt.HAlignment == Alignment.Far)
                            {
                                sgnPlt.HAlignment = Alignment.Near;
                                sgnPlt.X = psize.Width - sgnPlt.X - sgnPlt.Width;
                            }
                            if (sgnPlt.VAlignment == Alignment.Far)
                            {
                                sgnPlt.VAlignment = Alignment.Near;
                                sgnPlt.Y = psize.Height - sgnPlt.Y - sgnPlt.Height;
                            }
                        }
                    }
                    catch
                    {
                        //ignore
                    }
                }
                // Signatures lists the appearances only when the task has one; ShowSignatureSelect
                // is true only for User selection.
                Tasks.Add(new Step
                {
                    Name = sgnOpt.Name ?? "Chữ ký",
                    IsRemovable = false,
                    Tag = new SignTaskOptionsVM
                    {
                        Signatures = sgnApp != null ? signAps : null,
                        SignatureAppearance = sgnApp,
                        SignaturePlacement = sgnPlt,
                        SignatureOptions = sgnOpt,
                        SignatureData = sgnData,
                        ShowSignatureSelect = sgnOpt.Selection == SignatureSelection.User
                    }
                });
            }

            if (Tasks.Count > 0)
            {
                // The default index is clamped into range: 0 or below picks the first task and an
                // index past the end picks the last; with three tasks, 5 picks Tasks[2].
                SelectedTask = (defaultSignatureIndex <= 0) ? Tasks[0] 
                    : ((defaultSignatureIndex >= Tasks.Count) ? Tasks[Tasks.Count - 1] : Tasks[defaultSignatureIndex]);
            }
            AllowAddTask = false;

            // Fills each task's signer details from the preselected certificate before any
            // signature box is measured with them.
            if (_selectedCert != null) OnCertChange();
        }

        private void OnCertChange()
        {
            // Tasks must exist before this runs; InitTasks calls it only after filling them.
            foreach (Step step in Tasks)
            {
                if (step.Tag is SignTaskOptionsVM signTaskOptions)
                {
                    signTaskOptions.OnCertChange(SelectedCertificate);
                }
            }
        }

        protected void NotifyPropertyChange(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region WndSign's event handlers
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Marks Enter as handled so it does not go on to other handlers of the key event.
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Once loaded, the window's native handle is passed to Win32Helper.FocusToWindow to
            // bring focus to the dialog.
            Win32Helper.FocusToWindow(new WindowInteropHelper(this).Handle);
        }
        #endregion

        public void Dispose()
        {
            // Releases only the cached PdfReader; setting it to null lets a later GetPdfReader
            // call open a new one.
            if (_pdfReader != null)
            {
                _pdfReader.Dispose();
                _pdfReader = null;
            }
        }
    }

    /// <summary>
    /// Holds the options given to the constructor, which stores them in UIOptions; the defaults are
    /// -1 and 0.5.
    /// </summary>
    public class WndSignUiOptions
    {
        public int ReducePdfRQThreshold { get; set; } = -1;
        public double ReducedPdfRQ { get; set; } = 0.5;
    }
}
