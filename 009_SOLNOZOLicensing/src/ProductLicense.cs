using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace SOLNOZO.Licensing
{
    /// <summary>
    /// Represents a Product License and provides methods for generating and verify a license payload.
    /// </summary>
    /// <see cref="License"/>
    public class ProductLicense : License
    {
        /// <summary>
        /// A null productCode is stored as empty. Edition and version are kept as given.
        /// </summary>
        public ProductLicense(
            LicenseType type,
            string productCode,
            string edition,
            string version)
        {
            Type = type;
            ProductCode = productCode ?? string.Empty;
            Edition = edition;
            Version = version;
        }

        /// <summary>
        /// How License be created.
        /// </summary>
        /// <value>
        /// The type of license, can be Absolute, Anual, Trial or Permanent.
        /// </value>
        public LicenseType Type { get; private set; }

        /// <summary>
        /// Specifies the product code.
        /// </summary>
        public string ProductCode { get; }

        /// <summary>
        /// Specifies the product edition currently this library used by.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Edition { get; }

        /// <summary>
        /// Specifies the signed product version.
        /// </summary>
        public string Version { get; }

        /// <summary>
        /// Specifies the additional infomation in license.
        /// </summary>
        [JsonExtensionData]
        public SortedDictionary<string, object> AdditionalInfo { get; private set; }
            = new SortedDictionary<string, object>();

        /// <summary>
        /// Use for validating if license valid. Serilalize in order of:<br />
        /// <code>Type, ProductCode, Edition, Version[, AdditionalInfo(Sorted by keys)]</code>
        /// </summary>
        [JsonIgnore]
        public override string Payload =>
            GeneratePayload(Type, ProductCode, Edition, Version);

        /// <inheritdoc />
        protected override void BeforeSign(string clientId, DateTime validFrom, DateTime validTo)
        {
            // Absolute licenses take their expiry from validTo, so the no-expiry sentinel is
            // rejected. Sign wraps this exception in InvalidOperationException.
            if (Type == LicenseType.Absolute && validTo == UnsetExpirationTime)
            {
                throw new ArgumentException($"{nameof(validTo)} must be specified when the license type is set to {nameof(LicenseType.Absolute)}.");
            }
        }

        /// <summary>
        /// Verify license with public key from signed license.
        /// </summary>
        /// <param name="productCode">Product code should verify.</param>
        /// <param name="edition">Edition should verify.</param>
        /// <param name="version">Version should verify.</param>
        /// <param name="clientId">Client ID</param>
        /// <param name="publicKey">Key for verifying license.</param>
        /// <param name="hashAlg">Specifies the hash algorithm that Algorithm should create. This is only used with RSA.</param>
        /// <returns>Verification Result</returns>
        public VerificationResult Verify(string productCode, string edition, string version, string clientId, AsymmetricAlgorithm publicKey, string hashAlg = null)
        {
            return Verify(productCode, edition, version, clientId, DateTime.Now, publicKey, hashAlg);
        }

        /// <summary>
        /// Verify license with public key from signed license.
        /// </summary>
        /// <param name="productCode">Product code should verify.</param>
        /// <param name="edition">Edition should verify.</param>
        /// <param name="version">Version should verify.</param>
        /// <param name="clientId">Client ID</param>
        /// <param name="verifyTime">Verifying timestamp, should between <seealso cref="License.ValidFrom"/> and <seealso cref="License.ValidTo"/>.</param>
        /// <param name="publicKey">Key for verifying license.</param>
        /// <param name="hashAlg">Specifies the hash algorithm that Algorithm should create. This is only used with RSA.</param>
        /// <returns>Verification Result</returns>
        public VerificationResult Verify(string productCode, string edition, string version, string clientId, DateTime verifyTime, AsymmetricAlgorithm publicKey, string hashAlg = null)
        {
            // The payload uses this license's own Type and AdditionalInfo, so only product code,
            // edition and version are compared with the supplied values.
            var payload = GeneratePayload(Type, productCode, edition, version);
            return Verify(payload, clientId, verifyTime, publicKey, hashAlg);
        }

        /// <summary>
        /// Load license from file with json format.
        /// </summary>
        /// <param name="fileName">Path to file.</param>
        /// <returns>The license.</returns>
        public static new ProductLicense Load(string fileName)
        {
            return License.Load<ProductLicense>(fileName);
        }

        /// <summary>
        /// Example: Trial, "P1", null, "2" with no extra info gives "Trial,P1,,2". Extra entries
        /// are appended as "key:value" in key order, with ':' and ',' escaped.
        /// </summary>
        public string GeneratePayload(LicenseType type, string productCode, string edition, string version)
        {
            var list = new List<string>
            {
                type.ToString(),
                productCode,
                edition,
                version
            };

            foreach (var additionalInfo in AdditionalInfo)
            {
                list.Add(LicenseUtils.JoinAndEscapeString(':', new []
                {
                    additionalInfo.Key,
                    additionalInfo.Value?.ToString() ?? string.Empty
                }));
            }

            return LicenseUtils.JoinAndEscapeString(',', list.ToArray());
        }

        protected override bool VerifyProperties(string payload)
        {
            if (string.IsNullOrEmpty(payload))
            {
                return false;
            }

            var split = LicenseUtils.SplitEscapedString(',', payload);

            // GeneratePayload appends one element per AdditionalInfo entry, so the count must
            // match this license's entries.
            if (split.Count != 4 + AdditionalInfo.Count)
            {
                return false;
            }

            return VerifyProperties(split[1], split[2], split[3]);
        }

        private bool VerifyProperties(string productCode, string edition, string version)
        {
            // A null edition and an empty one count as equal, since GeneratePayload writes both as
            // nothing. Product code and version must match exactly.
            return ProductCode == productCode &&
                   (Edition == edition || (String.IsNullOrEmpty(Edition) && String.IsNullOrEmpty(edition))) &&
                   Version == version;
        }

        protected override DateTime? CalculateExpiredTime(DateTime activated, DateTime validTo)
        {
            // validTo is used only for Absolute. Anual adds one calendar year to the start,
            // Permanent has no expiry, and Trial or any other value gets 30 days.
            switch (Type)
            {
                case LicenseType.Absolute:
                    return validTo;
                case LicenseType.Anual:
                    return activated.AddYears(1);
                case LicenseType.Permanent:
                    return new DateTime?();
                default:
                    return activated.AddDays(30);
            }
        }
    }
}
