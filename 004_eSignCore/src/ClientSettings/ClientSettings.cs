/*
 * Maps the stored per-client settings JSON: a dictionary under "namedSAs" whose entries each carry
 * a "saId" value.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace eSign.Core.ClientSettings
{
    public class ClientSettings
    {
        [JsonProperty("namedSAs")]
        public Dictionary<string, NamedSignature> NamedSignatures { get; set; }
    }

    public class NamedSignature
    {
        [JsonProperty("saId")]
        public string SignatureId { get; set; }
    }
}
