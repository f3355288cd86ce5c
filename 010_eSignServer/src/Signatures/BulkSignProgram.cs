/*
 * Runs a bulk-signing session with a user interface. Run starts a SignApp, and its startup handler
 * shows one signing dialog for all input files. The user picks one certificate and one task; the
 * certificate is checked once, and then each file is signed as XML, PDF or Office according to its
 * MIME type. Each file's outcome goes into a list in input order, null for success and an
 * exception otherwise, and the list is passed to SetResult. Closing the dialog without confirming
 * calls SetCanceled instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using eSign.Components;
using eSign.Components.Vms;
using eSign.Server.Dtos;
using eSign.Server.GUIs;
using eSign.UI;
using eSign.Core;
using eSign.Core.Certificates;
using eSign.Core.Signatures;
using System.Drawing;
using eSign.Server.Files;

namespace eSign.Server.Signatures
{
    internal class BulkSignProgram : GUIProgram
    {
        /// <summary>
        /// When this is null, Sign replaces it with an empty DTO, so later steps such as reading
        /// AutoPosition can rely on it.
        /// </summary>
        private eSign.Server.Dtos.SignatureDto _signature;
        readonly string _origin;
        /// <summary>
        /// Created on first use by GetSgnStore.
        /// </summary>
        private SignatureAppearanceProvider _sgnProvider;
        /// <summary>
        /// The two lists are paired by index: output path i receives the signed form of input path
        /// i. The output list therefore needs at least as many entries as the input list.
        /// </summary>
        readonly List<string> _inputPaths, _outputPaths;

        public BulkSignProgram(string origin, List<string> inputPaths, List<string> outputPaths, eSign.Server.Dtos.SignatureDto signature)
        {
            _origin = origin;
            _inputPaths = inputPaths;
            _outputPaths = outputPaths;
            _signature = signature;
        }

        /// <summary>
        /// Blocks in app.Run until the startup handler shuts the app down. Any exception caught
        /// here becomes the program's faulted outcome, and the finally block shuts the app down if
        /// it was created.
        /// </summary>
        public override void Run()
        {
            SignApp app = null;
            try
            {
                app = new SignApp();
                app.Startup += AppStartup;
                app.Run();
            }
            catch (Exception ex)
            {
                this.SetException(ex);
            }
            finally
            {
                if (app != null)
                {
                    app.Shutdown();
                    app = null;
                }
            }
        }

        /// <summary>
        /// Sign returns null only when the dialog is not confirmed, so null maps to cancellation
        /// and any list maps to a result, even a list made entirely of exceptions. An exception
        /// thrown by Sign leaves this handler before either call and before the shutdown.
        /// </summary>
        private void AppStartup(object sender, StartupEventArgs e)
        {
            var outcome = Sign();
            if (outcome != null)
                SetResult(outcome);
            else
                SetCanceled();

            var app = sender as SignApp;
            if (app != null)
            {
                app.Shutdown();
            }
        }

        List<Exception> Sign()
        {
            // After this replacement, GetSignatureOptions always gets a DTO from here, and the PDF
            // step can read AutoPosition.
            if (_signature == null)
                _signature = new eSign.Server.Dtos.SignatureDto();

            // The dialog is given exactly one signature option, built from the DTO, so its tasks
            // are read back with index 0.
            var availableOptions = new List<SignatureOptions> { GetSignatureOptions(_signature) };
            var signData = new SignatureData();
            // The threshold is -1 when reduced PDF rendering quality is turned off in settings.
            var opts = new WndSignUiOptions() { ReducePdfRQThreshold = Settings.ReducePdfRenderingQuality ? Settings.ReducePdfQualityThreshold : -1 };

            X509Certificate2 certificate;
            SignTaskOptionsVM task;

            using (var wnd = new WndSign(_inputPaths, availableOptions, 0, signData, opts))
            {
                var dlgResult = wnd.ShowDialog();

                // ShowDialog returns a nullable bool. Both false and null end the run with null,
                // which AppStartup treats as canceled.
                if (dlgResult != true)
                    return null;

                certificate = wnd.SelectedCertificate;
                task = wnd.GetTasks()[0];
            }

            // Runs once for the whole batch. A missing certificate, a failed verification or a
            // declined warning throws out of Sign before any file is signed.
            SignatureHelpers.VerifyCertAndAsk(certificate, Log.Logger);

            /*---Sign files----------------------------------------------*/
            var results = new List<Exception>(); // Note: null object can be considered success outcome (nothing to be done).

            // Each pass adds exactly one entry to results, including the stop branch below, so
            // results[i] is the outcome of input i.
            for (var i = 0; i < _inputPaths.Count; i++)
            {
                try
                {
                    var inputPath = _inputPaths[i];
                    var outputPath = _outputPaths[i];

                    // A missing input file becomes a FileNotFoundException recorded for that file,
                    // and the loop moves on.
                    if (!File.Exists(inputPath)) throw new FileNotFoundException();

                    // The kind comes from a MIME lookup on the path. A null or DT_DATA result
                    // falls to the default branch.
                    var dataType = SignatureHelpers.GetSignableDataType(Mime.Lookup(inputPath));

                    switch (dataType)
                    {
                        case SignableDataTypes.DT_XML:
                            SignXml(certificate, inputPath, outputPath);
                            results.Add(null);
                            break;

                        case SignableDataTypes.DT_PDF:
                            // Only PDF signing uses the task's appearance and the DTO's
                            // AutoPosition.
                            SignPdf(task, certificate, inputPath, outputPath, _signature.AutoPosition);
                            results.Add(null);
                            break;

                        case SignableDataTypes.DT_MSOFFICE:
                            SignMsOffice(certificate, inputPath, outputPath);
                            results.Add(null);
                            break;

                        case SignableDataTypes.DT_DATA:
                        default:
                            // The generic handler below catches this, so an unsupported file is
                            // recorded and the remaining files are still signed.
                            throw new DataTypeNotSupportedException("Data type \"" + dataType + "\" is not supported");
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // A cancellation from a signer, which TrySign rethrows unchanged, is recorded
                    // for the current file before the user is asked about the rest.
                    results.Add(ex);

                    // No question is asked after the last file, since nothing remains.
                    if (i < _inputPaths.Count - 1)
                    {
                        if (MessageBox.Show("Đã hủy thao tác. Bạn có muốn tiếp tục ký các file còn lại?", "Hủy thao tác", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            // Any answer other than Yes fills every remaining slot with a
                            // cancellation exception, so the list length still equals the input
                            // count. Example: with 4 files, a cancel at index 1 and the answer No,
                            // results are [null, canceled, canceled, canceled].
                            i++;
                            while (i < _inputPaths.Count)
                            {
                                results.Add(new OperationCanceledException("The operation was canceled by the user."));
                                i++;
                            }
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other error is recorded and the loop continues with the next file. This
                    // includes an error that TrySign rethrows after the user declines a retry.
                    results.Add(ex);
                }
            }

            return results;
        }

        /// <summary>
        /// Signs through TrySign. The flag holds the signer's return value once an attempt
        /// completes, and an exception that TrySign rethrows escapes to Sign's handlers.
        /// </summary>
        bool SignXml(System.Security.Cryptography.X509Certificates.X509Certificate2 cert, string inputPath, string outputPath)
        {
            var signer = new XmlSigner()
            {
                Certificate = cert,
                InputFile = inputPath,
                OutputFile = outputPath,
            };

            bool signed = false;

            SignatureHelpers.TrySign(() =>
            {
                signed = signer.Sign();

            }, Log.Logger);

            return signed;
        }

        /// <summary>
        /// Same flow as SignXml, using the Office signer.
        /// </summary>
        bool SignMsOffice(X509Certificate2 cert, string inputPath, string outputPath)
        {
            var signer = new OfficeSigner()
            {
                Certificate = cert,
                InputFile = inputPath,
                OutputFile = outputPath,
            };

            bool signed = false;

            SignatureHelpers.TrySign(() =>
            {
                signed = signer.Sign();

            }, Log.Logger);

            return signed;
        }

        /// <summary>
        /// Signs a PDF with the task's appearance, a placement from GetOptsLocation, and crypto and
        /// timestamp settings read from Core.Settings at call time. The placement stays null for
        /// files without a .pdf extension.
        /// </summary>
        bool SignPdf(SignTaskOptionsVM task, X509Certificate2 certificate, string inputPath, string outputPath, SignatureAutoPosition apos)
        {
            /*---Appearance----------*/
            Signature appearance = task.SignatureAppearance?.Signature;

            /*---Placement----------*/
            SignaturePlacement placement = SupportSignatureAppearance(inputPath) ? GetOptsLocation(inputPath, apos, appearance, task.SignatureOptions, task.SignatureData) : null;

            /*---PDF Signer---*/
            var signer = new PDFSigner()
            {
                Certificate = certificate,
                InputFile = inputPath,
                OutputFile = outputPath,

                AppName = "Daldaza eSign 2.0",

                SignatureOptions = task.SignatureOptions,
                CryptoStandard = Core.Settings.SignatureStandard,

                UseTimeStamp = Core.Settings.InsertTimestamp,
                TSAServer = Core.Settings.TSAServer,
                TSAUserName = Core.Settings.TSAUser,
                TSAPassword = Core.Settings.TSAPassword,
                TimestampingHashAlgorithm = Core.Settings.TimestampingHashAlgorithm,

                Signature = appearance,
                SignaturePlacement = placement,
                SignData = task.SignatureData
            };

            bool signed = false;

            SignatureHelpers.TrySign(() =>
            {
                signed = signer.Sign();
            }, Log.Logger);

            return signed;
        }

        /// <summary>
        /// Chooses where the visible signature goes. Preset measures the appearance and, when an
        /// auto position is given, searches the PDF for a spot of that size; if none is found, only
        /// the size is set. User and unknown selections use a clone of the stored placement
        /// whenever there is no appearance, no auto position, or no spot found.
        /// </summary>
        SignaturePlacement GetOptsLocation(string fileName, SignatureAutoPosition apos, Signature sgn, SignatureOptions opts, SignatureData signData)
        {
            // Measuring uses the Clone result, or a fresh SignatureData when the task has none.
            // opts must not be null, since its Selection is read directly.
            signData = signData?.Clone() ?? new SignatureData();
            switch (opts.Selection)
            {
                // No visible signature, so the PDF signer gets a null placement.
                case SignatureSelection.None:
                    return null;

                case SignatureSelection.Preset:
                    {
                        // Measured with the arguments 300 and 200; the returned Width and Height
                        // become the placement size.
                        var measure = SignatureRenderer.MeasureSignature(sgn, signData, opts, 300f, 200f);
                        if (apos != null)
                        {
                            using (var fi = PdfSignatureLocater.FromFile(fileName))
                            {
                                // The locater is disposed after the search. On a miss, the
                                // placement carries only the size, with no position.
                                return fi.TryFindLocation(apos, measure.Width, measure.Height, out SignaturePlacement place) ? place : new SignaturePlacement() { Width = measure.Width, Height = measure.Height };
                            }
                        }
                        else
                            return new SignaturePlacement() { Width = measure.Width, Height = measure.Height };
                    }

                case SignatureSelection.User:
                default:
                    {
                        if (sgn != null)
                        {
                            if (apos != null)
                            {
                                var measure = SignatureRenderer.MeasureSignature(sgn, signData, opts, 300f, 200f);
                                using (var fi = PdfSignatureLocater.FromFile(fileName))
                                {
                                    return fi.TryFindLocation(apos, measure.Width, measure.Height, out SignaturePlacement place) ? place : GetSgnStore().Placement.Clone();
                                }
                            }
                            else
                            {
                                return GetSgnStore().Placement.Clone();
                            }
                        }
                        else
                        {
                            return GetSgnStore().Placement.Clone();
                        }
                    }
            }
        }

        /// <summary>
        /// Maps the request DTO to the dialog's SignatureOptions. Preset builds a description-mode
        /// appearance from the DTO's fields, defaulting to center, bottom and wrapped text. Named
        /// looks up an appearance id in the client settings for this origin. User and Named copy
        /// any alignment and wrap overrides, and every selection except None copies any font and
        /// color overrides.
        /// </summary>
        private SignatureOptions GetSignatureOptions(eSign.Server.Dtos.SignatureDto sgn)
        {
            // A null DTO yields a User-selection option with a fixed name and no appearance.
            if (sgn == null)
            {
                return new SignatureOptions()
                {
                    Name = "Chữ ký",
                    Selection = SignatureSelection.User
                };
            }

            var opts = new SignatureOptions()
            {
                Name = sgn.Name,
                Selection = SignatureHelpers.SignatureSelectionFromDto(sgn.Selection)
            };

            var visual = sgn.Appearance;

            // This branch reads visual.Fields without a null check, so a Preset DTO needs an
            // Appearance.
            if (sgn.Selection == SignatureSelectionDto.Preset)
            {
                opts.Appearance = new Signature()
                {
                    Label = sgn.Name,
                    RenderingMode = SignatureRenderingMode.Description,
                    Fields = visual.Fields,

                    TextAlign = visual.TextAlign ?? TextAlign.Center,
                    VerticalAlign = visual.VerticalAlign ?? VerticalAlign.Bottom,
                    WrapText = visual.WrapText ?? true
                };
            }
            else if (sgn.Selection == SignatureSelectionDto.User
                || sgn.Selection == SignatureSelectionDto.Named)
            {
                // SignatureSelectionFromDto has already mapped Named to User. Here Named also
                // looks up its key in the settings saved for this origin, and Appearance stays
                // unset when the key is absent or its id is empty.
                if (sgn.Selection == SignatureSelectionDto.Named)
                {
                    var cfg = Core.ClientSettings.ClientSettingsManager.Default.GetSettings(_origin);
                    if (cfg?.NamedSignatures != null && cfg.NamedSignatures.ContainsKey(sgn.AppearanceKey))
                    {
                        var appr = cfg.NamedSignatures[sgn.AppearanceKey].SignatureId;
                        if (!string.IsNullOrEmpty(appr))
                        {
                            opts.Appearance = new Signature() { Id = appr };
                        }
                    }
                }

                if (visual != null)
                {
                    if (visual.TextAlign != null)
                    {
                        opts.TextAlign = visual.TextAlign.Value;
                    }

                    if (visual.VerticalAlign != null)
                    {
                        opts.VerticalAlign = visual.VerticalAlign.Value;
                    }

                    if (visual.WrapText != null)
                    {
                        opts.WrapText = visual.WrapText.Value;
                    }
                }
            }

            // Applies after the Preset appearance is built, so Preset also receives the font and
            // color overrides.
            if (sgn.Selection != SignatureSelectionDto.None)
            {
                if (visual != null)
                {
                    if (visual.FontFamily != null)
                    {
                        opts.FontFamily = visual.FontFamily;
                    }

                    if (visual.FontSize != null)
                    {
                        opts.FontSize = visual.FontSize.Value;
                    }

                    if (visual.FontStyle != null)
                    {
                        opts.FontStyle = visual.FontStyle.Value;
                    }

                    if (visual.TextColor != null)
                    {
                        opts.TextColor = visual.TextColor.Value;
                    }
                }
            }

            return opts;
        }

        /// <summary>
        /// The extension check ignores case, so "a.PDF" qualifies.
        /// </summary>
        private bool SupportSignatureAppearance(string fileName)
        {
            return string.Compare(Path.GetExtension(fileName), ".pdf", true) == 0;
        }

        /// <summary>
        /// Creates one provider on first call and reuses it for every later placement lookup in
        /// this program.
        /// </summary>
        SignatureAppearanceProvider GetSgnStore()
        {
            return _sgnProvider ?? (_sgnProvider = new SignatureAppearanceProvider());
        }
    }
}
