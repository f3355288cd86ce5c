/*
 * Hashing helpers keyed by the project's own HashAlgorithm enum, plus conversions from hash names.
 * The stream overload does the work; the file and byte-array overloads wrap their input in a
 * stream and delegate to it.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace eSign.Core.Signatures
{
    public static class DigestUtils
    {
        /// <summary>
        /// Tính toán giá trị băm từ Stream
        /// </summary>
        public static byte[] ComputeDigest(Stream dataStream, HashAlgorithm digestType)
        {
            // Fully qualified because the project's HashAlgorithm enum hides
            // System.Security.Cryptography.HashAlgorithm inside this namespace.
            System.Security.Cryptography.HashAlgorithm hashObj = null;
            try
            {
                switch (digestType)
                {
                    case eSign.Core.Signatures.HashAlgorithm.SHA1:
                        hashObj = new SHA1CryptoServiceProvider();
                        break;
                    case eSign.Core.Signatures.HashAlgorithm.SHA256:
                        hashObj = new SHA256Managed();
                        break;
                    case eSign.Core.Signatures.HashAlgorithm.SHA384:
                        hashObj = new SHA384Managed();
                        break;
                    case eSign.Core.Signatures.HashAlgorithm.SHA512:
                        hashObj = new SHA512Managed();
                        break;
                    case eSign.Core.Signatures.HashAlgorithm.MD5:
                        hashObj = new MD5CryptoServiceProvider();
                        break;
                    default:
                        throw new CryptographicException("Unsupported hash algorithm.");
                }
                // Reads from the stream's current position to its end; the stream is not disposed
                // here, so the caller keeps ownership.
                return hashObj.ComputeHash(dataStream);
            }
            finally
            {
                // The null check covers the unsupported-algorithm path, where the throw happens
                // before any hash object exists.
                if (hashObj != null)
                    hashObj.Dispose();
            }
        }

        public static byte[] ComputeDigest(string pathToFile, HashAlgorithm digestType)
        {
            // Opened read-only; a missing file throws FileNotFoundException before any hashing.
            using (FileStream fs = new FileStream(pathToFile, FileMode.Open, FileAccess.Read))
            {
                return ComputeDigest(fs, digestType);
            }
        }

        public static byte[] ComputeDigest(byte[] data, HashAlgorithm digestType)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                return ComputeDigest(ms, digestType);
            }
        }

        /// <summary>
        /// Chuyển đổi string sang HashAlgorithmName
        /// </summary>
        public static HashAlgorithmName GetHashAlgorithmName(string alg)
        {
            // Case-insensitive, and accepts names with or without a hyphen: "sha-256" gives
            // SHA256, while any other name throws NotSupportedException.
            switch (alg.ToUpper())
            {
                case "SHA256":
                case "SHA-256":
                    return HashAlgorithmName.SHA256;
                case "SHA384":
                case "SHA-384":
                    return HashAlgorithmName.SHA384;
                case "SHA512":
                case "SHA-512":
                    return HashAlgorithmName.SHA512;
                case "SHA1":
                case "SHA-1":
                    return HashAlgorithmName.SHA1;
                case "MD5":
                    return HashAlgorithmName.MD5;
                default:
                    throw new NotSupportedException($"Hash algorithm {alg} is not supported.");
            }
        }
        /// <summary>
        /// Unlike GetHashAlgorithmName, this does not throw: SHA1 and any unlisted value both give
        /// "SHA1".
        /// </summary>
        internal static string GetTSPHashAlgorithm(eSign.Core.Signatures.HashAlgorithm alg)
        {
            switch (alg)
            {
                case eSign.Core.Signatures.HashAlgorithm.SHA256: return "SHA256";
                case eSign.Core.Signatures.HashAlgorithm.SHA384: return "SHA384";
                case eSign.Core.Signatures.HashAlgorithm.SHA512: return "SHA512";
                case eSign.Core.Signatures.HashAlgorithm.MD5: return "MD5";
                default: return "SHA1";
            }
        }
    }
}
