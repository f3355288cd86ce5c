using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace SOLNOZO.Licensing
{
    /// <summary>
    /// Represents a generic license.
    /// </summary>
    /// <see cref="ProductLicense"/>
    public class License
    {
        /// <summary>
        /// Only the base class reads this field; ProductLicense overrides Payload and builds it
        /// from its own properties instead.
        /// </summary>
        private readonly string _payload;

        /// <summary>
        /// Indicates that license will never be expired.
        /// </summary>
        public static DateTime UnsetExpirationTime
        {
            get
            {
                // DateTime.MinValue is the "no expiry" sentinel: Sign passes it through, and
                // CalculateExpiredTime turns it into a null ValidTo.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="License"/> class.
        /// </summary>
        public License()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="License"/> class.
        /// </summary>
        /// <param name="payload">
        /// A string that represents extra information required to interpret the license.
        /// </param>
        [JsonConstructor]
        public License(string payload)
        {
            _payload = payload;
        }

        /// <summary>
        /// A string that represents extra information required to interpret the license.
        /// </summary>
        /// <value>
        /// A string that represents extra information required to interpret the license.
        /// </value>
        public virtual string Payload => _payload;

        /// <summary>
        /// Date and time when license becomes valid.
        /// </summary>
        /// <value>
        /// <see cref="DateTime"/> when license become valid.
        /// </value>
        [JsonProperty]
        public DateTime ValidFrom { get; private set; }

        /// <summary>
        /// Date and time when license expires.
        /// </summary>
        /// <value>
        /// Nullable <see cref="DateTime"/> value indicating when license expires.
        /// Value is <code>null</code> if license will never be expired.
        /// </value>
        /// <see cref="UnsetExpirationTime"/>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public DateTime? ValidTo { get; private set; }

        /// <summary>
        /// Collect license data and sign license with private key.
        /// </summary>
        /// <param name="clientId">Client ID</param>
        /// <param name="privateKey">Key for signing license.</param>
        /// <param name="hashAlg">Specifies the hash algorithm that Algorithm should create. This is only used with RSA.</param>
        public void Sign(string clientId, AsymmetricAlgorithm privateKey, string hashAlg = null)
        {
            // Signs from the current local time with no requested expiry, though a subclass's
            // CalculateExpiredTime can still set one (ProductLicense does for Trial and Anual).
            Sign(clientId, DateTime.Now, UnsetExpirationTime, privateKey, hashAlg);
        }

        /// <summary>
        /// Collect license data and sign license with private key.
        /// </summary>
        /// <param name="clientId">Client ID</param>
        /// <param name="timeStamp">Timestamp</param>
        /// <param name="privateKey">Key for signing license.</param>
        /// <param name="hashAlg">Specifies the hash algorithm that Algorithm should create. This is only used with RSA.</param>
        public void Sign(string clientId, DateTime timeStamp, AsymmetricAlgorithm privateKey, string hashAlg = null)
        {
            Sign(clientId, timeStamp, UnsetExpirationTime, privateKey, hashAlg);
        }

        /// <summary>
        /// Collect license data and sign license with private key.
        /// </summary>
        /// <param name="clientId">Client ID</param>
        /// <param name="validFrom">Initial timestamp, indicates when license will become valid.</param>
        /// <param name="validTo">Expiration timestamp, indicates when license will be outdated.</param>
        /// <param name="privateKey">Key for signing license.</param>
        /// <param name="hashAlg">Specifies the hash algorithm that Algorithm should create. This is only used with RSA.</param>
        public void Sign(string clientId, DateTime validFrom, DateTime validTo, AsymmetricAlgorithm privateKey, string hashAlg = null)
        {
            if (privateKey == null)
            {
                throw new ArgumentNullException(nameof(privateKey));
            }

            // The cast is exact, so RSA keys of any other implementation type also get
            // NotSupportedException.
            var rsa = privateKey as RSACryptoServiceProvider;
            if (rsa == null)
            {
                throw new NotSupportedException("Only RSA private key is supported");
            }

            // The sentinel skips the ordering check. Otherwise validTo must be strictly later, so
            // equal times are rejected.
            if (validTo != UnsetExpirationTime && validTo <= validFrom)
            {
                throw new ArgumentException($"{nameof(validTo)} must be greater than {nameof(validFrom)}");
            }
            
            // Subclass checks run before any hashing, and their failures are wrapped so callers
            // always see InvalidOperationException with the cause as InnerException.
            try
            {
                BeforeSign(clientId, validFrom, validTo);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Invalid operation, see inner exception for more detail.", ex);
            }

            // The signed expiry is this derived value, not the validTo argument. Verify rebuilds
            // the same bytes from ValidTo, so both must agree.
            var expiredTime = CalculateExpiredTime(validFrom, validTo);
            var data = GetVerificationData(clientId, Payload, validFrom, expiredTime);
            var hash = ComputeHash(data, hashAlg);

            // With no hashAlg, SHA1 names both the hash and the OID. Verify must be given the same
            // hashAlg, or the signature check fails.
            var hashName = CryptoConfig.MapNameToOID(hashAlg ?? "SHA1");
            var signature = rsa.SignHash(hash, hashName);

            // State is assigned only after signing succeeds, so a Sign that throws leaves the
            // license unchanged.
            ValidFrom = validFrom;
            ValidTo = expiredTime;
            Signature = signature;
        }

        /// <summary>
        /// Verify license with public key from signed license.
        /// </summary>
        /// <param name="clientId">Client ID</param>
        /// <param name="publicKey">Key for verifying license.</param>
        /// <param name="hashAlg">Specifies the hash algorithm that Algorithm should create. This is only used with RSA.</param>
        /// <returns>
        /// Verification Result
        /// </returns>
        public VerificationResult Verify(string clientId, AsymmetricAlgorithm publicKey, string hashAlg = null)
        {
            return Verify(null, clientId, DateTime.Now, publicKey, hashAlg);
        }

        /// <summary>
        /// Verify license with public key from signed license.
        /// </summary>
        /// <param name="payload">Payload to be verified.</param>
        /// <param name="clientId">Client ID</param>
        /// <param name="publicKey">Key for verifying license.</param>
        /// <param name="hashAlg">Specifies the hash algorithm that Algorithm should create. This is only used with RSA.</param>
        /// <returns>
        /// Verification Result
        /// </returns>
        public VerificationResult Verify(string payload, string clientId, AsymmetricAlgorithm publicKey, string hashAlg = null)
        {
            return Verify(payload, clientId, DateTime.Now, publicKey, hashAlg);
        }

        /// <summary>
        /// Verify license with public key from signed license.
        /// </summary>
        /// <param name="clientId">Client ID</param>
        /// <param name="verifyTime">Verifying timestamp, should between <see cref="ValidFrom"/> and <see cref="ValidTo"/>.</param>
        /// <param name="publicKey">Key for verifying license.</param>
        /// <param name="hashAlg">Specifies the hash algorithm that Algorithm should create. This is only used with RSA.</param>
        /// <returns>
        /// Verification Result
        /// </returns>
        public VerificationResult Verify(string clientId, DateTime verifyTime, AsymmetricAlgorithm publicKey, string hashAlg = null)
        {
            return Verify(null, clientId, verifyTime, publicKey, hashAlg);
        }

        /// <summary>
        /// Verify license with public key from signed license.
        /// </summary>
        /// <param name="payload">Payload to be verified.</param>
        /// <param name="clientId">Client ID</param>
        /// <param name="verifyTime">Verifying timestamp, should between <see cref="ValidFrom"/> and <see cref="ValidTo"/>.</param>
        /// <param name="publicKey">Key for verifying license.</param>
        /// <param name="hashAlg">Specifies the hash algorithm that Algorithm should create. This is only used with RSA.</param>
        /// <returns>
        /// Verification Result
        /// </returns>
        public VerificationResult Verify(string payload, string clientId, DateTime verifyTime, AsymmetricAlgorithm publicKey, string hashAlg = null)
        {
            if (publicKey == null)
            {
                throw new ArgumentNullException(nameof(publicKey));
            }

            var rsa = publicKey as RSACryptoServiceProvider;
            if (rsa == null)
            {
                throw new NotSupportedException("Only RSA public key is supported");
            }

            // A null payload means no payload check was asked for. The result then carries no
            // payload state, so IsValid ignores it.
            var shouldVerifyPayload = payload != null;
            var payloadValid = shouldVerifyPayload && VerifyProperties(payload);
            // Both bounds are inclusive, and a null ValidTo never expires. Time validity is
            // reported even when the signature fails.
            var timeValid = ValidFrom <= verifyTime 
                && (!ValidTo.HasValue || ValidTo.Value >= verifyTime);

            try
            {
                if (Signature == null)
                {
                    return shouldVerifyPayload
                        ? new VerificationResult(false, timeValid, payloadValid)
                        : new VerificationResult(false, timeValid);
                }

                // The signed bytes are rebuilt from stored state. clientId must be the one used at
                // signing, and the instance's Payload is used, not the payload argument.
                var data = GetVerificationData(clientId, Payload, ValidFrom, ValidTo);
                var hash = ComputeHash(data, hashAlg);
                var hashName = CryptoConfig.MapNameToOID(hashAlg ?? "SHA1");
                var signatureValid = rsa.VerifyHash(hash, hashName, Signature);

                return shouldVerifyPayload
                    ? new VerificationResult(signatureValid, timeValid, payloadValid)
                    : new VerificationResult(signatureValid, timeValid);
            }
            catch
            {
                // Any exception while hashing or verifying, such as one from an unrecognized
                // hashAlg, is reported as an invalid signature instead of propagating.
                return shouldVerifyPayload
                    ? new VerificationResult(false, timeValid, payloadValid)
                    : new VerificationResult(false, timeValid);
            }
        }

        /// <summary>
        /// Signed Signature field, can be calculated by <see cref="Sign(string, AsymmetricAlgorithm, string)"/>
        /// Then verified by <see cref="Verify(string, AsymmetricAlgorithm, string)"/>
        /// </summary>
        [JsonProperty(Order = Int32.MaxValue, NullValueHandling = NullValueHandling.Ignore)]
        public byte[] Signature { get; private set; }

        /// <summary>
        /// Save license to file, with json format
        /// </summary>
        /// <param name="fileName">Path to file.</param>
        public virtual void Save(string fileName)
        {
            File.WriteAllText(fileName, ToJson());
        }

        /// <summary>
        /// Conver license to json.
        /// </summary>
        /// <returns>Json string</returns>
        public virtual string ToJson()
        {
            return JsonConvert.SerializeObject(this, GetJsonSettings());
        }

        /// <summary>
        /// Convert the license to token.
        /// </summary>
        /// <returns></returns>
        public string ToToken()
        {
            // Signature is cleared for the moment so NullValueHandling.Ignore leaves it out of the
            // JSON segment; it is put back before returning.
            var signature = Signature;

            Signature = null;
            var json = JsonConvert.SerializeObject(this, GetJsonSettings());

            Signature = signature;
            // Token format is base64url(JSON), followed by "." and base64url(signature) only when
            // the license is signed.
            return signature == null
                ? Base64UrlFromString(json)
                : Base64UrlFromString(json) + "." + Base64UrlFromBytes(signature);
        }

        /// <summary>
        /// Load license from token.
        /// </summary>
        /// <typeparam name="T">Type of return.</typeparam>
        /// <param name="token">Token for loading license.</param>
        /// <returns>The license</returns>
        public static T FromToken<T>(string token) where T : License
        {
            // Null and empty tokens both throw ArgumentNullException.
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException(nameof(token));
            }

            // Segments after the second are ignored. Without a second segment, Signature comes
            // only from the JSON, if it has one.
            var parts = token.Split('.');
            var license = JsonConvert.DeserializeObject<T>(
                StringFromBase64Url(parts[0]),
                GetJsonSettings()
            );

            // A JSON body of "null" deserializes to null, so the signature is attached only when
            // an object was produced.
            if (parts.Length > 1 && license != null)
            {
                license.Signature = BytesFromBase64Url(parts[1]);
            }

            return license;
        }

        /// <summary>
        /// Load license from file with json format.
        /// </summary>
        /// <param name="fileName">Path to file.</param>
        /// <returns>
        /// The license.
        /// </returns>
        public static License Load(string fileName)
        {
            return Load<License>(fileName);
        }

        /// <summary>
        /// Load license from file with json format.
        /// </summary>
        /// <typeparam name="T">Type of return.</typeparam>
        /// <param name="fileName">Path to file.</param>
        /// <returns>The license.</returns>
        public static T Load<T>(string fileName) where T : License
        {
            return LoadJson<T>(File.ReadAllText(fileName));
        }

        /// <summary>
        /// Load license from json with format.
        /// </summary>
        /// <typeparam name="T">Type of return.</typeparam>
        /// <param name="json">Json for loading license.</param>
        /// <returns>The license</returns>
        public static T LoadJson<T>(string json) where T : License
        {
            return JsonConvert.DeserializeObject<T>(json, GetJsonSettings());
        }

        /// <summary>
        /// Hook for subclass checks before signing. Exceptions thrown here reach callers wrapped in
        /// InvalidOperationException.
        /// </summary>
        protected virtual void BeforeSign(string clientId, DateTime validFrom, DateTime validTo)
        {
        }

        /// <summary>
        /// Called by Verify only when a payload is supplied. The base accepts any payload.
        /// </summary>
        protected virtual bool VerifyProperties(string payload)
        {
            return true;
        }

        /// <summary>
        /// Base rule: the sentinel maps to null (no expiry), and any other validTo is kept as
        /// given. activated is unused here.
        /// </summary>
        protected virtual DateTime? CalculateExpiredTime(DateTime activated, DateTime validTo)
        {
            return validTo == UnsetExpirationTime
                ? new DateTime?()
                : validTo;
        }

        private static byte[] ComputeHash(byte[] data, string hashAlg)
        {
            using (var hash = hashAlg == null ? SHA1.Create() : HashAlgorithm.Create(hashAlg))
            {
                return hash.ComputeHash(data);
            }
        }

        /// <summary>
        /// Layout is the UTF-8 bytes of clientId and payload joined by '.', with '.' and '\'
        /// escaped, then 4 bytes of validFrom and 4 bytes of validTo as big-endian Unix seconds. No
        /// expiry is hashed as 0.
        /// </summary>
        private static byte[] GetVerificationData(String clientId, String payload, DateTime validFrom, DateTime? validTo)
        {
            var str = LicenseUtils.JoinAndEscapeString('.', clientId, payload);
            var strBytes = Encoding.UTF8.GetBytes(str);
            // The DateTimeOffset cast reads Local and Unspecified kinds as local time, so the
            // hashed seconds depend on Kind. Only the low 32 bits are kept.
            var fromBytes = ((DateTimeOffset)validFrom).ToUnixTimeSeconds().GetUnixTimeBytes();
            var toBytes = ((validTo == null || validTo == UnsetExpirationTime) ? 0 : ((DateTimeOffset)validTo.Value).ToUnixTimeSeconds())
                .GetUnixTimeBytes();

            // Example: clientId "ab" and payload "x" give "ab.x", so 4 + 4 + 4 = 12 bytes.
            var data = new byte[strBytes.Length + fromBytes.Length + toBytes.Length];
            Array.Copy(strBytes, data, strBytes.Length);
            Array.Copy(fromBytes, 0, data, strBytes.Length, fromBytes.Length);
            Array.Copy(toBytes, 0, data, strBytes.Length + fromBytes.Length, toBytes.Length);
            return data;
        }

        /// <summary>
        /// Saving, tokens and loading all share these settings, so property names are camelCase on
        /// both sides and the output has no whitespace.
        /// </summary>
        private static JsonSerializerSettings GetJsonSettings()
        {
            return new JsonSerializerSettings
            {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
                Formatting = Formatting.None
            };
        }

        private static string Base64UrlFromString(string str)
        {
            // Base64url without padding: '+' becomes '-', '/' becomes '_', and trailing '=' is
            // removed, so 1 byte encodes to 2 characters instead of 4.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(str))
                .Replace('+', '-')
                .Replace('/', '_')
                .TrimEnd('=');
        }

        private static string Base64UrlFromBytes(byte[] bytes)
        {
            return Convert.ToBase64String(bytes)
                .Replace('+', '-')
                .Replace('/', '_')
                .TrimEnd('=');
        }

        private static string StringFromBase64Url(string base64Url)
        {
            var b64 = base64Url.Replace('-', '+').Replace('_', '/');

            // Restores the padding dropped on encode: a length mod 4 of 2 needs "==", and 3 needs
            // "=". A remainder of 1 is not valid base64, and FromBase64String throws.
            switch (b64.Length % 4)
            {
                case 2: b64 += "=="; break;
                case 3: b64 += "="; break;
            }
            return Encoding.UTF8.GetString(Convert.FromBase64String(b64));
        }

        private static byte[] BytesFromBase64Url(string base64Url)
        {
            var b64 = base64Url.Replace('-', '+').Replace('_', '/');

            switch (b64.Length % 4)
            {
                case 2: b64 += "=="; break;
                case 3: b64 += "="; break;
            }
            return Convert.FromBase64String(b64);
        }
    }
}
