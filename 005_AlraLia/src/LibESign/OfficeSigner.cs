/*
 * Produces a signed copy of an Office Open XML package. The input is copied byte for byte to the
 * output path and the copy is opened as a package. The original is never written to. SignAllParts
 * then walks relationships recursively from the officeDocument relationship and passes the
 * collected parts and relationships to PackageDigitalSignatureManager. Signing failures come back
 * as SignResult values rather than exceptions.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Windows;

#endregion

namespace LibESign
{
    internal class OfficeSigner : Signer
    {
        #region Methods

        #region Sign methods

        /// <summary>
        ///     Signs package parts with multiple signatures and then
        ///     saves the package.
        /// </summary>
        public override SignResult Sign()
        {
            // Creates the output folder only when the path names one that is missing; a bare file
            // name has an empty directory part.
            var outputDirectory = Path.GetDirectoryName(OutputFile);
            if (!string.IsNullOrEmpty(outputDirectory) && !Directory.Exists(outputDirectory))
            {
                Directory.CreateDirectory(outputDirectory);
            }
            using (var orgFile = File.Open(InputFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (var newFile = File.Create(OutputFile))
                {
                    CopyStream(orgFile, newFile);
                    // Rewinds after the copy so the package reader starts at the beginning, not at
                    // end of stream.
                    newFile.Seek(0, SeekOrigin.Begin);
                    using (var package = System.IO.Packaging.Package.Open(newFile, FileMode.OpenOrCreate))
                    {
                        try
                        {
                            SignAllParts(package, Certificate);
                        }
                        catch (CryptographicException ex)
                        {
                            // A missing private key is recognised by this message text and
                            // reported as CertificateNotFound; other cryptographic errors become
                            // Error.
                            if (ex.Message.Contains("Keyset does not exist"))
                            {
                                return SignResult.CertificateNotFound;
                            }
                            return SignResult.Error;
                        }
                        catch
                        {
                            return SignResult.Error;
                        }
                    }
                }
            }

            return SignResult.Success;
        }

        private static void SignAllParts(Package package, X509Certificate2 certificate)
        {
            if (package == null)
            {
                throw new ArgumentNullException("SignAllParts(package)");
            }

            var signableParts = new List<Uri>();
            var relationshipsForSigning = new List<PackageRelationshipSelector>();
            // Only package-level relationships of the officeDocument type are starting points, so
            // parts reachable solely from other root relationships are not signed.
            var documentRelationships = package.GetRelationshipsByType("http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument");
            foreach (var relationship in documentRelationships)
            {
                CreateListOfSignableItems(relationship, signableParts, relationshipsForSigning);
            }

            PackageDigitalSignatureManager signatureManager = new PackageDigitalSignatureManager(package);
            signatureManager.CertificateOption = CertificateEmbeddingOption.InSignaturePart;
            signatureManager.Sign(signableParts, certificate, relationshipsForSigning);
        }

        private static void CreateListOfSignableItems(PackageRelationship relationship, List<Uri> PartstobeSigned, List<PackageRelationshipSelector> SignableReleationships)
        {
            // Every visited relationship is selected by its Id, external ones included, so the
            // relationship entries themselves are covered by the signature.
            PackageRelationshipSelector packageRelationshipSelector = new PackageRelationshipSelector(relationship.SourceUri, PackageRelationshipSelectorType.Id, relationship.Id);
            SignableReleationships.Add(packageRelationshipSelector);
            // External targets have no part inside the package, so only internal targets are
            // resolved and descended into.
            if (relationship.TargetMode == TargetMode.Internal)
            {
                Uri uriToPart = PackUriHelper.ResolvePartUri(relationship.SourceUri, relationship.TargetUri);
                PackagePart part = relationship.Package.GetPart(uriToPart);
                // The visited check ends recursion on relationship cycles and keeps each part
                // once. For example, two relationships pointing at one image add it once, but both
                // selectors are still added.
                if (!PartstobeSigned.Contains(part.Uri))
                {
                    PartstobeSigned.Add(part.Uri);
                    foreach (var partrleationship in part.GetRelationships())
                    {
                        CreateListOfSignableItems(partrleationship, PartstobeSigned, SignableReleationships);
                    }
                }
            }
        }

        public static void CopyStream(Stream input, Stream output)
        {
            // Copies in 32 KB chunks until Read returns 0; neither stream is rewound or closed
            // here.
            var buffer = new byte[32 * 1024];
            int len;
            while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, len);
            }
        }
        #endregion

        #endregion
    }
}
