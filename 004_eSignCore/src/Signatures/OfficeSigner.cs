/*
 * Signs an Office Open XML package by copying InputFile to OutputFile and signing the copy in
 * place with the inherited Certificate, leaving the input file unchanged. SignAllParts starts from
 * the package's main-document relationships. CreateListOfSignableItems recursively gathers every
 * internal part reachable from them, plus a selector for each relationship, and
 * PackageDigitalSignatureManager then signs that set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Security.Cryptography;

namespace eSign.Core.Signatures
{
    /// <summary>
    /// MS Office (MSO) 
    /// </summary>
    public class OfficeSigner : Signer
    {
        /// <summary>
        /// Relationship type of the package-level link to the main document part; signing starts
        /// from these relationships.
        /// </summary>
        private const string SchemaRelDoc =
            "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";

        public override bool Sign()
        {
            var folderName = Path.GetDirectoryName(OutputFile);
            if (!string.IsNullOrEmpty(folderName) && !Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }

            using (var fsIn = File.Open(InputFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var fsOut = File.Create(OutputFile))
            {
                CopyStream(fsIn, fsOut);
                // The copy leaves the stream at its end, so it is rewound before the same stream
                // is opened as a package.
                fsOut.Seek(0, SeekOrigin.Begin);

                // Disposing the package, which happens before fsOut closes, writes the signature
                // parts into the output file.
                using (var package = Package.Open(fsOut, FileMode.OpenOrCreate))
                {
                    try
                    {
                        SignAllParts(package, Certificate);
                    }
                    catch (CryptographicException ex)
                    {
                        // Cryptographic failures are sorted by message text: cancellation and a
                        // missing key set get their own exceptions, and other ones are rethrown
                        // unchanged. Only signing is inside this try, so copy or open errors
                        // propagate unwrapped.
                        if (ex.Message.Contains("The operation was canceled by the user"))
                        {
                            throw new OperationCanceledException("The operation was canceled by the user.", ex);
                        }

                        if (ex.Message.Contains("Keyset does not exist"))
                        {
                            throw new InvalidCertificateException("Invalid certificate", ex);
                        }

                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new UnknownSigningErrorException("Unknown MSO signing error", ex);
                    }
                }
            }

            return true;
        }

        private static void SignAllParts(Package package, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            if (package == null)
            {
                throw new ArgumentNullException(@"SignAllParts(package)");
            }

            var partsToSign = new List<Uri>();
            var relSelect = new List<PackageRelationshipSelector>();

            foreach (var rel in package.GetRelationshipsByType(SchemaRelDoc))
            {
                CreateListOfSignableItems(rel, partsToSign, relSelect);
            }

            // The certificate is embedded in the signature part itself.
            var mgr = new PackageDigitalSignatureManager(package)
            {
                CertificateOption = CertificateEmbeddingOption.InSignaturePart
            };
            mgr.Sign(partsToSign, certificate, relSelect);
        }

        /// <summary>
        /// Adds a selector for the relationship by Id, then, for an internal target, adds the
        /// target part and recurses into its relationships. The Contains check stops shared or
        /// cyclic parts from being listed or walked twice; external targets contribute only their
        /// relationship selector.
        /// </summary>
        private static void CreateListOfSignableItems(PackageRelationship relationship, List<Uri> partsToSign, List<PackageRelationshipSelector> relationshipSelectors)
        {
            //Add the pack:Id="rId1" of this relationship to the list of items to be signed
            var pkrs = new PackageRelationshipSelector(relationship.SourceUri, PackageRelationshipSelectorType.Id, relationship.Id);
            relationshipSelectors.Add(pkrs);

            if (relationship.TargetMode == TargetMode.Internal)
            {
                var partUri = PackUriHelper.ResolvePartUri(relationship.SourceUri, relationship.TargetUri);
                var part = relationship.Package.GetPart(partUri);

                if (!partsToSign.Contains(part.Uri))
                {
                    partsToSign.Add(part.Uri);
                    //If this part has any relationships, sign those too
                    foreach (var r in part.GetRelationships())
                    {
                        CreateListOfSignableItems(r, partsToSign, relationshipSelectors);
                    }
                }
            }
        }

        /// <summary>
        /// Copies until Read returns 0, using a 32 KB buffer; neither stream is rewound or closed.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            var buffer = new byte[32 * 1024];
            int bytesRead;

            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }
    }
}
