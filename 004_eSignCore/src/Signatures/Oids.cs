using System.Security.Cryptography;

namespace eSign.Core.Signatures
{
    /// <summary>
    /// Set of constants for commonly used object ids (Oids) in PKCS
    /// </summary>
    public static class Oids
    {
        public const string DataOid = "1.2.840.113549.1.7.1";
        public const string SignedDataOid = "1.2.840.113549.1.7.2";

        /* Hash algorithm OIDs */
        public const string SHA1 = "1.3.14.3.2.26";
        public const string SHA256 = "2.16.840.1.101.3.4.2.1";
        public const string SHA384 = "2.16.840.1.101.3.4.2.2";
        public const string SHA512 = "2.16.840.1.101.3.4.2.3";
        public const string MD5 = "1.2.840.113549.2.5";

        /* Signatures algorithm OIDs */
        // RSA Signature Algorithms
        public const string RsaSignAlgPrefix = "1.2.840.113549.1.1";
        public const string RsaSha1 = "1.2.840.113549.1.1.5";
        public const string RsaSha256 = "1.2.840.113549.1.1.11";
        public const string RsaSha384 = "1.2.840.113549.1.1.12";
        public const string RsaSha512 = "1.2.840.113549.1.1.13";
        // ECDSA Signature Algorithms
        public const string EcdsaSignAlgPrefix = "1.2.840.10045.4";
        public const string EcdsaSha256 = "1.2.840.10045.4.3.2";
        public const string EcdsaSha384 = "1.2.840.10045.4.3.3";
        public const string EcdsaSha512 = "1.2.840.10045.4.3.4";

        /* Key algorithm OIDs */
        public const string RSA = "1.2.840.113549.1.1.1";
        public const string ECDSA = "1.2.840.10045.2.1";

        /* Attribute OIDs */
        public const string ContentType = "1.2.840.113549.1.9.3";
        public const string SigningTime = "1.2.840.113549.1.9.5";
        public const string MessageDigest = "1.2.840.113549.1.9.4";

        /* Archive OIDs (for PAdES LTV) */
        public const string TimestampToken = "1.2.840.113549.1.9.16.1.4";
		/// <summary>
		/// Same value as DataOid.
		/// </summary>
		public const string PKCS7_DATA = "1.2.840.113549.1.7.1";

        /// <summary>
        /// A new Oid object is built on every access, so callers never share a mutable instance.
        /// </summary>
        public static Oid OidSHA1 => new Oid(SHA1);

        public static Oid OidSHA256 => new Oid(SHA256);

        public static Oid OidSHA384 => new Oid(SHA384);

        public static Oid OidSHA512 => new Oid(SHA512);

        public static Oid OidMD5 => new Oid(MD5);

        public static Oid OidPkcs7Data => new Oid(DataOid, "PKCS #7 Data");

        /// <summary>
        /// Gets hash algorithm name from OID
        /// </summary>
        /// <param name="oid"></param>
        /// <returns></returns>
        public static HashAlgorithmName GetHashAlgorithmFromOid(string oid)
        {
            // MD5 has a constant but is not mapped here and throws NotSupportedException.
            return oid switch
            {
                SHA1 => HashAlgorithmName.SHA1,
                SHA256 => HashAlgorithmName.SHA256,
                SHA384 => HashAlgorithmName.SHA384,
                SHA512 => HashAlgorithmName.SHA512,
                _ => throw new System.NotSupportedException($"OID {oid} is not supported.")
            };
        }

        /// <summary>
        /// Gets hash algorithm OID from HashAlgorithmName
        /// </summary>
        public static string GetHashAlgorithmOid(HashAlgorithmName hashAlgorithm)
        {
            if (hashAlgorithm.Name == null)
            {
                throw new System.NotSupportedException("Hash algorithm name cannot be null");
            }

            // The comparison ignores case, so "sha256" maps like "SHA256"; hyphenated names are
            // rejected by this overload.
            return hashAlgorithm.Name.ToUpperInvariant() switch
            {
                "SHA1" => SHA1,
                "SHA256" => SHA256,
                "SHA384" => SHA384,
                "SHA512" => SHA512,
                _ => throw new System.NotSupportedException($"Hash algorithm {hashAlgorithm.Name} is not supported")
            };
        }

        /// <summary>
        /// Gets hash algorithm OID from string name
        /// </summary>
        public static string GetHashAlgorithmOid(string hashAlgorithm)
        {
            // Accepts hyphenated names too, for example "sha-384" gives the SHA384 OID. A null
            // string throws NullReferenceException.
            return hashAlgorithm.ToUpperInvariant() switch
            {
                "SHA1" or "SHA-1" => SHA1,
                "SHA256" or "SHA-256" => SHA256,
                "SHA384" or "SHA-384" => SHA384,
                "SHA512" or "SHA-512" => SHA512,
                _ => throw new System.NotSupportedException($"Hash algorithm {hashAlgorithm} is not supported")
            };
        }

