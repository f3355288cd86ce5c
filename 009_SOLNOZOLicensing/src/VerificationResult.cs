/*
 * Holds the outcome of License.Verify as separate signature, time and optional payload flags,
 * which IsValid combines.
 */
namespace SOLNOZO.Licensing
{
    public class VerificationResult
    {
        internal VerificationResult(
            bool signatureValid, bool timeValid,
            bool payloadValid
        ) : this(signatureValid, timeValid)
        {
            IsPayloadVerified = true;
            IsPayloadValid = payloadValid;
        }

        internal VerificationResult(
            bool signatureValid, bool timeValid
        )
        {
            IsSignatureValid = signatureValid;
            IsTimeValid = timeValid;
        }

        /// <summary>
        /// The payload flag counts only when the three-argument constructor has set
        /// IsPayloadVerified. For example, a valid signature and time with an unverified payload
        /// give true.
        /// </summary>
        public bool IsValid =>
            (!IsPayloadVerified || IsPayloadValid)
            && IsTimeValid
            && IsSignatureValid;

        public bool IsPayloadVerified { get; }
        public bool IsPayloadValid { get; }
        public bool IsTimeValid { get; }
        public bool IsSignatureValid { get; }
    }
}
