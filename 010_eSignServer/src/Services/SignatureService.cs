/*
 * Produces signed copies of files held in the working store, and raw signatures over hashes the
 * caller supplies. Each file operation looks up the source in IStorageService and creates a new
 * output entry in the same store. It then runs either a GUI program or a MessageSigner, which
 * writes to that output's path. When signing a file fails or is canceled, the output entry made
 * for it is deleted and the error still reaches the caller. Certificates are found by thumbprint
 * through CertService.
 */
using eSign.Core;
using static eSign.Core.Log;
using eSign.Core.Signatures;
using eSign.Server.Abstraction;
using eSign.Server.Dtos;
using eSign.Server.GUIs;
using eSign.Server.Signatures;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;

namespace eSign.Server.Services
{
    class SignatureService
    {
        private readonly IStorageService _storage;
        private readonly CertService _certService;

        public SignatureService(IStorageService storage, CertService certService)
        {
            _storage = storage;
            _certService = certService;
        }

        public async Task<FileSignResult> SignWithNativeUI(string origin, string fileId, SignOptionsDto options)
        {
            // Declared outside the try so the catch blocks can log its id and remove it; it stays
            // null if the failure happens before the output is created.
            eSign.Server.Files.WorkingFileInfo outFile = null;

            try
            {
                var info = _storage.GetInfo(fileId);
                if (info == null)
                {
                    throw new FileNotFoundException($"File with id \"{fileId}\" does not exist in current working store");
                }

                var srcFile = _storage.ResolveFileLocation(fileId);
                // For example "report.pdf" gives "report_signed.pdf", and the new entry keeps the
                // source's type.
                var destFileName = Path.GetFileNameWithoutExtension(info.Name) + "_signed" + Path.GetExtension(info.Name);
                outFile = await _storage.CreateFile(destFileName, info.Type);
                var destFile = _storage.ResolveFileLocation(outFile.Id);

                // Before the dialog runs, the output is only registered and its folder created;
                // the GUI program writes the signed result to destFile.
                await GUIProgram.Start<SignWithNativeUIProgram>(origin, srcFile, destFile, options);

                return new FileSignResult
                {
                    FileId = outFile.Id,
                    SourceFileId = fileId
                };
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged as information rather than as an error, but the output is
                // still removed and the exception rethrown.
                Logger.Information("SignWithNativeUI was canceled for source file {SourceFileId} and output file {OutputFileId}.", fileId, outFile?.Id);
                DeleteFailedNativeUiOutput(outFile);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "SignWithNativeUI failed for source file {SourceFileId} and output file {OutputFileId}.", fileId, outFile?.Id);
                DeleteFailedNativeUiOutput(outFile);
                throw;
            }
        }

        /// <summary>
        /// Cleanup errors are logged as warnings and swallowed, so the exception that triggered
        /// cleanup is the one that reaches the caller.
        /// </summary>
        private void DeleteFailedNativeUiOutput(eSign.Server.Files.WorkingFileInfo outFile)
        {
            if (outFile == null)
            {
                return;
            }

            try
            {
                _storage.Delete(outFile.Id);
            }
            catch (Exception deleteEx)
            {
                Logger.Warning(deleteEx, "Could not delete failed SignWithNativeUI output file {OutputFileId}.", outFile.Id);
            }
        }

        /// <summary>
        /// All output files are created before the dialog opens, so a missing id throws before any
        /// dialog is shown, and the outputs made for earlier ids are deleted.
        /// </summary>
        public async Task<List<FileSignResult>> BulkSign(string origin, List<string> fileIds, SignatureDto signature)
        {
            var srcFiles = new List<string>();
            var dstFiles = new List<string>();
            var outFiles = new List<eSign.Server.Files.WorkingFileInfo>();

            foreach (var fileId in fileIds)
            {
                var info = _storage.GetInfo(fileId);
                if (info == null)
                {
                    outFiles.ForEach(x => _storage.Delete(x.Id));
                    throw new FileNotFoundException($"File with id \"{fileId}\" does not exist in current working store");
                }

                var srcFile = _storage.ResolveFileLocation(fileId);
                var destFileName = Path.GetFileNameWithoutExtension(info.Name) + "_signed" + Path.GetExtension(info.Name);
                // Outputs are created one by one in input order, so index i in srcFiles, dstFiles
                // and outFiles always refers to fileIds[i].
                var outFile = await _storage.CreateFile(destFileName, info.Type);
                var dstFile = _storage.ResolveFileLocation(outFile.Id);

                srcFiles.Add(srcFile);
                dstFiles.Add(dstFile);
                outFiles.Add(outFile);
            }

            // The GUI program's list is read by position: a null entry means that file was signed
            // and its output id is returned. Otherwise the exception is reported in that file's
            // result and its output deleted, so one failure leaves the other files' results
            // intact.
            return (await GUIProgram.Start<BulkSignProgram>(origin, srcFiles, dstFiles, signature) as List<Exception>)
            .Select((x, i) => 
            {
                var fileRes = new FileSignResult()
                {
                    SourceFileId = fileIds[i]
                };

                if (x != null)
                {
                    fileRes.Error = new Error(x);
                    _storage.Delete(outFiles[i].Id);
                }
                else
                {
                    fileRes.FileId = outFiles[i].Id;
                }

                return fileRes;
            }).ToList();
        }

