using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SOLNOZO.Licensing
{
    /// <summary>
    /// Represents the mode in which License system is used.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LicenseType
    {
        /// <summary>
        /// Represents a Trial License.
        /// </summary>
        Trial = 0,
        /// <summary>
        /// Represents an Anual License.
        /// </summary>
        Anual = 1,
        /// <summary>
        /// Represents an Absolute License.
        /// </summary>
        Absolute = 2,
        /// <summary>
        /// Represents a licence that never expires.
        /// </summary>
        Permanent = 15
    }
}
