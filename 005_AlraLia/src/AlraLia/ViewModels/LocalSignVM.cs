/*
 * Keeps a list of documents for local signing, lets the user add files one at a time or a whole
 * folder, and signs each document that is not yet signed with a certificate the user picks. The
 * view binds to the Command properties, whose handlers are the Do* methods. The IsDocumentAdding
 * flag drives UpdateCommandState, which turns the commands on or off while a folder scan runs. A
 * folder scan runs on its own thread and passes each add, and the final state reset, to the WPF
 * dispatcher. A sign run loads one certificate, clears the cached signature store, then signs
 * pending documents in list order; PDF signing raises events that fetch a signature appearance and
 * placement from a store opened lazily and kept for the rest of that run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.ComponentModel;
using AlraLia.Models;
using System.Collections.ObjectModel;
using AlraLia.ViewModels.Commands;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Windows;
using System.Security.Cryptography.X509Certificates;
using LibESign;
using LibESign.Certificates;
using AlraLia.Properties;

namespace AlraLia.ViewModels
{
    /// <summary>
    /// Đây viết phần kí ở local
    /// </summary>
    class LocalSignVM : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Signature appearance the user picked in the selector dialog during the current sign run;
        /// later PDFs in the same run reuse it without asking, and ResetSignatureStore clears it.
        /// </summary>
        private AlraLia.Signatures.SignatureAppearance _cacheSgn;

        #endregion

        /// <summary>
        /// Task factory to update UI
        /// </summary>
        private System.Threading.Tasks.TaskFactory _uiFactory;
        /// <summary>
        /// Background thread of a running folder scan; BeginAddFolder sets it, FinishAddFolder
        /// clears it, and DoStopAddFolder aborts it.
        /// </summary>
        private Thread _addFolderThread;
        private DocumentModel _selectedDoc;
        
        public LocalSignVM()
        {
            try
            {
                // Task factory to update UI
                if (SynchronizationContext.Current != null)
                {
                    try
                    {
                        // Tasks started through this factory run on the captured UI context; if
                        // FromCurrentSynchronizationContext throws, the current scheduler is used
                        // instead.
                        _uiFactory = new System.Threading.Tasks.TaskFactory(System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    catch
                    {
                        _uiFactory = new System.Threading.Tasks.TaskFactory(System.Threading.Tasks.TaskScheduler.Current);
                    }
                }
                else
                {
                    // With no synchronization context there is no UI thread to bind to, so the
                    // current scheduler is used.
                    _uiFactory = new System.Threading.Tasks.TaskFactory(System.Threading.Tasks.TaskScheduler.Current); //Maybe called from test
                }
            }
            catch (Exception ex)
            {
                // Any failure here is only written to the console, and _uiFactory then stays null.
                Console.WriteLine(ex.Message);
            }

            // Danh sách các tài liệu
            this.Documents = new ObservableCollection<DocumentModel>();

            // The initial flags match what UpdateCommandState sets when idle: stop starts off
            // because no scan is running, and remove starts off because nothing is selected yet.
            this.AddDocumentCommand = new Command(DoAddDocument, true);
            this.AddFolderCommand = new Command(DoAddFolder, true);
            this.StopAddFolderCommand = new Command(DoStopAddFolder, false);
            this.RemoveDocumentCommand = new Command(DoRemoveDocument, false);
            this.ClearDocumentCommand = new Command(DoClearDocument, true);
            this.SettingCommand = new Command(DoSetting, true);
            this.SignCommand = new Command(DoSignCommand, true);
            this.ShowSignedFileCommand = new Command(DoShowSignedFile, true);
        }

        /// <summary>
        /// Danh sách tài liệu
        /// </summary>
        public ObservableCollection<DocumentModel> Documents { get; set; }

        /// <summary>
        /// Tài liệu đang chọn
        /// </summary>
        public DocumentModel SelectedDocument
        {
            get
            {
                return _selectedDoc;
            }
            set
            {
                if (this._selectedDoc != value)
                {
                    _selectedDoc = value;
                    // Setting null leaves RemoveDocumentCommand as it was; DoRemoveDocument checks
                    // for a null selection itself.
                    if (value != null)
                    {
                        this.RemoveDocumentCommand.CanExecute = true;
                    }

                    // notify to change state
                    this.notifyPropChanged("SelectedDocument");
                }
            }
        }

        /// <summary>
        /// trạng thái đang thêm tài liệu hay không
        /// </summary>
        bool _isDocAdding = false;
        /// <summary>
        /// Each change re-evaluates every command before notifying. BeginAddFolder and addFolder
        /// change it through the dispatcher, so the command updates run on the UI thread.
        /// </summary>
        public bool IsDocumentAdding
        {
            get
            {
                return this._isDocAdding;
            }
            set
            {
                if (this._isDocAdding != value)
                {
                    _isDocAdding = value;
                    UpdateCommandState();
                    this.notifyPropChanged("IsDocumentAdding");
                }
            }
        }

        /// <summary>
        /// Lệnh thêm file văn bản
        /// </summary>
        public Command AddDocumentCommand { get; set; }

        /// <summary>
        /// lệnh thêm thư mục văn bản
        /// </summary>
        public Command AddFolderCommand { get; set; }

        public Command StopAddFolderCommand { get; set; }

        /// <summary>
        /// lệnh xóa văn bản khỏi danh sách
        /// </summary>
        public Command RemoveDocumentCommand { get; set; }

        /// <summary>
        /// Lệnh xóa tất cả văn bản trong danh sách
        /// </summary>
        public Command ClearDocumentCommand { get; set; }

        /// <summary>
        /// Lệnh kí văn bản
        /// </summary>
        public Command SignCommand { get; set; }

        /// <summary>
        /// Lệnh mở giao diện cấu hình ứng dụng
        /// </summary>
        public Command SettingCommand { get; set; }

        public Command ShowSignedFileCommand { get; set; }

        #region Functions

        /// <summary>
        /// Cập nhật trạng thái của các nút
        /// </summary>
        private void UpdateCommandState()
        {
            // While a scan runs, stop is the only command left on, so the list cannot be edited or
            // signed while the scan is still adding to it.
            if (this.IsDocumentAdding) // Đang thêm folder
            {
                this.AddDocumentCommand.CanExecute = false;
                this.AddFolderCommand.CanExecute = false;
                this.StopAddFolderCommand.CanExecute = true;
                this.RemoveDocumentCommand.CanExecute = false;
                this.ClearDocumentCommand.CanExecute = false;
                this.SignCommand.CanExecute = false;
                this.SettingCommand.CanExecute = false;
                this.ShowSignedFileCommand.CanExecute = false;
            }
            else
            {
                this.AddDocumentCommand.CanExecute = true;
                this.AddFolderCommand.CanExecute = true;
                this.StopAddFolderCommand.CanExecute = false;
                // Remove is turned back on only when there is a selection; otherwise its current
                // state is kept.
                if (this.SelectedDocument != null)
                {
                    this.RemoveDocumentCommand.CanExecute = true;
                }
                this.ClearDocumentCommand.CanExecute = true;
                this.SignCommand.CanExecute = true;
                this.SettingCommand.CanExecute = true;
                this.ShowSignedFileCommand.CanExecute = true;
            }
        }

        private void notifyPropChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Kiểm tra một file đã tồn tại trong danh sách hay chưa
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        private bool docContains(string f)
        {
            // Linear, case-insensitive path match, so "C:\A.pdf" and "c:\a.PDF" count as the same
            // file; addDocument uses it to skip duplicates.
            foreach (DocumentModel md in this.Documents)
            {
                if (string.Compare(md.Path, f, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Thêm 1 file văn bản
        /// </summary>
        /// <param name="f"></param>
        private void addDocument(string f)
        {
            // Any exception from the DocumentModel constructor is swallowed, so that file is
            // silently left out of the list.
            try
            {
                if (!docContains(f))
                {
                    this.Documents.Add(new DocumentModel(f));
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Hàm thực hiện quá trình thêm một file văn bản.
        /// </summary>
        private void DoAddDocument()
        {
            // The first filter entry lists the four supported extensions. Every picked file goes
            // through addDocument, so files already in the list are skipped.
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "All supported file|*.pdf;*.docx;*.xlsx;*.pptx|PDF documents|*.pdf|Word documents|*.docx|Excel documents|*.xlsx|Powerpoint slide|*.pptx|All files|*.*";

                dlg.Multiselect = true;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    foreach (string f in dlg.FileNames)
                    {
                        this.addDocument(f);
                    }
                }
            }
        }

        /// <summary>
        /// Search patterns for addFolder, which runs one recursive Directory.GetFiles call per
        /// pattern.
        /// </summary>
        string[] extensions = new string[] { "*.pdf", "*.docx", "*.xlsx", "*.pptx" };

        /// <summary>
        /// Builds a regex from the path without its extension, plus "_signed", an optional "(n)"
        /// and the same extension at the end. For "D:\x\a.pdf" it matches "D:\x\a_signed.pdf" and
        /// "D:\x\a_signed(2).pdf", but not "D:\x\a_signed.docx". Regex.Escape makes the backslashes
        /// and dots in the path literal, and the match is case-sensitive.
        /// </summary>
        private bool HasSignedVersion(string f, string[] files)
        {
            string ext = Path.GetExtension(f);
            string fName = f.Substring(0, f.Length - ext.Length);
            string patern = Regex.Escape(fName) + "_signed(\\([0-9]+\\))?\\" + ext + "$";
            Regex re = new Regex(patern);
            foreach (string fi in files)
            {
                if (re.IsMatch(fi))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Bắt đầu quá trình thêm các file văn bản trong thư mục vào danh sách
        /// </summary>
        private void BeginAddFolder(string path)
        {
            // The synchronous Invoke turns the commands off on the UI thread before the scan
            // thread starts.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.IsDocumentAdding = true;
            }));
            _addFolderThread = new Thread(addFolder);
            _addFolderThread.Start(path);
        }

        /// <summary>
        /// Must run on the UI thread: clearing the flag re-enables the commands through
        /// UpdateCommandState.
        /// </summary>
        private void FinishAddFolder()
        {
            this.IsDocumentAdding = false; // Đổi trạng thái
            _addFolderThread = null;
        }

        /// <summary>
        /// Thêm các file văn bản trong một thư mục vào danh sách
        /// </summary>
        private void addFolder(object pathObj)
        {
            // Thread entry point: unboxes the path given to Thread.Start and scans it as the root.
            string path = (string)pathObj;
            this.addFolder(path, true);
        }

        /// <summary>
        /// For each extension, it lists matching files in the folder and all its subfolders. It
        /// skips files that already look like signed output, and files whose signed output is among
        /// the results for the same extension. Each kept file is added through a synchronous
        /// dispatcher Invoke, so the loop index i still holds that file when the delegate runs. An
        /// exception for one extension, such as an unreadable subfolder, abandons only that
        /// extension's results.
        /// </summary>
        private void addFolder(string path, bool isroot)
        {
            // Matches any path with "_signed" and an optional "(n)" just before a dot, e.g.
            // "a_signed.pdf" or "a_signed(3).docx", but not "a.pdf".
            Regex reSigned = new Regex(".*_signed(\\([0-9]+\\))?\\..*$");
            foreach (string ext in this.extensions)
            {
                try
                {
                    string[] files = Directory.GetFiles(path, ext, SearchOption.AllDirectories);
                    for (int i = 0; i < files.Length; ++i)
                    {
                        // HasSignedVersion scans the full result array for each file, so work
                        // grows with the square of the file count per extension.
                        if (!reSigned.IsMatch(files[i]) && !HasSignedVersion(files[i], files))
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                this.addDocument(files[i]);
                            }));
                        }
                    }
                }
                catch
                {
                }
            }
            try
            {
                if (isroot)
                {
                    // Only the root call resets the state, and it does so through the dispatcher
                    // so the command changes run on the UI thread; a failure here is only written
                    // to the console.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                       {
                           FinishAddFolder(); // Đổi trạng thái
                       }));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        private void DoAddFolder()
        {
            // Reloading first makes the dialog open at the last saved folder. The chosen folder is
            // saved before the scan starts.
            Properties.Settings.Default.Reload();
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.SelectedPath = Properties.Settings.Default.LastPath;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    Properties.Settings.Default.LastPath = dlg.SelectedPath;
                    Properties.Settings.Default.Save();
                    BeginAddFolder(dlg.SelectedPath);
                }
            }
        }
        private void DoStopAddFolder()
        {
            // Acts only while a scan is running. Documents already added stay in the list, and the
            // state is reset at once rather than waiting for the thread.
            if (this.IsDocumentAdding)
            {
                this._addFolderThread.Abort();
                FinishAddFolder();
            }
        }

        private void DoRemoveDocument()
        {
            // Clearing the selection after removal notifies the view that nothing is selected.
            if (this.SelectedDocument != null)
            {
                this.Documents.Remove(this.SelectedDocument);
                this.SelectedDocument = null;
            }
        }

        private void DoClearDocument()
        {
            // The selection is dropped as well, since the selected document is no longer in the
            // list.
            this.Documents.Clear();
            this.SelectedDocument = null;
        }

        private void DoSetting()
        {
            // The settings window gets the same signature folder under My Documents that
            // EnsureSignatureStore opens.
            SettingsWindow win = new SettingsWindow(Win32Helper.GetMydocumentsFolder() + "\\Example Corp\\ExampleSigner\\sgns");
            win.ShowDialog();
        }

        private void DoShowSignedFile()
        {
            // SignedPath is set only after a successful sign in SignFile. Process.Start opens the
            // file with its associated program, and any failure is ignored.
            if (this.SelectedDocument != null && !String.IsNullOrEmpty(this.SelectedDocument.SignedPath))
            {
                try
                {
                    System.Diagnostics.Process.Start(this.SelectedDocument.SignedPath);
                }
                catch { }
            }
        }

        private void DoSignCommand()
        {
            // Steps: stop on an empty list; count documents not yet signed and stop if none; load
            // a certificate; reset the signature cache; then sign the pending documents one after
            // another. For example, with three documents of which one succeeded earlier, ct is 2
            // and SignFile runs twice.
            Log.Write("Local sign");
            if (this.Documents.Count == 0)
            {
                System.Windows.MessageBox.Show("Bạn chưa chọn file");
                return;
            }
            int ct = 0;
            foreach (var f in this.Documents)
            {
                if (f.SignedState != AlraLia.Models.DocumentSignedState.Success)
                {
                    ct++;
                }
            }
            if (ct == 0)
            {
                System.Windows.MessageBox.Show("Tất cả văn bản đã được ký.");
                return;
            }
            // Reloaded so changes saved from the settings window apply to this run.
            Settings.Reload();
            // A null result means the user cancelled or refused, and the whole run stops before
            // any document is touched.
            X509Certificate2 cert = GetCertificate(Settings.CheckCertificate);
            if (cert == null)
                return;

            // Clearing the cache makes each run reopen the store and ask again for an appearance,
            // so changes made in the settings window are picked up.
            this.ResetSignatureStore();

            foreach (var f in this.Documents)
            {
                // chỉ kí nhưng file chưa kí thành công
                if (f.SignedState != AlraLia.Models.DocumentSignedState.Success)
                {
                    SignFile(f, cert);
                }
            }
        }

        /// <summary>
        /// Picks a signer by document type: PDF gets a PDFSigner set up from the settings (hash,
        /// timestamp server and credentials) with the appearance and placement event handlers
        /// attached; Office gets a plain OfficeSigner; any other type is marked Error at once.
        /// Results other than Success and Cancelled mark the document Error and delete the output
        /// file.
        /// </summary>
        private void SignFile(DocumentModel doc, X509Certificate2 certificate)
        {
            Signer signer = null;
            switch (doc.DocumentType)
            {
                case AlraLia.Models.DocumentType.PDF:
                    signer = new PDFSigner()
                    {
                        AppName = Properties.Resources.AppName,
                        HashAlgorithm = Settings.SignatureHashAlgorithm,
                        UseTimeStamp = Settings.InsertTimestamp,
                        TSAServer = Settings.TSAServer,
                        TSAUserName = Settings.TSAUser,
                        TSAPassword = Settings.TSAPassword,
                        TimestampingHashAlgorithm = Settings.TimestampingHashAlgorithm,
                        SignatureOptions = new SignatureOptions()
                        {
                            WrapText = true,
                            FontFamily = "Times New Roman"
                        }
                    };
                    (signer as PDFSigner).RequestSignature += LocalSignVM_RequestSignature;
                    (signer as PDFSigner).RequestSignaturePlacement += LocalSignVM_RequestSignaturePlacement;
                    break;
                case AlraLia.Models.DocumentType.MSOffice:
                    signer = new OfficeSigner();
                    break;
                default:
                    doc.SignedState = Models.DocumentSignedState.Error;
                    doc.StatusText = "Định dạng không hỗ trợ.";
                    Log.Write("Unsupported format: " + doc.Path);
                    return;
            }

            if (signer == null)
                return;

            try
            {
                // The output name is chosen once, so every retry writes to the same path.
                string outputFile = this.GenerateOutputFileName(doc.Path);

                signer.Certificate = certificate;
                signer.InputFile = doc.Path;
                signer.OutputFile = outputFile;

                bool retry;
                do
                {
                    retry = false;
                    SignResult res = signer.Sign();
                    if (res != SignResult.Success)
                    {
                        // AskForRetry can return true only for the two timestamp server failures.
                        retry = this.AskForRetry(res);
                        // In a do-while, continue jumps to the condition; retry is true, so Sign
                        // runs again without touching the document state.
                        if (retry)
                            continue;
                    }
                    switch (res)
                    {
                        case SignResult.Success:
                            doc.SignedState = AlraLia.Models.DocumentSignedState.Success;
                            doc.SignedPath = outputFile;
                            doc.StatusText = outputFile;
                            break;
                        case SignResult.InvalidCertificate:
                            doc.SignedState = AlraLia.Models.DocumentSignedState.Error;
                            doc.StatusText = "Chứng thư không đúng.";
                            try
                            {
                                // The delete may fail, for example when no output was written, and
                                // that failure is ignored.
                                File.Delete(outputFile);
                            }
                            catch { }
                            break;
                        case SignResult.InvalidTSAUrl:
                            doc.SignedState = AlraLia.Models.DocumentSignedState.Error;
                            doc.StatusText = "Địa chỉ máy chủ cấp dấu thời gian (TSA server) không đúng. Vui lòng kiểm tra lại.";
                            try
                            {
                                File.Delete(outputFile);
                            }
                            catch { }
                            break;
                        case SignResult.TimestampRequestFail:
                            doc.SignedState = AlraLia.Models.DocumentSignedState.Error;
                            doc.StatusText = "Không thể kết nối với máy chủ cấp dấu thời gian (TSA server).";
                            try
                            {
                                File.Delete(outputFile);
                            }
                            catch { }
                            break;
                        // The document keeps its previous state, so the next sign run tries it
                        // again.
                        case SignResult.Cancelled:
                            // user has canceled
                            break;
                        default:
                            doc.SignedState = AlraLia.Models.DocumentSignedState.Error;
                            doc.StatusText = "Có lỗi xảy ra trong quá trình ký.";
                            try
                            {
                                File.Delete(outputFile);
                            }
                            catch { }
                            break;
                    }
                } while (retry);
            }
            catch (IOException ex)
            {
                Log.Write(ex.Message);
                doc.SignedState = AlraLia.Models.DocumentSignedState.Error;
                doc.StatusText = "Không truy cập được tệp tin.";
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
                doc.SignedState = AlraLia.Models.DocumentSignedState.Error;
                doc.StatusText = "Có lỗi xảy ra trong quá trình ký.";
            }
        }

        /// <summary>
        /// Only InvalidTSAUrl and TimestampRequestFail show a Yes/No prompt; every other result
        /// returns false without asking.
        /// </summary>
        private bool AskForRetry(SignResult res)
        {
            string message = null;
            switch (res)
            {
                case SignResult.InvalidTSAUrl:
                    message = "Địa chỉ máy chủ cấp dấu thời gian (TSA server) không đúng. Vui lòng kiểm tra lại.";
                    break;
                case SignResult.TimestampRequestFail:
                    message = "Không thể kết nối với máy chủ cấp dấu thời gian (TSA server).";
                    break;
                default:
                    return false;
            }
            return System.Windows.MessageBox.Show(message + " \nThử lại?", "Lỗi ký văn bản", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Error) == System.Windows.MessageBoxResult.Yes;
        }

        private X509Certificate2 GetCertificate(bool verify)
        {
            // The certificate picker's filters come from settings; a null result means no
            // certificate was chosen.
            X509Certificate2 cert = DigitalCertificate.LoadCertificate(Settings.ShowValidCert, Settings.CertIssuer, "Chứng thư", "Vui lòng chọn chứng thư!", Settings.ShowLocalCert);

            if (cert == null)
            {
                System.Windows.MessageBox.Show("Bạn chưa chọn chứng thư.", "Lỗi");
                Log.Write("No certificate selected.");
                return null;
            }
            else
            {
                try
                {
                    // Verification runs only when CheckCertificate is set. A non-Valid status lets
                    // the user carry on, which is then logged, or abort with null.
                    if (verify)
                    {
                        CertificateStatus st = DigitalCertificate.VerifyDigitalCertificate(cert, Settings.CertificateVerificationType);
                        string msg = null;
                        switch (st)
                        {
                            case CertificateStatus.Expired:
                                msg = "Chứng thư đã hết hạn.";
                                break;
                            case CertificateStatus.Revoked:
                                msg = "Chứng thư đã bị thu hồi.";
                                break;
                            // The default branch covers every other status, including Valid, but
                            // the message is shown only when the status is not Valid.
                            default:
                                msg = "Không thể kiểm tra tình trạng chứng thư.";
                                break;
                        }
                        if (st != CertificateStatus.Valid)
                        {
                            if (System.Windows.MessageBox.Show(msg + "\nTiếp tục ký?", "Lỗi", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) != System.Windows.MessageBoxResult.Yes)
                            {
                                return null;
                            }
                            Log.Write(msg + ". Verification type: " + Settings.CertificateVerificationType.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception during verification ends the run with a message and a null
                    // certificate.
                    System.Windows.MessageBox.Show("Chứng thư không đúng hoặc bạn chưa cắm USB token.", "Lỗi");
                    Log.Write("Cannot verify certificate. " + ex.Message);
                    return null;
                }
                return cert;
            }
        }

        /// <summary>
        /// Sinh tên file đầu ra
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string GenerateOutputFileName(string path)
        {
            // tách phần mở rộng
            int idx = path.LastIndexOf(".");
            // Splits at the last dot and inserts "_signed" before the extension, adding "(n)"
            // until the name is free. For "C:\d\a.pdf" the result is "C:\d\a_signed.pdf", or
            // "C:\d\a_signed(1).pdf" if that exists, and so on. These names match the patterns
            // that addFolder and HasSignedVersion skip. With no dot, idx is -1, Substring throws,
            // and SignFile's catch marks the document Error.
            string fileName = path.Substring(0, idx); // tên file không có phần mở rộng
            string fileExt = path.Substring(idx); // phần mở rộng (.odt, .docx, .ods, .xlsx...)

            // chỉnh lại tên file bằng cách nối thêm _signed vào tên file
            fileName += "_signed";

            string fileResult = fileName + fileExt;
            int ct = 0;
            while (File.Exists(fileResult))
            {
                ct++;
                fileResult = fileName + "(" + ct + ")" + fileExt;
            }

            return fileResult;
        }

        void LocalSignVM_RequestSignaturePlacement(object sender, RequestSignaturePlacementEventArgs e)
        {
            // PDFSigner asks for the placement; it comes from the store opened for this run.
            var store = EnsureSignatureStore();
            e.placement = store.SignaturePlacement;
        }

        void LocalSignVM_RequestSignature(object sender, RequestSignatureEventArgs e)
        {
            // The search order is the appearance picked earlier in this run, then the store's
            // default; only when both are null is the selector dialog shown.
            var store = EnsureSignatureStore(); // to ensure _cacheSgn is not overwrite
            var sgn = _cacheSgn ?? store.GetDefault();

            if (sgn == null)
            {
                var dlg = new SignatureSelectorDialog(store);
                var res = dlg.ShowDialog();
                if (res.HasValue && res.Value)
                {
                    sgn = dlg.Signature;
                    // Caching the pick stops later PDFs in the same run from showing the dialog
                    // again.
                    _cacheSgn = sgn; // keep selection
                }
                else
                {
                    // Closing the dialog without confirming sets Cancel and leaves the signature
                    // unset.
                    e.Cancel = true;
                    return;
                }
            }

            e.Signature = sgn == null ? null : sgn.GetSignature();
        }

        private void ResetSignatureStore()
        {
            // Both are cleared together, so the next EnsureSignatureStore reopens the store and no
            // appearance from a previous run is reused.
            _cacheSgn = null;
            _signatureStore = null;
        }

        private AlraLia.Signatures.SignatureAppearanceStore EnsureSignatureStore()
        {
            // The store is opened only on first use after a reset; DoSignCommand resets it at the
            // start of each run.
            if (_signatureStore != null)
            {
                return _signatureStore;
            }
            // This is the same folder under My Documents that DoSetting passes to the settings
            // window.
            _signatureStore = AlraLia.Signatures.SignatureAppearanceStore.OpenStore(Win32Helper.GetMydocumentsFolder() + "\\Example Corp\\ExampleSigner\\sgns");
            return _signatureStore;
        }

        /// <summary>
        /// Lazily opened store shared by both PDF signer event handlers for the current sign run.
        /// </summary>
        private AlraLia.Signatures.SignatureAppearanceStore _signatureStore;
        #endregion
    }
}
