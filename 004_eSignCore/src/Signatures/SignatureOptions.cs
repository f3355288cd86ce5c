/*
 * Holds per-signing overrides for appearance, selection, placement and text styling. Its nullable
 * members let "not given" be told apart from an explicit value. Bold, Italic and Underline are not
 * stored on their own; each reads or writes one flag of the shared _fontStyle field, so they and
 * FontStyle always reflect the same bits.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace eSign.Core.Signatures
{
    public class SignatureOptions
    {
        /// <summary>
        /// Backing store shared by FontStyle and the three flag properties.
        /// </summary>
        FontStyle? _fontStyle;

        public string Name { get; set; }

        public Signature Appearance { get; set; } 

        public SignatureSelection Selection { get; set; }

        public SignaturePlacement Placement { get; set; }

        public string FontFamily { get; set; }

        public float? FontSize { get; set; }

        public int? TextColor { get; set; }


        public TextAlign? TextAlign { get; set; }

        public VerticalAlign? VerticalAlign { get; set; }

        public bool? WrapText { get; set; }

        public FontStyle? FontStyle
        {
            get => _fontStyle;
            set => _fontStyle = value;
        }

        public bool? Bold
        {
            get
            {
                // Returns null rather than false when no style has been set.
                if (_fontStyle.HasValue)
                    return _fontStyle.Value.HasFlag(Signatures.FontStyle.Bold);
                return null;
            }
            set
            {
                // With no style yet, the result is this one flag alone, whatever value is given;
                // for example, setting Bold to false on a null style yields Bold. Otherwise, the
                // current bits, the flag and value.Value go to BitHelpers.SetFlag, so a null value
                // then throws InvalidOperationException.
                _fontStyle = (FontStyle)(!_fontStyle.HasValue
                    ? (int)Signatures.FontStyle.Bold
                    : BitHelpers.SetFlag((int)_fontStyle.Value, (int)Signatures.FontStyle.Bold, value.Value));
            }
        }

        public bool? Italic
        {
            get
            {
                if (_fontStyle.HasValue)
                    return _fontStyle.Value.HasFlag(Signatures.FontStyle.Italic);
                return null;
            }
            set
            {
                // Uses the same rule as Bold: starting from a null style, this gives Italic alone.
                _fontStyle = (FontStyle)(!_fontStyle.HasValue
                    ? (int)Signatures.FontStyle.Italic
                    : BitHelpers.SetFlag((int)_fontStyle.Value, (int)Signatures.FontStyle.Italic, value.Value));
            }
        }

        public bool? Underline
        {
            get
            {
                if (_fontStyle.HasValue)
                    return _fontStyle.Value.HasFlag(Signatures.FontStyle.Underline);
                return null;
            }
            set
            {
                // Uses the same rule as Bold: starting from a null style, this gives Underline
                // alone, and any other flag is set only by a later call.
                _fontStyle = (FontStyle)(!_fontStyle.HasValue
                    ? (int)Signatures.FontStyle.Underline
                    : BitHelpers.SetFlag((int)_fontStyle.Value, (int)Signatures.FontStyle.Underline, value.Value));
            }
        }
    }
}