        public FileSignResult SignMessage(string fileId, string certThumbprint, bool detached, SigningTimeType signingTimeType, CryptoMessageFormat format)
        {
            var info = _storage.GetInfo(fileId);
            if (info == null)
            {
                throw new FileNotFoundException();
            }
            var cert = _certService.FindX509Cert(certThumbprint);
            if (cert == null)
            {
                throw new CertificateNotFoundException();
            }

            // Both lookups above throw before any output is created, so those failures leave
            // nothing to clean up.
            var srcFile = _storage.ResolveFileLocation(fileId);
            // The name is the source name plus the format name and ".p7s", so "doc.pdf" becomes
            // "doc.pdf.<format>.p7s".
            var destFileName = info.Name + "." + format.ToString() + ".p7s";
            // Blocks on the asynchronous create because this method is synchronous.
            var outFile = _storage.CreateFile(destFileName, eSign.Server.Files.FileHelpers.MIM_P7S).GetAwaiter().GetResult();
            var destFile = _storage.ResolveFileLocation(outFile.Id);
            try
            {
                var messageSigner = new MessageSigner(detached)
                {
                    InputFile = srcFile,
                    OutputFile = destFile,
                    Certificate = cert,
                    Format = format,
                    SigningTimeType = signingTimeType
                };

                // Timestamp server settings are copied only for a trusted signing time; other
                // types leave the TSA properties unset.
                if (signingTimeType == SigningTimeType.Trusted)
                {
                    messageSigner.TSAServer = Settings.TSAServer;
                    messageSigner.TSAUserName = Settings.TSAUser;
                    messageSigner.TSAPassword = Settings.TSAPassword;
                    messageSigner.TimestampingHashAlgorithm = Settings.TimestampingHashAlgorithm;
                }
                messageSigner.Sign();

                return new FileSignResult
                {
                    FileId = outFile.Id,
                    SourceFileId = fileId
                };
            }
            catch
            {
                // Any signing failure removes the output entry before the exception is rethrown.
                _storage.Delete(outFile.Id);
                throw;
            }
        }

        /// <summary>
        /// Signs an already computed digest with the certificate's private key and returns the
        /// signature together with the certificate. RSA is tried first, then ECDSA, and the key is
        /// disposed on return.
        /// </summary>
        public (byte[] signature, X509Certificate2 cert) SignHash(byte[] hash, string certThumbprint)
        {
            var certificate = _certService.FindX509Cert(certThumbprint);
            if (certificate == null)
            {
                throw new CertificateNotFoundException();
            }

            using var privateKey =
                certificate.GetRSAPrivateKey() as AsymmetricAlgorithm ??
                certificate.GetECDsaPrivateKey() as AsymmetricAlgorithm;

            if (privateKey == null)
            {
                throw new InvalidOperationException("Certificate does not contain a supported RSA or ECDSA private key.");
            }

            byte[] signature;

            if (privateKey is RSA rsaKey)
            {
                // The hash algorithm passed to RSA comes from the second item of the pair decoded
                // from the certificate's SignatureAlgorithm OID, not from the supplied hash.
                var algHashOid = Oids.GetAlgorithmsFromSignatureOid(certificate.SignatureAlgorithm.Value).Item2;
                HashAlgorithmName hashAlgorithmName = Oids.GetHashAlgorithmFromOid(algHashOid);
                signature = rsaKey.SignHash(hash, hashAlgorithmName, RSASignaturePadding.Pkcs1);
            }
            else if (privateKey is ECDsa ecdsaKey)
            {
                // ECDSA signs the digest as given; .NET returns the IEEE P1363 form, r followed by
                // s.
                signature = ecdsaKey.SignHash(hash);
            }
            else
            {
                throw new NotSupportedException("The private key algorithm is not supported for signing.");
            }

            return (signature, certificate);
        }

        /// <summary>
        /// Thrown when no certificate matches the thumbprint, with a fixed message.
        /// </summary>
        public class CertificateNotFoundException : Exception
        {
            public CertificateNotFoundException() : base("Certificate not found.")
            {
            }
        }
    }
}
