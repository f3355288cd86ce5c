/*
 * View model for the local signing screen. It keeps an observable list of documents and the
 * commands that add, remove, clear, sign and open them. A folder is scanned recursively on a
 * worker thread, and each found file is passed through the dispatcher so the list changes only on
 * the UI thread. A sign run checks that unsigned documents exist and picks one certificate. It
 * then writes a "_signed" copy of each unsigned document, reusing one signature appearance for the
 * whole run. Each document's state and status text record the outcome.
 */
using eSign.Components;
using eSign.Components.Vms;
using eSign.Core;
using eSign.Core.Certificates;
using static eSign.Core.Log;
using eSign.Core.Signatures;
using eSign.UI.Models;
using eSign.UI.Properties;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Settings = eSign.Core.Settings;
using Win32Dialogs = eSign.Components.Win32;
using App = System.Windows.Application;

namespace eSign.UI.ViewModels
{
	internal class LocalSignVM : INotifyPropertyChanged
	{
		public LocalSignVM()
		{
			try
			{
				// On the UI thread the current context is the dispatcher's, so the factory
				// schedules work on that thread. Otherwise the current scheduler is used.
				if (SynchronizationContext.Current != null)
				{
					try
					{
						this._uiFactory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());
					}
					catch
					{
						this._uiFactory = new TaskFactory(TaskScheduler.Current);
					}
				}
				else
				{
					this._uiFactory = new TaskFactory(TaskScheduler.Current);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}



			this.Documents = new ObservableCollection<DocumentModel>();

			// The second argument is the starting CanExecute value. Stop and Remove start disabled
			// because no scan is running and no document is selected.
			this.AddDocumentCommand = new Command(this.DoAddDocument, true);
			this.AddFolderCommand = new Command(this.DoAddFolder, true);
			this.StopAddFolderCommand = new Command(this.DoStopAddFolder, false);
			this.RemoveDocumentCommand = new Command(this.DoRemoveDocument, false);
			this.ClearDocumentCommand = new Command(this.DoClearDocument, true);
			this.SettingCommand = new Command(DoSetting, true);
			this.SignCommand = new Command(this.DoSignCommand, true);
			this.ShowSignedFileCommand = new Command(this.DoShowSignedFile, true);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public ObservableCollection<DocumentModel> Documents { get; set; }

		/// <summary>
		/// The appearance chosen in the selector dialog, reused for every later file in the same
		/// sign run; ResetSignatureProvider clears it.
		/// </summary>
		private SignatureAppearanceVM _cacheSgn = null;

		private readonly string[] _extensions = new string[] { "*.pdf", "*.docx", "*.xlsx", "*.pptx" };

		private readonly TaskFactory _uiFactory;

		private Thread _addFolderThread;

		private DocumentModel _selectedDoc;
		public DocumentModel SelectedDocument
		{
			get { return _selectedDoc; }
			set
			{
				if (_selectedDoc != value)
				{
					_selectedDoc = value;
					// The Remove command follows the selection directly, so it is enabled only
					// while a document is selected.
					this.RemoveDocumentCommand.CanExecute = value != null;

					this.NotifyPropChanged("SelectedDocument");
				}
			}
		}

		private bool _isDocAdding = false;
		/// <summary>
		/// Trang thai dang them file (them file/folder). True la dang them 
		/// </summary>
		public bool IsDocumentAdding
		{
			get { return _isDocAdding; }
			// The setter drives UpdateCommandState and raises PropertyChanged, so it is always set
			// on the UI thread: through the dispatcher in BeginAddFolder and AddFolder, or from a
			// command handler.
			set
			{
				if (this._isDocAdding != value)
				{
					this._isDocAdding = value;
					UpdateCommandState();
					this.NotifyPropChanged("IsDocumentAdding");
				}
			}
		}

		#region Commands

		private SignatureAppearanceProvider _signatureProvider;

		public Command AddDocumentCommand { get; set; }

		public Command AddFolderCommand { get; set; }

		public Command StopAddFolderCommand { get; set; }

		public Command RemoveDocumentCommand { get; set; }

		public Command ClearDocumentCommand { get; set; }

		public Command SignCommand { get; set; }

		public Command SettingCommand { get; set; }

		public Command ShowSignedFileCommand { get; set; }

		private void UpdateCommandState()
		{
			// During a folder scan only Stop stays enabled, so nothing can change the list or
			// start signing while files are still arriving.
			if (IsDocumentAdding)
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
				// Remove is not set to false here. It keeps the false value from the scanning
				// branch unless a document is selected.
				if (SelectedDocument != null)
					this.RemoveDocumentCommand.CanExecute = true;
				this.ClearDocumentCommand.CanExecute = true;
				this.SignCommand.CanExecute = true;
				this.SettingCommand.CanExecute = true;
				this.ShowSignedFileCommand.CanExecute = true;
			}
		}
		#endregion

