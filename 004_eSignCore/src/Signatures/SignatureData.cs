/*
 * Carries the signer details and signing time, with a typed Clone and the ICloneable version that
 * routes to it.
 */
using System;

namespace eSign.Core.Signatures
{
    public class SignatureData : ICloneable
    {
        public string SignedBy { get; set; }
        public string Orgnization { get; set; }
        public string Reason { get; set; }
        public string Location { get; set; }
        public string Email { get; set; }
        public DateTime SignedTime { get; set; }

        public SignatureData Clone()
        {
            // Every member is a string or a DateTime, so this copy shares no mutable state with
            // the source.
            return new SignatureData
            {
                Email = Email,
                Location = Location,
                Orgnization = Orgnization,
                Reason = Reason,
                SignedBy = SignedBy,
                SignedTime = SignedTime
            };
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