        /// <summary>
        /// Gets signature algorithm name from OID
        /// </summary>
        public static string GetSignatureAlgorithmFromOid(string oid)
        {
            return oid switch
            {
                RsaSha1 => "sha1WithRSAEncryption",
                RsaSha256 => "sha256WithRSAEncryption",
                RsaSha384 => "sha384WithRSAEncryption",
                RsaSha512 => "sha512WithRSAEncryption",
                EcdsaSha256 => "ecdsa-with-SHA256",
                EcdsaSha384 => "ecdsa-with-SHA384",
                EcdsaSha512 => "ecdsa-with-SHA512",
                _ => throw new System.NotSupportedException($"OID {oid} is not supported.")
            };
        }

        /// <summary>
        /// Gets the appropriate signature algorithm OID based on the key algorithm and digest algorithm.
        /// </summary>
        /// <param name="algOid">The key algorithm OID (RSA or ECDSA)</param>
        /// <param name="digestAlgOid">The digest algorithm OID (SHA256, SHA384, SHA512)</param>
        /// <param name="fallbackToDefault">If true, falls back to SHA256 when digest algorithm is unknown. Default is true.</param>
        /// <returns>The signature algorithm OID</returns>
        public static string GetSignatureAlgorithmOid(string algOid, string digestAlgOid, bool fallbackToDefault = true)
        {
            // Any key OID other than ECDSA is handled as RSA.
            if (algOid == ECDSA)
            {
                return digestAlgOid switch
                {
                    SHA256 => EcdsaSha256,
                    SHA384 => EcdsaSha384,
                    SHA512 => EcdsaSha512,
                    _ => fallbackToDefault
                        ? EcdsaSha256
                        : throw new System.NotSupportedException($"Digest algorithm {digestAlgOid} is not supported with ECDSA.")
                };
            }

            // Default to RSA
            return digestAlgOid switch
            {
                SHA256 => RsaSha256,
                SHA384 => RsaSha384,
                SHA512 => RsaSha512,
                _ => fallbackToDefault
                    ? RsaSha256
                    : throw new System.NotSupportedException($"Digest algorithm {digestAlgOid} is not supported with RSA.")
            };
        }

        /// <summary>
        /// Maps a signature algorithm OID to key and digest algorithm OIDs.
        /// </summary>
        /// <param name="signatureOid">The signature algorithm OID</param>
        /// <returns>A tuple of (keyAlgorithmOid, digestAlgorithmOid)</returns>
        public static (string algOid, string digestAlgOid) GetAlgorithmsFromSignatureOid(string signatureOid)
        {
            // RSA with SHA-1 maps back, but there is no ECDSA with SHA-1 entry.
            return signatureOid switch
            {
                EcdsaSha256 => (ECDSA, SHA256),
                EcdsaSha384 => (ECDSA, SHA384),
                EcdsaSha512 => (ECDSA, SHA512),
                RsaSha256 => (RSA, SHA256),
                RsaSha384 => (RSA, SHA384),
                RsaSha512 => (RSA, SHA512),
                RsaSha1 => (RSA, SHA1),
                _ => throw new System.NotSupportedException($"Signature algorithm OID {signatureOid} is not supported.")
            };
        }

        /// <summary>
        /// Tries to map a signature algorithm OID to key and digest algorithm OIDs.
        /// </summary>
        /// <param name="signatureOid">The signature algorithm OID</param>
        /// <param name="algOid">The key algorithm OID if successful</param>
        /// <param name="digestAlgOid">The digest algorithm OID if successful</param>
        /// <returns>True if the mapping was successful, false otherwise</returns>
        public static bool TryGetAlgorithmsFromSignatureOid(string signatureOid, out string algOid, out string digestAlgOid)
        {
            try
            {
                (algOid, digestAlgOid) = GetAlgorithmsFromSignatureOid(signatureOid);
                return true;
            }
            catch
            {
                algOid = null;
                // On failure the digest output is still set to SHA-256, so callers that ignore the
                // result get that default with a null key algorithm.
                digestAlgOid = SHA256;
                return false;
            }
        }

        /// <summary>
        /// Checks if an OID is supported
        /// </summary>
        public static bool IsSupportedSignatureAlgorithm(string oid)
        {
            // Must list the same algorithms as GetSignatureAlgorithmFromOid.
            return oid == RsaSha1 || oid == RsaSha256 || oid == RsaSha384 || oid == RsaSha512
                || oid == EcdsaSha256 || oid == EcdsaSha384 || oid == EcdsaSha512;
        }
    }
}