		#region Utility methods

		private void NotifyPropChanged(string propName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
		}

		private bool DocContains(string f)
		{
			// Paths are compared case-insensitively by linear scan, so adding n files costs on the
			// order of n² comparisons.
			foreach (DocumentModel m in Documents)
			{
				if (string.Compare(m.Path, f, true) == 0)
				{
					return true;
				}
			}

			return false;
		}

		private void AddDocument(string f)
		{
			try
			{
				// A path already in the list is ignored, and any exception from building the
				// DocumentModel drops only that one file.
				if (!DocContains(f))
				{
					Documents.Add(new DocumentModel(f));
					this.NotifyPropChanged("Documents");
				}
			}
			catch
			{
			}
		}
		#endregion

		#region Handle commands

		private void DoAddDocument()
		{
			// Each filter entry is a description and a pattern list separated by '|'. The first
			// entry covers the four formats in _extensions.
			var dlg = new OpenFileDialog { Filter = "All supported file|*.pdf;*.docx;*.xlsx;*.pptx|PDF documents|*.pdf|Word documents|*.docx|Excel documents|*.xlsx|Powerpoint slide|*.pptx|All files|*.*", Multiselect = true };
			if (dlg.ShowDialog() == true)
			{
				foreach (string file in dlg.FileNames)
				{
					AddDocument(file);
				}
			}
		}

