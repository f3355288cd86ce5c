/*
 * Serializable settings for placing a signature automatically: a method, a page and page order,
 * text patterns to search for, relative X and Y positions, and margins. Fallback entries repeat
 * these settings with nullable types, so each one can leave any value unset in JSON. Enums are
 * written by their declared names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace eSign.Core.Signatures
{
    [Serializable]
    public class SignatureAutoPosition
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public SignaturePositionMethod Method { get; set; }

        public int Page { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public PageOrder PageOrder { get; set; }

        public List<TextFindingPattern> Patterns { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public SignatureRelativePosition PositionX { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]

        public SignatureRelativePosition PositionY { get; set; }
        public float MarginX { get; set; }
        public float MarginY { get; set; }

        public List<AutoPositionFallback> Fallbacks { get; set; }
    }

    [Serializable]
    public class AutoPositionFallback
    {
        /// <summary>
        /// This is a plain list of integers with no further meaning given in this class.
        /// </summary>
        public List<int> Found { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public SignaturePositionMethod? Method { get; set; }

        public int? Page { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public PageOrder? PageOrder { get; set; }

        public List<FallbackPattern> Patterns { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public SignatureRelativePosition? PositionX { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public SignatureRelativePosition? PositionY { get; set; }

        public float? MarginX { get; set; }

        public float? MarginY { get; set; }
    }

    [Serializable]
    public class TextFindingPattern
    {
        public string Pattern { get; set; }
        public bool IsRegex { get; set; }
        public int Group { get; set; }
        public bool CaseSensitive { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }

        /// <summary>
        /// The short JSON keys minLS, minTS, maxLS and maxTS map to these longer property names.
        /// </summary>
        [JsonProperty("minLS")]
        public int MinLeadingSpaces { get; set; }

        [JsonProperty("minTS")]
        public int MinTrailingSpaces { get; set; }

        /// <summary>
        /// The maximums start at -1, while the minimums start at 0, so a value absent from JSON is
        /// distinguishable from an explicit zero limit.
        /// </summary>
        [JsonProperty("maxLS")]
        public int MaxLeadingSpaces { get; set; } = -1;

        [JsonProperty("maxTS")]
        public int MaxTrailingSpaces { get; set; } = -1;
    }

    [Serializable]
    public class FallbackPattern : TextFindingPattern
    {
        public int? Index { get; set; }
    }
}
