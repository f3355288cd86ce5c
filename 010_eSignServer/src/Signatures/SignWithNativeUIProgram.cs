/*
 * Runs one native-UI signing of an input file into an output path and reports the outcome through
 * GUIProgram's result methods. Run starts a SignApp whose Startup handler signs, sets a result or
 * cancellation, and shuts the app down. The file's MIME type chooses XML, Office or PDF signing;
 * XML and Office show a certificate picker, while PDF shows the WndSign window, which returns a
 * certificate, annotations and a list of sign tasks that are chained through temporary files.
 * Signature choices sent by the client are turned into window options first, with appearances from
 * the appearance provider and positions from a locater opened on the input PDF.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using Drawing = System.Drawing;
using esAppCore = eSign.Core;
using eSign.Core;
using eSign.Core.Certificates;
using eSign.Core.Conversion;
using eSign.Core.Signatures;
using eSign.Components;
using eSign.Components.Vms;
using eSign.Server.GUIs;
using eSign.Server.Dtos;
using eSign.Server.Files;
using eSign.UI;

namespace eSign.Server.Signatures
{
    internal class SignWithNativeUIProgram : GUIProgram
    {
        /// <summary>
        /// Options may be null; Sign replaces them with defaults before use.
        /// </summary>
        public SignWithNativeUIProgram(string origin, string inputPath, string outputPath, SignOptionsDto options)
        {
            _origin = origin;
            _inputPath = inputPath;
            _outputPath = outputPath;
            _options = options;
        }

        /// <summary>
        /// An exception escaping app creation or app.Run is recorded with SetException, and the app
        /// is shut down in every case.
        /// </summary>
        public override void Run()
        {
            SignApp? app = null;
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
        /// Only a true result from Sign sets the result; false or an OperationCanceledException
        /// both mean cancellation, and any other exception leaves this handler. Shutting the app
        /// down here lets app.Run in Run return.
        /// </summary>
        private void AppStartup(object? sender, StartupEventArgs e)
        {
            bool signed;
            try
            {
                signed = Sign();
            }
            catch (System.OperationCanceledException)
            {
                signed = false;
            }
            if (signed)
            {
                this.SetResult(true);
            }
            else
            {
                this.SetCanceled();
            }

            if (sender is SignApp app)
            {
                app.Shutdown();
            }
        }

        /// <summary>
        /// Throws FileNotFoundException for a missing input and DataTypeNotSupportedException for a
        /// type other than XML, PDF or Office, before any window is shown.
        /// </summary>
        private bool Sign()
        {
            if (!File.Exists(_inputPath))
                throw new FileNotFoundException();

            if (_options == null)
            {
                _options = new SignOptionsDto();
            }
            var docType = SignatureHelpers.GetSignableDataType(Mime.Lookup(_inputPath));
            switch (docType)
            {
                case SignableDataTypes.DT_XML:
                    return SignXml();
                case SignableDataTypes.DT_PDF:
                    return SignPdf();
                case SignableDataTypes.DT_MSOFFICE:
                    return SignMsOffice();
                default:
                    throw new DataTypeNotSupportedException($"Data type \"{docType}\" is not supported");
            }
        }

        private bool SignXml()
        {
            var signed = false;
            var signer = new XmlSigner();
            // The issuer filter is an empty string when filtering is off or no issuer is
            // configured; the chosen certificate is checked with VerifyCertAndAsk before it is
            // assigned.
            var cert = DigitalCertificate.LoadCertificate(
                Core.Settings.ShowValidCert,
                Core.Settings.FilterByCertIssuer ? (Core.Settings.CertIssuer ?? string.Empty) : string.Empty,
                "Chứng thư",
                "Vui lòng chọn chứng thư!",
                Core.Settings.ShowLocalCert
             );
            SignatureHelpers.VerifyCertAndAsk(cert, Log.Logger);
            signer.Certificate = cert;
            signer.InputFile = _inputPath;
            signer.OutputFile = _outputPath;
            // signed changes only if the action passed to TrySign runs and Sign returns; otherwise
            // false is returned.
            SignatureHelpers.TrySign(() => { signed = signer.Sign(); }, Log.Logger);
            return signed;
        }

        /// <summary>
        /// Same flow as SignXml, with an Office signer.
        /// </summary>
        private bool SignMsOffice()
        {
            var signed = false;
            var signer = new OfficeSigner();
            var cert = DigitalCertificate.LoadCertificate(
                Core.Settings.ShowValidCert,
                Core.Settings.FilterByCertIssuer ? (Core.Settings.CertIssuer ?? string.Empty) : string.Empty,
                "Chứng thư",
                "Vui lòng chọn chứng thư!",
                Core.Settings.ShowLocalCert
             );
            SignatureHelpers.VerifyCertAndAsk(cert, Log.Logger);
            signer.Certificate = cert;
            signer.InputFile = _inputPath;
            signer.OutputFile = _outputPath;
            SignatureHelpers.TrySign(() => { signed = signer.Sign(); }, Log.Logger);
            return signed;
        }

        private bool SignPdf()
        {
            var data = new SignatureData();
            var sigs = GetSignatureOptions(_options.Signatures, data, out int sigDefault);
            // -1 is passed as the threshold when reduced PDF rendering quality is turned off.
            var options = new WndSignUiOptions
            {
                ReducePdfRQThreshold = Core.Settings.ReducePdfRenderingQuality ? Core.Settings.ReducePdfQualityThreshold : -1
            };

            IEnumerable<eSign.Core.Pdf.PdfAnnotation>? annotations;
            X509Certificate2 certificate;
            List<SignTaskOptionsVM> tasks;
            
            var wnd = new WndSign(_inputPath, sigs, sigDefault, data, options);
            
            try
            {
                // A closed or cancelled window returns false before any file is changed; the
                // window's results are copied out before it is disposed in the finally.
                var res = wnd.ShowDialog();
                if (!res.HasValue || !res.Value)
                {
                    return false;
                }
                
                annotations = wnd.Annotations;
                certificate = wnd.SelectedCertificate;
                tasks = wnd.GetTasks();
            }
            finally
            {
                wnd.Dispose();
            }

            // Annotations are written into the input file itself, before the first task reads it.
            if (annotations != null)
            {
                eSign.Core.Signatures.PdfUtils.AddAnnotation(_inputPath, annotations);
            }

            bool signed = false;
            string? nextInput = null;
            // Example with three tasks: input goes to temp A, A to temp B, and B to the output
            // path. Each temp is deleted once the next task has read it. If tasks is empty,
            // nothing is signed and false is returned; a task that fails ends the loop.
            for (var i = 0; i < tasks.Count; i++)
            {
                // After the first task, the input is the temp file produced by the previous task.
                var currentInput = i == 0 ? _inputPath : nextInput;
                // The last task writes straight to the output path and earlier ones write to new
                // temp files; with one task the input is signed directly into the output.
                var currentOutput = i == tasks.Count - 1 ? _outputPath : GenerateTempFile();
                
                try
                {
                    signed = ExecPdfSignTask(tasks[i], certificate, currentInput, currentOutput);
                }
                finally
                {
                    // A failed intermediate output is deleted.
                    if (i < tasks.Count - 1)
                    {
                        // A successful intermediate output becomes the next task's input.
                        if (signed)
                        {
                            nextInput = currentOutput;
                        }
                        else
                        {
                            try { File.Delete(currentOutput); } catch { }
                        }
                    }

                    // From the second task on, the previous temp file is removed whether this task
                    // signed or not; the original input is never deleted.
                    if (i > 0)
                    {
                        try { File.Delete(currentInput); } catch { }
                    }
                }
                // signed reflects only the last task run, so true at the end means every task
                // succeeded.
                if (!signed) break;
            }

            return signed;
        }

        /// <summary>
        /// Builds a PDF signer from one task's options, appearance, placement and data, plus the
        /// global standard and timestamp settings. The certificate goes through VerifyCertAndAsk
        /// for each task, and the result stays false unless the signing action sets it.
        /// </summary>
        private bool ExecPdfSignTask(SignTaskOptionsVM task, X509Certificate2 certificate, string inputPath, string outputPath)
        {
            var signer = new PDFSigner
            {
                AppName = "Daldaza eSign 2.0",
                SignatureOptions = task.SignatureOptions,
                CryptoStandard = Core.Settings.SignatureStandard,
                UseTimeStamp = Core.Settings.InsertTimestamp,
                TSAServer = Core.Settings.TSAServer,
                TSAUserName = Core.Settings.TSAUser,
                TSAPassword = Core.Settings.TSAPassword,
                TimestampingHashAlgorithm = Core.Settings.TimestampingHashAlgorithm,
                Signature = task.SignatureAppearance?.Signature,
                SignaturePlacement = task.SignaturePlacement,
                SignData = task.SignatureData
            };
            SignatureHelpers.VerifyCertAndAsk(certificate, Log.Logger);
            signer.Certificate = certificate;
            signer.InputFile = inputPath;
            signer.OutputFile = outputPath;
            bool signed = false;

            SignatureHelpers.TrySign(() => { signed = signer.Sign(); }, Log.Logger);
            return signed;
        }

        /// <summary>
        /// Path.GetTempFileName creates an empty file and returns its path; the signer is given
        /// that path as its output.
        /// </summary>
        private string GenerateTempFile()
        {
            return Path.GetTempFileName();
        }

        /// <summary>
        /// Turns the client's signature list into window options. With no list there is one
        /// User entry at index 0; otherwise the first entry marked IsDefault gives the default
        /// index, and -1 means none is marked.
        /// </summary>
        private List<SignatureOptions> GetSignatureOptions(List<SignatureDto>? sgns, SignatureData data, out int defaultIndex)
        {
            if (sgns == null || sgns.Count == 0)
            {
                defaultIndex = 0;
                return new List<SignatureOptions> {
                    new SignatureOptions
                    {
                        Name = "Chữ ký",
                        Selection = SignatureSelection.User
                    }
                };
            }

            // defInx is captured by the lambda and set while ToList enumerates, so the first
            // IsDefault entry wins; it is read only after ToList finishes.
            int defInx = -1;
            List<SignatureOptions> result;
            try
            {
                result = sgns.Select((x, i) =>
                {
                    if (defInx < 0 && x.IsDefault)
                    {
                        defInx = i;
                    }

                    var sgnOpts = new SignatureOptions
                    {
                        Name = x.Name,
                        Selection = SignatureHelpers.SignatureSelectionFromDto(x.Selection)
                    };

                    var apm = x.Appearance;

                    // Preset entries build their appearance entirely from the DTO and render it as
                    // Description; alignment values missing from the DTO fall back to enum defaults and
                    // wrapping falls back to true.
                    if (x.Selection == SignatureSelectionDto.Preset)
                    {
                        // Preset alignment and wrapping live on the appearance itself, unlike User
                        // and Named entries, where they are set on the options.
                        sgnOpts.Appearance = new Core.Signatures.Signature
                        {
                            Label = x.Name,
                            RenderingMode = SignatureRenderingMode.Description,
                            Fields = apm.Fields,
                            TextAlign = apm.TextAlign ?? default,
                            VerticalAlign = apm.VerticalAlign ?? default,
                            WrapText = apm.WrapText ?? true,
                        };
                    }
                    else if (x.Selection == SignatureSelectionDto.User ||
                        x.Selection == SignatureSelectionDto.Named)
                    {
                        // For Named entries the origin's client settings map AppearanceKey to a
                        // stored signature id, and that appearance is loaded from the provider.
                        if (x.Selection == SignatureSelectionDto.Named &&
                            !string.IsNullOrEmpty(x.AppearanceKey))
                        {
                            var clSettings = Core.ClientSettings.ClientSettingsManager.Default.GetSettings(_origin);
                            if (clSettings?.NamedSignatures != null &&
                                clSettings.NamedSignatures.ContainsKey(x.AppearanceKey))
                            {
                                var sgnId = clSettings.NamedSignatures[x.AppearanceKey].SignatureId;
                                if (!string.IsNullOrEmpty(sgnId))
                                {
                                    sgnOpts.Appearance = GetSgnStore().GetById(sgnId);
                                }
                            }
                        }

                        // An unknown key, missing settings or an empty id falls back to the
                        // provider's default appearance.
                        if (sgnOpts.Appearance == null)
                        {
                            sgnOpts.Appearance = GetSgnStore().GetDefault();
                        }

                        // These overrides are set on the options, not on the stored appearance
                        // object.
                        if (apm != null)
                        {
                            if (apm.TextAlign != null)
                                sgnOpts.TextAlign = apm.TextAlign;
                            if (apm.VerticalAlign != null)
                                sgnOpts.VerticalAlign = apm.VerticalAlign;
                            if (apm.WrapText != null)
                                sgnOpts.WrapText = apm.WrapText;
                        }
                    }

                    // Font and color overrides apply to every visible selection, Preset included.
                    if (x.Selection != SignatureSelectionDto.None)
                    {
                        if (apm != null)
                        {
                            if (apm.FontFamily != null) sgnOpts.FontFamily = apm.FontFamily;
                            if (apm.FontSize != null) sgnOpts.FontSize = apm.FontSize;
                            if (apm.FontStyle != null) sgnOpts.FontStyle = apm.FontStyle;
                            if (apm.TextColor != null) sgnOpts.TextColor = apm.TextColor;
                        }
                    }

                    // Placement is computed last because measuring uses the appearance and the
                    // font settings set above.
                    sgnOpts.Placement = GetOptsLocation(x.AutoPosition, sgnOpts.Appearance, sgnOpts, data);

                    return sgnOpts;
                })
                .ToList();
            }
            finally
            {
                // Closes the locater that placement may have opened on the input PDF, even when
                // mapping throws.
                DisposeSgnLocater();
            }
            defaultIndex = defInx;
            return result;
        }

        private eSign.Core.Signatures.SignaturePlacement? GetOptsLocation(eSign.Core.Signatures.SignatureAutoPosition apos, Core.Signatures.Signature? sgn, SignatureOptions opts, SignatureData? signData)
        {
            var sgnData = signData?.Clone() ?? new SignatureData();
            switch (opts.Selection)
            {
                case SignatureSelection.None:
                    //Invisible signature has no location
                    return null;
                case SignatureSelection.Preset:
                    // Preset signatures are measured within a 300 by 200 bound; without an
                    // auto-position, or when no location fits, only that size is returned and the
                    // position keeps its defaults.
                    var presetSize = eSign.Core.Signatures.SignatureRenderer.MeasureSignature(sgn, sgnData, opts, 300, 200);
                    if (apos != null)
                    {
                        if (!EnsureSgnLocater().TryFindLocation(apos, presetSize.Width, presetSize.Height, out var location))
                        {
                            return new eSign.Core.Signatures.SignaturePlacement()
                            {
                                Width = presetSize.Width,
                                Height = presetSize.Height
                            };
                        }
                        return location;
                    }
                    else
                    {
                        return new eSign.Core.Signatures.SignaturePlacement()
                        {
                            Width = presetSize.Width,
                            Height = presetSize.Height
                        };
                    }
                case SignatureSelection.User:
                default:
                    // With an appearance and an auto-position the locater is tried; otherwise, or
                    // when it finds no place, the provider's saved placement is cloned and resized
                    // to the appearance.
                    if (sgn != null)
                    {
                        if (apos != null)
                        {
                            var userSize = eSign.Core.Signatures.SignatureRenderer.MeasureSignature(sgn, sgnData, opts, 300, 200);
                            if (!EnsureSgnLocater().TryFindLocation(apos, userSize.Width, userSize.Height, out var location))
                            {
                                return AdjustPlacementSize(GetSgnStore().Placement.Clone(), sgn, opts, sgnData);
                            }
                            return location;
                        }
                        else
                        {
                            return AdjustPlacementSize(GetSgnStore().Placement.Clone(), sgn, opts, sgnData);
                        }
                    }
                    else
                    {
                        return AdjustPlacementSize(GetSgnStore().Placement.Clone(), sgn, opts, sgnData);
                    }
            }
        }

        /// <summary>
        /// Measures within the placement's current width and height and writes the measured size
        /// back, keeping its position; callers pass a clone of the provider's saved placement.
        /// </summary>
        private static eSign.Core.Signatures.SignaturePlacement AdjustPlacementSize(eSign.Core.Signatures.SignaturePlacement place, Core.Signatures.Signature? sgn, SignatureOptions opts, SignatureData? signData)
        {
            var sz = eSign.Core.Signatures.SignatureRenderer.MeasureSignature(sgn, signData, opts, place.Width, place.Height);
            place.Width = sz.Width;
            place.Height = sz.Height;
            return place;
        }

        /// <summary>
        /// The locater is opened on the input file once and reused until DisposeSgnLocater clears
        /// it.
        /// </summary>
        private eSign.Core.Signatures.PdfSignatureLocater EnsureSgnLocater()
        {
            if (_sgnLocater == null)
            {
                _sgnLocater = eSign.Core.Signatures.PdfSignatureLocater.FromFile(_inputPath);
            }
            return _sgnLocater;
        }

        private void DisposeSgnLocater()
        {
            if (_sgnLocater != null)
            {
                _sgnLocater.Dispose();
                _sgnLocater = null;
            }
        }

        private readonly string _origin;
        private readonly string _inputPath;
        private readonly string _outputPath;
        private SignOptionsDto? _options;
        /// <summary>
        /// Alive only while GetSignatureOptions runs; it is disposed and cleared at its end.
        /// </summary>
        private eSign.Core.Signatures.PdfSignatureLocater? _sgnLocater;
        /// <summary>
        /// Created on first use and kept for the life of the program, so appearances and the saved
        /// placement come from one provider.
        /// </summary>
        private eSign.Core.Signatures.SignatureAppearanceProvider? _sgnProvider;
        private eSign.Core.Signatures.SignatureAppearanceProvider GetSgnStore()
        {
            if (_sgnProvider == null)
            {
                _sgnProvider = new eSign.Core.Signatures.SignatureAppearanceProvider();
            }
            return _sgnProvider;
        }
    }
}