		private bool HasSignedVersion(string f, string[] files)
		{
			string ext = Path.GetExtension(f);
			// The base name is regex-escaped and the dot before the extension is escaped. The
			// pattern is anchored only at the end. Example: f = C:\d\a.pdf gives a pattern
			// matching C:\d\a_signed.pdf and C:\d\a_signed(3).pdf, the names
			// GenerateOutputFileName produces.
			var reg = new Regex(Regex.Escape(f.Substring(0, f.Length - ext.Length)) + @"_signed(\([0-9]+\))?\" + ext + @"$");
			foreach (string item in files)
			{
				if (reg.IsMatch(item))
					return true;
			}

			return false;
		}

		private void BeginAddFolder(string path)
		{
			// Invoke is synchronous, so the commands are disabled before the worker thread starts
			// sending files.
			App.Current.Dispatcher.Invoke(() =>
			{
				this.IsDocumentAdding = true;
			}
			);

			this._addFolderThread = new Thread(AddFolder);
			this._addFolderThread.Start(path);
		}

		private void FinishAddFolder()
		{
			this.IsDocumentAdding = false;
			this._addFolderThread = null;
		}

		private void AddFolder(object pathObj)
		{
			string path = (string)pathObj;
			AddFolder(path, true);
		}

		private void AddFolder(string path, bool isroot)
		{
			// Matches any path with "_signed", an optional "(n)", and then a dot, so files that
			// are themselves signed outputs are skipped.
			var regex = new Regex(".*_signed(\\([0-9]+\\))?\\..*$");
			foreach (string ext in _extensions)
			{
				try
				{
					// Searches this folder only; its subfolders are added below, each on its own, so
					// an unreadable one drops only itself. An error on one extension drops only
					// that extension's pass.
					var files = Directory.GetFiles(path, ext, SearchOption.TopDirectoryOnly);

					for (int i = 0; i < files.Length; i++)
					{
						// An original is also skipped when a signed copy sits in the same folder.
						// Example: with a.pdf and a_signed.pdf present, neither file is queued, so
						// rescanning a folder does not queue finished work again.
						if (!regex.IsMatch(files[i]) && !HasSignedVersion(files[i], files))
						{
							// Invoke blocks until the lambda has run, so the captured loop
							// variable i still holds this iteration's value, and the collection is
							// changed only on the UI thread.
							App.Current.Dispatcher.Invoke
							(() =>
							{
								AddDocument(files[i]);
							}
							);
						}
					}
				}
				catch
				{
				}
			}

			try
			{
				// Depth-first recursion with isroot false, so an unreadable subfolder drops only
				// itself and only the outermost call finishes the scan.
				foreach (var dir in Directory.GetDirectories(path))
					AddFolder(dir, false);
			}
			catch
			{
			}

			try
			{
				// Only the root call ends the scan, through the dispatcher, because
				// FinishAddFolder changes command state and raises PropertyChanged.
				if (isroot)
					App.Current.Dispatcher.Invoke(() =>
					{
						FinishAddFolder();
					}
					);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}

		private void DoAddFolder()
		{
			// Reload rereads the stored settings before LastPath is used as the dialog's starting
			// folder. The new choice is saved so the next dialog opens there.
			Properties.Settings.Default.Reload();
			var dlg = new Win32Dialogs.FolderBrowserDialog() { SelectedPath = Properties.Settings.Default.LastPath };
			if (dlg.ShowDialog() == true)
			{
				Properties.Settings.Default.LastPath = dlg.SelectedPath;
				Properties.Settings.Default.Save();
				BeginAddFolder(dlg.SelectedPath);
			}
		}

		private void DoStopAddFolder()
		{
			// The thread is stopped and the scan is ended here, because the stopped root call
			// never reaches its own FinishAddFolder. Files already passed to the dispatcher stay
			// in the list.
			if (IsDocumentAdding)
			{
				this._addFolderThread.Abort();
				FinishAddFolder();
			}
		}

		private void DoRemoveDocument()
		{
			if (SelectedDocument != null)
			{
				Documents.Remove(SelectedDocument);
				this.NotifyPropChanged("Documents");
				// Clearing the selection also disables the Remove command through the
				// SelectedDocument setter.
				SelectedDocument = null;
			}
		}

		private void DoClearDocument()
		{
			Documents.Clear();
			this.NotifyPropChanged("Documents");
			SelectedDocument = null;
		}

		private void DoSetting(object param)
		{
			var settingWindow = new SettingsWindow();

			// The parameter is optional. When it is a Window, the settings dialog opens as that
			// window's owned child.
			if (param != null)
			{
				if (param is Window window)
					settingWindow.Owner = window;
			}

			settingWindow.ShowDialog();
			ReleaseMemory();
		}

		private void ReleaseMemory()
		{
			// The second collection reclaims objects that became unreachable only after their
			// finalizers ran.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		private void DoShowSignedFile()
		{
			if (SelectedDocument != null && !string.IsNullOrEmpty(SelectedDocument.SignedPath))
			{
				try
				{
					// With a file path, Process.Start opens the signed file in the application the
					// shell links to its type. Any failure is ignored.
					Process.Start(SelectedDocument.SignedPath);
				}
				catch
				{
				}
			}
		}

		private void DoSignCommand()
		{
			Logger.Information("Local sign");

			// Two early exits come before any dialog: an empty list, or a list whose documents
			// have all been signed successfully.
			if (Documents.Count == 0)
			{
				MessageBox.Show("Bạn chưa chọn file");
				return;
			}

			int unsignedCount = 0;
			foreach (var d in Documents)
			{
				if (d.SignedState != DocumentSignedState.Success) //Chua ky
					unsignedCount += 1;
			}

			if (unsignedCount == 0)
			{
				MessageBox.Show("Tất cả văn bản đã được ký.");
				return;
			}

			Settings.Reload();

			// The certificate is chosen, and checked if configured, once per run and used for
			// every document. Null means the user declined or the check failed, so nothing is
			// signed.
			X509Certificate2 cert = GetCertificate(Settings.CheckCertificate);

			if (cert == null)
				return;

			// Clears the cached appearance and provider so this run reads the defaults again and
			// may ask for an appearance again.
			ResetSignatureProvider();

			foreach (DocumentModel m in Documents)
			{
				if (m.SignedState != DocumentSignedState.Success)
				{
					try
					{
						SignFile(m, cert);
					}
					catch (OperationCanceledException opcan)
					{
						// Cancelling on the last document needs no question. Otherwise the user
						// either stops the whole run or goes on with the next unsigned document.
						if (m != Documents[Documents.Count - 1])
						{
							if (MessageBox.Show("Đã hủy thao tác. Bạn có muốn tiếp tục ký các file còn lại?", "Hủy thao tác", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
								break;
						}
					}
				}
			}
		}

		private void SignFile(DocumentModel doc, X509Certificate2 certificate)
		{
			Signer signer;

			// PDF files get a signer built from the current settings, the run's signature
			// appearance (which may open the selector dialog) and its placement. Office files get
			// a signer with no options. Any other type is marked as an error without touching the
			// disk.
			switch (doc.DocumentType)
			{
				case DocumentType.PDF:
					{
						signer = new PDFSigner
						{
							AppName = Resources.AppName,
							CryptoStandard = Settings.SignatureStandard,

							UseTimeStamp = Settings.InsertTimestamp,
							TSAServer = Settings.TSAServer,
							TSAUserName = Settings.TSAUser,
							TSAPassword = Settings.TSAPassword,
							TimestampingHashAlgorithm = Settings.TimestampingHashAlgorithm,

							SignatureOptions = new SignatureOptions
							{
								WrapText = true,
								FontFamily = "Times New Roman"
							},

							Signature = GetSignature(),

							SignaturePlacement = EnsureSignatureProvider().Placement
						};

						break;
					}
				case DocumentType.MSOffice:
					signer = new OfficeSigner();
					break;
				default:
					doc.SignedState = DocumentSignedState.Error;
					doc.StatusText = "Định dạng không hỗ trợ.";
					Logger.Error("Unsupported format: " + doc.Path);
					return;
			}

			if (signer == null)
				return;

			string outFile;
			try
			{
				// The output name is chosen before signing. If this step fails, the document is
				// marked as failed, and nothing has been written yet.
				outFile = GenerateOutputFileName(doc.Path);
				signer.Certificate = certificate;
				signer.InputFile = doc.Path;
				signer.OutputFile = outFile;
			}
			catch (OperationCanceledException ex)
			{
				throw ex;
			}
			catch (IOException ioex)
			{
				Logger.Error(ioex, "Error openning file.");

				doc.SignedState = DocumentSignedState.Error;
				doc.StatusText = "Không truy cập được tệp tin.";

				return;
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Error signing file.");

				doc.SignedState = DocumentSignedState.Error;
				doc.StatusText = "Có lỗi xảy ra trong quá trình ký.";

				return;
			}

			// Every failure path sets this flag, so the finally block removes the partial output.
			// Because the output name was free when chosen, the delete touches only what this
			// attempt wrote.
			bool needDeleteFile = false; //Co xoa file hay khong?
			try
			{
				bool retry;
				do
				{
					// Only timestamp configuration or timestamp request errors can lead to a
					// retry, through AskForRetry. Any other error, or a No answer, goes to the
					// outer handlers below.
					retry = false;

					try
					{
						signer.Sign();
					}
					catch (OperationCanceledException oce)
					{
						throw oce;
					}
					catch (Exception ex)
					{
						Logger.Error(ex, "Error signing file");

						retry = AskForRetry(ex);

						if (retry)
						{
							Logger.Debug("Try sign again");
							continue;
						}
						else
						{
							throw ex;
						}
					}
				} while (retry);

				// SignedPath set here is what ShowSignedFileCommand opens, and the Success state
				// keeps the document out of later runs.
				doc.SignedState = DocumentSignedState.Success;
				doc.SignedPath = outFile;
				doc.StatusText = outFile;
			}
			catch (OperationCanceledException oce)
			{
				// The partial output is deleted in finally, and the cancellation is passed up so
				// DoSignCommand can ask whether to continue.
				needDeleteFile = true;
				throw oce;
			}
			catch (FileFormatException ffex)
			{
				doc.SignedState = DocumentSignedState.Error;
				doc.StatusText = "Invalid file format";
				needDeleteFile = true;
			}
			catch (InvalidCertificateException cpex)
			{
				doc.SignedState = DocumentSignedState.Error;
				doc.StatusText = "Chứng thư không đúng.";
				needDeleteFile = true;
			}
			catch (TSAConfigException tscex)
			{
				doc.SignedState = DocumentSignedState.Error;
				doc.StatusText = "Cấu hình dấu thời gian (TSA server) không đúng. Vui lòng kiểm tra lại.";
				needDeleteFile = true;
			}
			catch (TimeStampRequestException tsrex)
			{
				doc.SignedState = DocumentSignedState.Error;
				doc.StatusText = "Không thể kết nối với máy chủ cấp dấu thời gian (TSA server).";
				needDeleteFile = true;
			}
			catch (Exception ex)
			{
				doc.SignedState = DocumentSignedState.Error;
				doc.StatusText = "Có lỗi xảy ra trong quá trình ký.";
				needDeleteFile = true;
			}
			finally
			{
				if (needDeleteFile)
				{
					try
					{
						File.Delete(outFile);
					}
					catch { }
				}
			}
		}

		private bool AskForRetry(Exception ex)
		{
			string msg;
			// Only the two timestamp error types offer a retry. Every other exception returns
			// false without a prompt.
			if (ex is TSAConfigException)
			{
				msg = "Địa chỉ máy chủ cấp dấu thời gian (TSA server) không đúng. Vui lòng kiểm tra lại.";
			}
			else if (ex is TimeStampRequestException)
			{
				msg = "Không thể kết nối với máy chủ cấp dấu thời gian (TSA server).";
			}
			else
				return false;

			return MessageBox.Show(msg + " \nThử lại?", "Lỗi ký văn bản", MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes;
		}

		/// <summary>
		/// Lay chung thu
		/// </summary>
		/// <param name="verify">Co xac thuc hay khong</param>
		/// <returns>The <see cref="X509Certificate2"/>.</returns>
		private X509Certificate2 GetCertificate(bool verify)
		{
			bool showValid = Settings.ShowValidCert;
			// The issuer filter applies only when FilterByCertIssuer is set, and a null issuer
			// becomes empty.
			string issuer = (Settings.FilterByCertIssuer) ? Settings.CertIssuer ?? string.Empty : string.Empty;

			var cert = DigitalCertificate.LoadCertificate(showValid, issuer, "Chứng thư", "Vui lòng chọn chứng thư!", Settings.ShowLocalCert);
			if (cert == null)
			{
				MessageBox.Show("Bạn chưa chọn chứng thư.", "Lỗi");
				Logger.Warning("No certificate selected.");
				return null;
			}

			try
			{
				if (verify)
				{
					var type = Settings.CertificateVerificationType;
					var status = DigitalCertificate.VerifyDigitalCertificate(cert, type);

					string msg = null;
					switch (status)
					{
						case CertificateStatus.Valid:
							break;
						case CertificateStatus.Expired:
							msg = "Chứng thư đã hết hạn.";
							break;
						case CertificateStatus.Revoked:
							msg = "Chứng thư đã bị thu hồi.";
							break;
						case CertificateStatus.Unknown:
						case CertificateStatus.NotPresent:
						default:
							msg = "Không thể kiểm tra tình trạng chứng thư.";
							break;
					}

					// A status other than Valid does not block signing by itself. The user
					// decides. Unknown, NotPresent and any unlisted status share one message.
					if (status != CertificateStatus.Valid)
					{
						var res = MessageBox.Show(msg + "\nTiếp tục ký?", "Lỗi",
							MessageBoxButton.YesNo, MessageBoxImage.Warning);
						if (res != MessageBoxResult.Yes)
							return null;

						if (Logger.IsEnabled(LogLevel.Debug))
						{
							Logger.Debug(string.Format("Verification returns {0}. Type: {1}", status, type));
						}
					}
				}

				return cert;
			}
			catch (Exception e)
			{

				// Any exception while checking the certificate ends the run with this message and
				// a null result.
				MessageBox.Show("Chứng thư không đúng hoặc bạn chưa cắm USB token.", "Lỗi");
				Logger.Error(e, "Cannot verify certificate.");
				return null;
			}
		}

		private string GenerateOutputFileName(string path)
		{
			// Example: C:\d\a.pdf gives C:\d\a_signed.pdf. If that file exists, the name becomes
			// a_signed(1).pdf, then a_signed(2).pdf, and so on. With no dot in the path,
			// LastIndexOf returns -1 and Substring throws, which SignFile records as a failed
			// document.
			int dot = path.LastIndexOf('.');

			string baseName = path.Substring(0, dot);
			string ext = path.Substring(dot);
			baseName += "_signed";

			string outFile = baseName + ext;

			int n = 0;
			while (File.Exists(outFile))
			{
				n++;
				outFile = baseName + "(" + n + ")" + ext;
			}

			return outFile;
		}

		private Signature GetSignature()
		{
			var provider = EnsureSignatureProvider();

			var sgn = this._cacheSgn;

			// The order is the cached dialog choice, then the provider's default, then the
			// selector dialog. Only a dialog choice is cached. A cancelled dialog returns null and
			// is shown again for the next file.
			if (sgn == null)
			{
				var usedsgn = provider.GetDefault();
				sgn = usedsgn == null ? null : new SignatureAppearanceVM(usedsgn, false);
			}

			if (sgn == null)
			{
				var selector = new SignatureSelectorDialog(provider);

				if (selector.ShowDialog() == true)
				{
					sgn = selector.Signature;
					this._cacheSgn = sgn;
				}
			}

			return sgn?.Signature;
		}

		private void ResetSignatureProvider()
		{
			this._cacheSgn = null;
			this._signatureProvider = null;
		}

		/// <summary>
		/// Created lazily and shared for the rest of the run until ResetSignatureProvider clears it.
		/// </summary>
		private SignatureAppearanceProvider EnsureSignatureProvider()
		{
			if (this._signatureProvider != null)
				return this._signatureProvider;

			this._signatureProvider = new SignatureAppearanceProvider();

			return this._signatureProvider;
		}
		#endregion
	}
}
