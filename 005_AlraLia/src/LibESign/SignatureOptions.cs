/*
 * Holds optional settings for signature text: font style, family, size, colour, alignment,
 * wrapping and field order, where null leaves a setting unset. The style is one nullable flag
 * value that starts at Regular. Bold, Italic and Underline each read and change a single flag of
 * it, and font_size is another name for FontSize.
 */
using System;

namespace LibESign
{
    public class SignatureOptions
    {

        #region FontStyle properties

        private FontStyle? _fontStyle = LibESign.FontStyle.Regular;
        public FontStyle? FontStyle
        {
            get
            {
                return _fontStyle;
            }
            set
            {
                _fontStyle = value;
            }
        }

        public bool? Bold
        {
            get
            {
                // Reads null while no style is set; otherwise tells whether the Bold bit is among
                // the flags.
                return _fontStyle != null ? _fontStyle.Value.HasFlag(LibESign.FontStyle.Bold) : (bool?)null;
            }
            set
            {
                // With a style present, the style becomes the result of BitHelpers.SetFlag on the
                // current flags, the Bold bit and the new value; with none, the style becomes Bold
                // alone.
                _fontStyle = (FontStyle)(_fontStyle == null ? (int)LibESign.FontStyle.Bold : BitHelpers.SetFlag((int)_fontStyle.Value, (int)LibESign.FontStyle.Bold, (bool)value));
            }
        }

        public bool? Italic
        {
            get
            {
                return _fontStyle != null ? _fontStyle.Value.HasFlag(LibESign.FontStyle.Italic) : (bool?)null;
            }
            set
            {
                // Same scheme as Bold, applied to the Italic bit.
                _fontStyle = (FontStyle)(_fontStyle == null ? (int)LibESign.FontStyle.Italic : BitHelpers.SetFlag((int)_fontStyle.Value, (int)LibESign.FontStyle.Italic, (bool)value));
            }
        }

        public bool? Underline
        {
            get
            {
                return _fontStyle != null ? _fontStyle.Value.HasFlag(LibESign.FontStyle.Underline) : (bool?)null;
            }
            set
            {
                _fontStyle = (FontStyle)(_fontStyle == null ? (int)LibESign.FontStyle.Underline : BitHelpers.SetFlag((int)_fontStyle.Value, (int)LibESign.FontStyle.Underline, (bool)value));
            }
        }


        #endregion

        public string FontFamily { get; set; }
        public float? FontSize { get; set; }
        public int? TextColor { get; set; }
        public TextAlign? TextAlign { get; set; }
        public VerticalAlign? VerticalAlign { get; set; }
        public bool? WrapText { get; set; }

        public string[] FieldsOrder { get; set; }

        [Obsolete("Use FontSize instead. This is just for backward compatibility")]
        public float? font_size { get { return FontSize; } set { FontSize = value; } }

    }
}
