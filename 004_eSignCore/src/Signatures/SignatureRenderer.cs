/*
 * Draws a signature appearance with GDI+: an optional image plus a text block built from the
 * signature's fields and the signing data. Measuring comes first. The core MeasureSignature scales
 * the image into the bounds and measures the wrapped text with the same Font and StringFormat used
 * for drawing. It then places image and text side by side or stacked, according to RenderingMode,
 * and returns rectangles relative to the box origin. Render reuses that layout and offsets it by
 * left and top before drawing. Each style value is taken from SignatureOptions first, then from
 * the Signature, then from a built-in default.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SDText = System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Text.RegularExpressions;
using System.Linq;
using Font = System.Drawing.Font;

namespace eSign.Core.Signatures
{
    public static class SignatureRenderer
    {
        /// <summary>
        /// Smallest width and height IsValidSize accepts. Bounds below these make the image keep
        /// its natural size and the text wrap at a default width.
        /// </summary>
        private const int MIN_W = 6;
        private const int MIN_H = 8;
        /// <summary>
        /// Wrap width added to the image width when no usable bound width is given.
        /// </summary>
        private const int DEF_TXT_WIDTH = 500;
        private const string DEF_FONT = "Arial";
        private const float DEF_FONT_SIZE = 8;
        /// <summary>
        /// "o" is the .NET round-trip date/time pattern, used when a Time field has no format of
        /// its own.
        /// </summary>
        private const string DEF_DATE_FMT = "o";
        /// <summary>
        /// Gap between image and text: IMG_TXT_SPACE when the text sits beside the image,
        /// IMG_TXT_SPACE_V when it sits below.
        /// </summary>
        private const int IMG_TXT_SPACE = 5;
        private const int IMG_TXT_SPACE_V = 20;

        #region Rendering
        public static void Render(Graphics g, Signature signature, SignatureData data, SignatureOptions options,
            float left, float top, float boundWidth, float boundHeight)
        {
            // Passing g measures the text on the same device it is drawn on.
            MeasureSignature(signature, data, options, boundWidth, boundHeight, out RectangleF sizeImg, out RectangleF sizeTxt, g);
            SignatureRenderingMode mode;
            // A missing signature or a zero-width image forces Description mode, so only text is
            // drawn.
            if (signature != null && sizeImg.Width > 0)
            {
                mode = signature.RenderingMode;
                // A null Image skips drawing, but the space measured for it stays reserved in the
                // layout.
                if (mode != SignatureRenderingMode.Description && signature.Image != null)
                {
                    g.DrawImage(signature.Image, sizeImg.Left + left, sizeImg.Top + top, sizeImg.Width, sizeImg.Height);
                }
            }
            else
            {
                mode = SignatureRenderingMode.Description;
            }
            string txt = GetSignatureText(signature, data);
            if (mode != SignatureRenderingMode.Graphics && !string.IsNullOrEmpty(txt))
            {
                // The colour is packed as 0xRRGGBB and drawn fully opaque. Example: 0xFF0000 gives
                // red 255, green 0, blue 0. With no value anywhere the text is black.
                int txtColor = options?.TextColor ?? signature?.TextColor ?? 0;
                Color color = Color.FromArgb((txtColor >> 16) & 0xFF, (txtColor >> 8) & 0xFF, txtColor & 0xFF);
                // The font and format are built exactly as during measuring, so the text fills the
                // rectangle computed for it.
                using (Font font = GetFont(signature, options))
                {
                    using (StringFormat textFormat = GetStringFormat(signature, options))
                    {
                        using (SolidBrush brush = new SolidBrush(color))
                        {
                            RectangleF rectTxt = new RectangleF(sizeTxt.Left + left, sizeTxt.Top + top, sizeTxt.Width, sizeTxt.Height);
                            g.DrawString(txt, font, brush, rectTxt, textFormat);
                        }
                    }
                }
            }
        }

        #endregion

        #region Measuring

        /// <summary>
        /// These overloads only fill in defaults: those without a Graphics measure on a temporary
        /// bitmap, and those without a resolution use SignaturePlacement.Resolution.
        /// </summary>
        public static SizeF MeasureSignature(Signature signature, SignatureData data, SignatureOptions options,
            float boundWidth, float boundHeight)
        {
            return MeasureSignature(signature, data, options, boundWidth, boundHeight,
                out RectangleF imgSize, out RectangleF txtSize, null);
        }

        public static SizeF MeasureSignature(Signature signature, SignatureData data, SignatureOptions options,
            float boundWidth, float boundHeight, Graphics g)
        {
            return MeasureSignature(signature, data, options, boundWidth, boundHeight,
                out RectangleF imgSize, out RectangleF txtSize, g);
        }

        public static SizeF MeasureSignature(Signature signature, SignatureData data, SignatureOptions options,
            float boundWidth, float boundHeight, float resolution)
        {
            return MeasureSignature(signature, data, options, boundWidth, boundHeight,
                out RectangleF imgSize, out RectangleF txtSize, null, resolution);
        }

        private static SizeF MeasureSignature(Signature signature, SignatureData data, SignatureOptions options, 
            float boundWidth, float boundHeight, Graphics g, float resolution)
        {
            return MeasureSignature(signature, data, options, boundWidth, boundHeight,
                out RectangleF imgSize, out RectangleF txtSize, g, resolution);
        }

        public static SizeF MeasureSignature(Signature signature, SignatureData data, SignatureOptions options, 
            float boundWidth, float boundHeight, out RectangleF rectImg, out RectangleF rectTxt)
        {
            return MeasureSignature(signature, data, options, boundWidth, boundHeight,
                out rectImg, out rectTxt, null);
        }

        public static SizeF MeasureSignature(Signature signature, SignatureData data, SignatureOptions options,
            float boundWidth, float boundHeight, out RectangleF rectImg, out RectangleF rectTxt, Graphics g)
        {
            return MeasureSignature(signature, data, options, boundWidth, boundHeight,
                out rectImg, out rectTxt, g, SignaturePlacement.Resolution);
        }

        public static SizeF MeasureSignature(Signature signature, SignatureData data, SignatureOptions options,
            float boundWidth, float boundHeight, out RectangleF rectImg, out RectangleF rectTxt, float resolution)
        {
            return MeasureSignature(signature, data, options, boundWidth, boundHeight,
                out rectImg, out rectTxt, null, resolution);
        }

        private static SizeF MeasureSignature(Signature signature, SignatureData data, SignatureOptions options, 
            float boundWidth, float boundHeight, 
            out RectangleF rectImg, out RectangleF rectTxt, Graphics g, float resolution)
        {
            using (Font font = GetFont(signature, options))
            {
                using (StringFormat stringFormat = GetStringFormat(signature, options))
                {
                    SizeF sizeImg, sizeTxt;
                    string txtTemplate = GetSignatureText(signature, data);
                    bool disposeLater;
                    Bitmap measureBmp;

                    // Without a device, a 1x1 bitmap at the requested resolution supplies one. It
                    // is disposed right after measuring, while a Graphics passed in by the caller
                    // is left open.
                    if (g is null)
                    {
                        measureBmp = new Bitmap(1, 1);
                        measureBmp.SetResolution(resolution, resolution);
                        g = Graphics.FromImage(measureBmp);
                        disposeLater = true;
                    }
                    else
                    {
                        disposeLater = false;
                        measureBmp = null;
                    }

                    SignatureRenderingMode mode;
                    if (signature is null)
                    {
                        // With no signature, only text is measured, against an image width of
                        // zero.
                        mode = SignatureRenderingMode.Description;
                        sizeImg = new Size(0, 0);
                        sizeTxt = MeasureText(mode, txtTemplate, boundWidth, sizeImg.Width, font, stringFormat, IMG_TXT_SPACE, g);
                    }
                    else
                    {
                        mode = signature.RenderingMode;
                        // The gap depends on the layout, so the image and text width deductions
                        // use the same gap as the layout below.
                        float space = mode == SignatureRenderingMode.DescriptionAtBottom ? IMG_TXT_SPACE_V : IMG_TXT_SPACE;
                        sizeImg = MeasureImage(mode, signature.ImageWidth, signature.ImageHeight, boundWidth, boundHeight, space);
                        sizeTxt = MeasureText(mode, txtTemplate, boundWidth, sizeImg.Width, font, stringFormat, space, g);
                    }
                    if (disposeLater)
                    {
                        g.Dispose();
                        measureBmp.Dispose();
                    }

                    VerticalAlign verAlign = options?.VerticalAlign ?? signature?.VerticalAlign ?? VerticalAlign.Bottom;
                    float fullHeight, imgTop = 0, txtTop = 0;
                    float txtLeft = 0;

                    if (mode == SignatureRenderingMode.DescriptionAtBottom)
                    {
                        // Stacked layout: image on top, then the vertical gap (only when there is
                        // an image), then the text.
                        fullHeight = sizeImg.Height
                            + (sizeImg.Height > 0 ? IMG_TXT_SPACE_V : 0) 
                            + sizeTxt.Height;
                        imgTop = 0;
                        txtTop = (sizeImg.Height > 0 ? sizeImg.Height + IMG_TXT_SPACE_V : 0);
                    }
                    else
                    {
                        // Side-by-side or single-element layout: the height is the taller of the
                        // two parts. Only DescriptionAtRight applies vertical alignment; the other
                        // modes keep both tops at 0.
                        fullHeight = Math.Max(sizeImg.Height, sizeTxt.Height);
                        if (mode == SignatureRenderingMode.DescriptionAtRight)
                        {
                            // The text starts past the image and the gap.
                            txtLeft = sizeImg.Width + (sizeImg.Width > 0f ? IMG_TXT_SPACE : 0);
                            // Example: image 100x40, text 200x60, Middle: txtLeft 105, fullHeight
                            // 60, imgTop 10, txtTop 0, and the returned size is 305x60.
                            switch (verAlign)
                            {
                                case VerticalAlign.Middle:
                                    imgTop = (fullHeight - sizeImg.Height) / 2;
                                    txtTop = (fullHeight - sizeTxt.Height) / 2;
                                    break;
                                case VerticalAlign.Bottom:
                                    imgTop = fullHeight - sizeImg.Height;
                                    txtTop = fullHeight - sizeTxt.Height;
                                    break;
                                default:
                                    imgTop = 0;
                                    txtTop = 0;
                                    break;
                            }
                        }
                    }

                    // Both rectangles are relative to the box's top-left corner, and the image
                    // always starts at x 0.
                    rectImg = new RectangleF(0, imgTop, sizeImg.Width, sizeImg.Height);
                    rectTxt = new RectangleF(txtLeft, txtTop, sizeTxt.Width, sizeTxt.Height);

                    // In Graphics mode the text measures 0, so the width is the image's. In
                    // Description mode txtLeft is 0, so the last branch returns the text width.
                    if (mode == SignatureRenderingMode.Graphics)
                    {
                        return new SizeF(sizeImg.Width, fullHeight);
                    }
                    else if (mode == SignatureRenderingMode.DescriptionAtBottom)
                    {
                        return new SizeF(Math.Max(sizeTxt.Width, sizeImg.Width), fullHeight);
                    }
                    else
                    {
                        return new SizeF(txtLeft + sizeTxt.Width, fullHeight);
                    }
                }
            }
        }
        #endregion

        #region Validation & Information
        public static bool IsValidSize(int width, int height)
        {
            // Minimum is 6 wide by 8 tall, and both limits are inclusive.
            return width >= MIN_W && height >= MIN_H;
        }

        public static bool IsValidSize(float width, float height)
        {
            return width >= MIN_W && height >= MIN_H;
        }

        /// <summary>
        /// Produces one line per field, in the order of signature.Fields. A null signature yields
        /// an empty string.
        /// </summary>
        public static string GetSignatureText(Signature signature, SignatureData data)
        {
            SDText.StringBuilder content = new SDText.StringBuilder();
            if (signature != null)
            {
                // tags and tagValues are parallel lists, and a tag's position is its string.Format
                // index: signedBy is {0}, organization {1}, org {2}, email {3}, time {4}, reason
                // {5}, location {6}.
                List<string> tags = new List<string>();
                List<object> tagValues = new List<object>();
                string signer = data?.SignedBy;
                string org = data?.Orgnization;
                string email = data?.Email;
                // A missing or default signing time falls back to the current local time.
                DateTime signedTime = data == null || data.SignedTime == default(DateTime) ? DateTime.Now : data.SignedTime;
                string reason = data?.Reason ?? string.Empty;
                string location = data?.Location ?? string.Empty;
                tags.Add("signedBy"); tagValues.Add(signer);
                tags.Add("organization"); tagValues.Add(org);
                tags.Add("org"); tagValues.Add(org);
                tags.Add("email"); tagValues.Add(email);
                tags.Add("time"); tagValues.Add(signedTime);
                tags.Add("reason"); tagValues.Add(reason);
                tags.Add("location"); tagValues.Add(location);

                string fmtd;
                foreach (SignatureField field in signature.Fields)
                {
                    switch (field.Type)
                    {
                        case SignatureFieldType.Text:
                            {
                                // An empty template is not formatted, but the field still gets a
                                // line because allowEmpty is true.
                                if (string.IsNullOrEmpty(field.Value))
                                {
                                    fmtd = field.Value;
                                }
                                else
                                {
                                    // Unknown tags found in the template are appended to tags and
                                    // stay there for later fields. The loop pads tagValues with
                                    // empty strings so every index has a value. Example:
                                    // "{signedBy} at {time:HH:mm}" becomes "{0} at {4:HH:mm}".
                                    string fmt = ConvertTemplateFormat(field.Value, tags);
                                    for (int i = tagValues.Count; i < tags.Count; i++)
                                    {
                                        tagValues.Add(string.Empty);
                                    }
                                    fmtd = string.Format(fmt, tagValues.ToArray());
                                }
                                AppendField(content, field.Caption, fmtd, true);
                            }
                            break;
                        case SignatureFieldType.Name:
                            AppendField(content, field.Caption, signer, false);
                            break;
                        case SignatureFieldType.Org:
                            AppendField(content, field.Caption, org, false);
                            break;
                        case SignatureFieldType.Email:
                            AppendField(content, field.Caption, email, false);
                            break;
                        case SignatureFieldType.Time:
                            try
                            {
                                // An invalid custom format throws a FormatException, which is
                                // caught here. The line then shows only its caption, or is skipped
                                // if the caption is empty too.
                                fmtd = signedTime.ToString(string.IsNullOrEmpty(field.Format) ? DEF_DATE_FMT : field.Format);
                            }
                            catch
                            {
                                fmtd = string.Empty;
                            }
                            AppendField(content, field.Caption, fmtd, false);
                            break;
                        case SignatureFieldType.Reason:
                            AppendField(content, field.Caption, reason, false);
                            break;
                        case SignatureFieldType.Location:
                            AppendField(content, field.Caption, location, false);
                            break;
                    }
                }
            }
            return content.ToString();
        }

        private static string ConvertTemplateFormat(string tmpl, List<string> keys)
        {
            if (string.IsNullOrEmpty(tmpl)) { return tmpl; }
            // Matches {name}, {name,width} and {name:format}. Names allow only letters, '_' and
            // '-', so numeric placeholders like {0} pass through unchanged to string.Format.
            Regex reg = new Regex(@"{([a-zA-Z_-]+)(,([0-9]+))?(:([^{}]+))?}", RegexOptions.IgnoreCase);
            return reg.Replace(tmpl, (Match m) =>
            {
                // Group 1 is not repeated, so it has a single capture and the loop runs once. It
                // copies the text before the name (the '{'), writes the tag's index, then copies
                // the rest, keeping width and format. Example: {time,10:HH} becomes {4,10:HH}.
                Group g = m.Groups[1];
                SDText.StringBuilder sb = new SDText.StringBuilder();
                int startPos = 0;
                foreach (Capture c in g.Captures)
                {
                    int endPos = c.Index + c.Length - m.Index;
                    int thisLength = (c.Index - m.Index) - startPos;
                    sb.Append(m.Value.Substring(startPos, thisLength));
                    sb.Append(ResolveTagIndex(g.Value, keys));
                    startPos = endPos;
                }
                sb.Append(m.Value.Substring(startPos));
                return sb.ToString();
            });
        }

        private static int ResolveTagIndex(string tag, List<string> tags)
        {
            // The lookup is case-sensitive even though the regex ignores case, so {SignedBy} gets
            // a new slot that formats as an empty string.
            int index = tags.IndexOf(tag);
            if (index > -1) { return index; }
            index = tags.Count;
            tags.Add(tag);
            return index;
        }

        private static void AppendField(SDText.StringBuilder sb, string caption, string value, bool allowEmpty)
        {
            // Non-text fields are dropped when both caption and value are empty. Text fields
            // always produce a line, and an empty one is written as a single space.
            if (allowEmpty || !string.IsNullOrEmpty(caption) || !string.IsNullOrEmpty(value))
            {
                string lnTxt = (caption + value);
                if (lnTxt.Length == 0) { lnTxt = " "; }
                sb.AppendLine(lnTxt);
            }
        }

        private static SizeF MeasureImage(SignatureRenderingMode mode, float imgWidth, float imgHeight,
            float boundWidth, float boundHeight, float space)
        {
            // Description mode, or an image with no positive size, takes no space.
            if (mode == SignatureRenderingMode.Description || imgWidth <= 0 || imgHeight <= 0)
            {
                return new Size(0, 0);
            }
            else
            {
                // If the bounds are below the minimum, the image keeps its natural size.
                if (!IsValidSize(boundWidth, boundHeight))
                {
                    return new SizeF(imgWidth, imgHeight);
                }
                else
                {
                    if (mode == SignatureRenderingMode.DescriptionAtRight)
                    {
                        // Beside the text, the gap is subtracted from the available width before
                        // fitting.
                        boundWidth -= space;
                    }

                    // The image shrinks to the width first, then to the height, keeping its aspect
                    // ratio; it is never enlarged. Example: a 400x200 image with a bound width of
                    // 205 and a gap of 5 becomes 200x100; if boundHeight were 80, it becomes
                    // 160x80.
                    float w = imgWidth, h = imgHeight;
                    double ratio = (double)w / h;
                    if (w > boundWidth)
                    {
                        w = boundWidth;
                        h = (int)Math.Round(w * (1 / ratio));
                    }
                    if (h > boundHeight)
                    {
                        h = boundHeight;
                        w = (int)Math.Round(h * ratio);
                    }

                    return new SizeF(w, h);
                }
            }
        }

        public static Font GetFont(Signature signature, SignatureOptions options)
        {
            // A font size of 0 or less becomes 8. The unit is pixels of the Graphics the text is
            // measured or drawn on.
            string family = options?.FontFamily ?? signature?.FontFamily ?? DEF_FONT;
            float size = options?.FontSize ?? signature?.FontSize ?? 0;
            Signatures.FontStyle style = options?.FontStyle ?? signature?.FontStyle ?? Signatures.FontStyle.Regular;
            System.Drawing.FontStyle fontStyle = ConvertFontStyle(style);
            if (size <= 0) { size = DEF_FONT_SIZE; }
            return new Font(family, size, fontStyle, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Bold, italic and underline are mapped one flag at a time onto the GDI+ style; other
        /// flags are not carried over.
        /// </summary>
        private static System.Drawing.FontStyle ConvertFontStyle(Signatures.FontStyle fromStyle)
        {
            System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular;
            if ((fromStyle & Signatures.FontStyle.Bold) == Signatures.FontStyle.Bold)
            {
                fontStyle |= System.Drawing.FontStyle.Bold;
            }
            if ((fromStyle & Signatures.FontStyle.Italic) == Signatures.FontStyle.Italic)
            {
                fontStyle |= System.Drawing.FontStyle.Italic;
            }
            if ((fromStyle & Signatures.FontStyle.Underline) == Signatures.FontStyle.Underline)
            {
                fontStyle |= System.Drawing.FontStyle.Underline;
            }

            return fontStyle;
        }

        private static StringFormat GetStringFormat(Signature signature, SignatureOptions options)
        {
            StringFormat stringFormat = new StringFormat();
            TextAlign textAlign = options?.TextAlign ?? signature?.TextAlign ?? TextAlign.Left;
            VerticalAlign verAlign = options?.VerticalAlign ?? signature?.VerticalAlign ?? VerticalAlign.Bottom;
            bool wrapText = true;

            switch (textAlign)
            {
                case TextAlign.Center:
                    stringFormat.Alignment = StringAlignment.Center;
                    break;
                case TextAlign.Right:
                    stringFormat.Alignment = StringAlignment.Far;
                    break;
                // GDI+ StringFormat has no justified alignment, so Justify is set as near
                // alignment with FitBlackBox.
                case TextAlign.Justify:
                    stringFormat.Alignment = StringAlignment.Near;
                    stringFormat.FormatFlags |= StringFormatFlags.FitBlackBox;
                    break;
                default:
                    stringFormat.Alignment = StringAlignment.Near;
                    break;
            }
            // The default vertical alignment is Bottom, the same default MeasureSignature uses for
            // its layout.
            switch (verAlign)
            {
                case VerticalAlign.Middle:
                    stringFormat.LineAlignment = StringAlignment.Center;
                    break;
                case VerticalAlign.Bottom:
                    stringFormat.LineAlignment = StringAlignment.Far;
                    break;
                default:
                    stringFormat.LineAlignment = StringAlignment.Near;
                    break;
            }
            if (!wrapText)
            {
                stringFormat.FormatFlags |= StringFormatFlags.NoWrap;
            }

            return stringFormat;
        }

        /// <summary>
        /// Measure text within specific boundary & styles
        /// </summary>
        /// <param name="text"></param>
        /// <param name="boundWidth">Bounding width, use 0 to auto</param>
        /// <param name="font"></param>
        /// <param name="g"></param>
        /// <returns></returns>
        private static Size MeasureText(SignatureRenderingMode mode, string text, float boundWidth, float imgWidth,
            Font font, StringFormat stringFormat, float space,
            Graphics g = null, float resolution = SignaturePlacement.Resolution)
        {
            // Graphics mode or empty text takes no space.
            if (mode == SignatureRenderingMode.Graphics || string.IsNullOrEmpty(text)) { return new Size(0, 0); }

            SizeF size;
            if (boundWidth < MIN_W)
            {
                // When no usable bound width is given, text wraps at the image width plus 500.
                // Example: a 100-wide image gives a wrap width of 600.
                boundWidth = imgWidth + DEF_TXT_WIDTH;
            }
            else if (mode == SignatureRenderingMode.DescriptionAtRight)
            {
                // For DescriptionAtRight, the text gets what is left of the bound after the image
                // and its gap, at least 1: MeasureString takes a width of 0 as unlimited.
                float totalImgWidth = Math.Max(imgWidth + (imgWidth > 0 ? space : 0), 0);
                boundWidth = Math.Max(boundWidth - totalImgWidth, 1);
            }
            if (g is null)
            {
                using (Bitmap bmp = new Bitmap(1, 1))
                {
                    bmp.SetResolution(resolution, resolution);
                    using (Graphics ng = Graphics.FromImage(bmp))
                    {
                        // The width is rounded because this MeasureString overload takes an int
                        // width.
                        size = ng.MeasureString(text, font, (int)Math.Round(boundWidth), stringFormat);
                    }
                }
            }
            else
            {
                size = g.MeasureString(text, font, (int)Math.Round(boundWidth), stringFormat);
            }
            // Horizontal text (thin) on small image may not be measured properly by MeasureString, so we need to adjust
            if (size.Width < 50 && (size.Height / size.Width) > 3)
            {
                // Example: text measured 20 wide and 100 tall gets a height of 60.
                size.Height = size.Width * 3;
            }
            // Rounded up, so the drawing rectangle is never smaller than the measured text.
            return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
        }

        private static SizeF MeasurePdfText(Signature signature, SignatureOptions options, PdfWriter writer,
            SignatureRenderingMode mode, string text,
            float boundWidth, float imgWidth,
            iTextSharp.text.Font font, float fontSize,
            StringFormat stringFormat, float space)
        {
            // Lays the phrase into an iText column that is boundWidth wide and 1000 tall at the
            // origin. The height is lines written times leading, and the width is the column's
            // FilledWidth.
            ColumnText copy = new ColumnText(writer.DirectContent);
            // Copies the writer's run direction so the text wraps in the same direction as on the
            // page.
            copy.RunDirection = writer.RunDirection;
            copy.SetSimpleColumn(new Phrase(text, font), 0, 0, boundWidth, 1000, fontSize, PdfTextAlign(signature, options));
            copy.Go();
            float height = copy.LinesWritten * copy.Leading;

            return new SizeF(copy.FilledWidth, height);
        }

        internal static int PdfTextAlign(Signature signature, SignatureOptions options)
        {
            // Uses the same precedence as GetStringFormat, mapped to iText Element alignment
            // constants.
            TextAlign textAlign = options?.TextAlign ?? signature?.TextAlign ?? TextAlign.Left;
            switch (textAlign)
            {
                case TextAlign.Center:
                    return Element.ALIGN_CENTER;
                case TextAlign.Right:
                    return Element.ALIGN_RIGHT;
                case TextAlign.Justify:
                    return Element.ALIGN_JUSTIFIED;
                default:
                    return Element.ALIGN_LEFT;
            }
        }
        #endregion
    }
}
