/*
 * Signing steps used by the bulk signer: a certificate check that can ask the user whether to go
 * on, a mapping from MIME types to signable kinds, a retry loop around a signing action, and a
 * conversion of the DTO selection enum. Prompts use the WPF MessageBox, and the user's answer
 * decides whether a warning becomes a typed exception or a signing attempt is repeated.
 */
using eSign.Components;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using eSign.Core.Certificates;
using eSign.Core.Signatures;
using eSign.Server.Files;
using eSign.Server.Dtos;
using eSign.Core;

namespace eSign.Server.Signatures
{
    internal static class SignatureHelpers
    {
        /// <summary>
        /// A null certificate throws NoCertificateException even when checking is off. The status
        /// check runs only when Core.Settings.CheckCertificate is set.
        /// </summary>
        public static void VerifyCertAndAsk(X509Certificate2 certificate, ILogger logger)
        {
            if (certificate == null)
            {
                logger.Information("No certificate selected.");
                throw new eSign.Server.NoCertificateException("No certificate selected.");
            }

            if (Core.Settings.CheckCertificate)
            {
                CertificateStatus certificateStatus;
                VerificationType verificationType = Core.Settings.CertificateVerificationType;

                // Any error raised by the verifier is logged and rethrown wrapped, with the
                // original kept as the inner exception.
                try
                {
                    certificateStatus = DigitalCertificate.VerifyDigitalCertificate(certificate, verificationType);
                }
                catch (Exception realEx)
                {
                    logger.Error(realEx, "Certificate verification fail.");
                    throw new eSign.Server.CertificateVerificationFailedException("Certificate verification fail.", realEx);
                }

                string message = null;
                switch (certificateStatus)
                {
                    case CertificateStatus.Expired:
                        message = "Chứng thư đã hết hạn.";
                        break;

                    case CertificateStatus.Revoked:
                        message = "Chứng thư đã bị thu hồi.";
                        break;

                    case CertificateStatus.Valid:
                        break;

                    // Unknown and any unlisted status share one message and, further down, the
                    // generic verification-failure exception.
                    case CertificateStatus.Unknown:
                    default:
                        message = "Không thể kiểm tra tình trạng chứng thư.";
                        break;
                }

                // Every status other than Valid brings up a prompt. Answering Yes returns
                // normally, and signing goes on with this certificate.
                if (certificateStatus != CertificateStatus.Valid)
                {
                    if (logger.IsEnabled(LogLevel.Debug))
                        logger.Debug($"Verification returns {certificateStatus}. Type: {verificationType}");

                    if (MessageBox.Show(message + "\nTiếp tục ký?", "Lỗi", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                    {
                        Exception err;
                        // Turns the refused status into a typed exception, which Error later
                        // reports by a short name such as "CertificateExpired".
                        switch (certificateStatus)
                        {
                            case CertificateStatus.Expired:
                                err = new CertificateExpiredException("Certificate expired");
                                break;

                            case CertificateStatus.Revoked:
                                err = new CertificateRevokedException("Certificate was revoked");
                                break;

                            default:
                                err = new CertificateVerificationFailedException("Cannot verify certificate");
                                break;
                        }

                        logger.Error(err, "Certificate verification fail");
                        throw err;
                    }
                }
            }
        }

        /// <summary>
        /// Checks run in order, so an unspecified type becomes DT_DATA before PDF, Office and XML
        /// are tried. Any other type gives null, which BulkSignProgram.Sign sends to its
        /// unsupported branch.
        /// </summary>
        public static string GetSignableDataType(string type)
        {
            if (Mime.IsUnspecifiedType(type))
                return SignableDataTypes.DT_DATA;

            if (type == FileHelpers.MIM_PDF)
                return SignableDataTypes.DT_PDF;

            if (FileHelpers.IsOfficeType(type))
                return SignableDataTypes.DT_MSOFFICE;

            if (FileHelpers.IsXmlType(type))
                return SignableDataTypes.DT_XML;

            return null;
        }

        /// <summary>
        /// Hiển thị message hỏi trước khi thử kích hoạt lại action
        /// </summary>
        /// <param name="action"></param>
        public static void TrySign(Action action, eSign.Core.ILogger logger)
        {
            // Loops until the action completes or an error is rethrown. retry is reset on each
            // pass, so a successful run ends the loop.
            bool retry;
            do
            {
                retry = false;
                try
                {
                    action();
                }
                catch (OperationCanceledException)
                {
                    // Cancellation passes straight through, unlogged and never retried.
                    throw;
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Error signing file");
                    // Only timestamp-server errors offer a retry. Yes reruns the whole action; No,
                    // or any other error type, rethrows the original exception.
                    retry = AskForRetry(ex);
                    if (retry)
                    {
                        logger.Debug("Try sign again");
                        // In a do-while, continue jumps to the loop condition, which is true here,
                        // so the action runs again.
                        continue;
                    }
                    throw;
                }
            } while (retry);
        }

        /// <summary>
        /// Hỏi có muốn thử lại thao tác ký hay không?
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static bool AskForRetry(Exception ex)
        {
            string message;
            // Errors other than these two timestamp types return false without showing a dialog.
            if (ex is Core.Signatures.TSAConfigException)
            {
                message = "Cấu hình dấu thời gian (TSA server) không đúng. Vui lòng kiểm tra lại.";
            }
            else if (ex is Core.Signatures.TimeStampRequestException)
            {
                message = "Không thể kết nối với máy chủ cấp dấu thời gian (TSA server).";
            }
            else
            {
                return false;
            }

            return MessageBox.Show(message + " \nThử lại?", "Lỗi ký văn bản",
                MessageBoxButton.YesNo, MessageBoxImage.Stop) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// chuyển từng Signature selection từ lớp dto
        /// </summary>
        /// <param name="selection"></param>
        /// <returns></returns>
        public static Core.Signatures.SignatureSelection SignatureSelectionFromDto(eSign.Server.Dtos.SignatureSelectionDto selection)
        {
            // Named and any unknown value both map to User.
            switch (selection)
            {
                case eSign.Server.Dtos.SignatureSelectionDto.None:
                    return Core.Signatures.SignatureSelection.None;

                case eSign.Server.Dtos.SignatureSelectionDto.Preset:
                    return Core.Signatures.SignatureSelection.Preset;

                case eSign.Server.Dtos.SignatureSelectionDto.User:
                default:
                    return Core.Signatures.SignatureSelection.User;
            }
        }
    }
}
