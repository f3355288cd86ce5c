/*
 * Lays out and draws a signature appearance made of an optional image and a block of text lines.
 * Render asks the private MeasureSignature core for image and text rectangles relative to a (0,0)
 * origin, shifts them by left and top, and draws both with GDI+. The text comes from
 * GetSignatureText, which builds captioned field lines, rewrites named template tags such as
 * {signedBy} into string.Format indices, and orders the lines by FieldsOrder. Font, alignment and
 * color come from the options when set, otherwise from the signature, otherwise from defaults. All
 * public MeasureSignature overloads end in one core, which measures on a temporary 1x1 bitmap at
 * the given resolution (72 by default) when no Graphics is passed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using iTextSharp.text.pdf;

namespace LibESign
{
    public static class SignatureRenderer
    {
        /// <summary>
        /// The measured rectangles are relative to the signature's own origin and are offset by
        /// left and top only here. boundWidth and boundHeight limit image scaling and text
        /// wrapping, so they must be the same values used when sizing the target area.
        /// </summary>
        public static void Render(Graphics g, Signature signature, SignatureData data, SignatureOptions options, float left, float top, float boundWidth, float boundHeight)
        {
            RectangleF rectImg, rectTxt;
            // Measuring with the same Graphics that draws makes the text wrap at the same widths
            // that were measured.
            MeasureSignature(signature, data, options, boundWidth, boundHeight, out rectImg, out rectTxt, g);
            // The mode stays Description when there is no signature or the image measured zero
            // wide, so a Graphics-mode signature whose image collapsed still draws its text.
            SignatureRenderingMode mode = SignatureRenderingMode.Description;
            if (signature != null && rectImg.Width > 0)
            {
                mode = signature.RenderingMode;
                if (mode != SignatureRenderingMode.Description && signature.Image != null)
                {
                    g.DrawImage(signature.Image, rectImg.Left + left, rectImg.Top + top, rectImg.Width, rectImg.Height);
                }
            }

            // The text is rebuilt from the same inputs the measurement used, so it matches the
            // measured rectangle.
            string text = GetSignatureText(signature, data, options == null ? null : options.FieldsOrder);
            if (mode != SignatureRenderingMode.Graphics && !string.IsNullOrEmpty(text))
            {
                // Color priority is options.TextColor when it has a value, then
                // signature.TextColor, then 0 (black) when there is no signature.
                int color = options == null ? (signature == null ? 0 : signature.TextColor) : options.TextColor ?? (signature == null ? 0 : signature.TextColor);
                // The int is read as 0xRRGGBB and any higher byte is dropped, so the color is
                // always opaque; 0x336699 gives R 0x33, G 0x66, B 0x99.
                Color textColor = Color.FromArgb((color >> 16) & 0xFF, (color >> 8) & 0xFF, color & 0xFF);
                using (Font font = GetFont(signature, options))
                {
                    using (StringFormat stringFormat = GetStringFormat(signature, options))
                    {
                        using (Brush brush = new SolidBrush(textColor))
                        {
                            // rectTxt has exactly the measured text size, so the string format's
                            // alignments place the text within that box.
                            RectangleF rect = new RectangleF(rectTxt.Left + left, rectTxt.Top + top, rectTxt.Width, rectTxt.Height);
                            g.DrawString(text, font, brush, rect, stringFormat);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every overload forwards to the core below; overloads without a resolution use 72, and
        /// when a Graphics is given its own resolution governs the measurement.
        /// </summary>
        public static SizeF MeasureSignature(Signature signature, SignatureData data, SignatureOptions options, float boundWidth, float boundHeight)
        {
            RectangleF rectImg, rectTxt;
            return MeasureSignature(signature, data, options, boundWidth, boundHeight, out rectImg, out rectTxt, null, 72f);
        }

        public static SizeF MeasureSignature(Signature signature, SignatureData data, SignatureOptions options, float boundWidth, float boundHeight, Graphics g)
        {
            RectangleF rectImg, rectTxt;
            return MeasureSignature(signature, data, options, boundWidth, boundHeight, out rectImg, out rectTxt, g, 72f);
        }

        public static SizeF MeasureSignature(Signature signature, SignatureData data, SignatureOptions options, float boundWidth, float boundHeight, float resolution)
        {
            RectangleF rectImg, rectTxt;
            return MeasureSignature(signature, data, options, boundWidth, boundHeight, out rectImg, out rectTxt, null, resolution);
        }

        static SizeF MeasureSignature(Signature signature, SignatureData data, SignatureOptions options, float boundWidth, float boundHeight, Graphics g, float resolution)
        {
            RectangleF rectImg, rectTxt;
            return MeasureSignature(signature, data, options, boundWidth, boundHeight, out rectImg, out rectTxt, g, resolution);
        }

        public static SizeF MeasureSignature(Signature signature, SignatureData data, SignatureOptions options, float boundWidth, float boundHeight, out RectangleF rectImg, out RectangleF rectTxt)
        {
            return MeasureSignature(signature, data, options, boundWidth, boundHeight, out rectImg, out rectTxt, null, 72f);
        }

        public static SizeF MeasureSignature(Signature signature, SignatureData data, SignatureOptions options, float boundWidth, float boundHeight, out RectangleF rectImg, out RectangleF rectTxt, Graphics g)
        {
            return MeasureSignature(signature, data, options, boundWidth, boundHeight, out rectImg, out rectTxt, g, 72f);
        }

        public static SizeF MeasureSignature(Signature signature, SignatureData data, SignatureOptions options, float boundWidth, float boundHeight, out RectangleF rectImg, out RectangleF rectTxt, float resolution)
        {
            return MeasureSignature(signature, data, options, boundWidth, boundHeight, out rectImg, out rectTxt, null, resolution);
        }

        /// <summary>
        /// Computes the image size, the text size, their placement and the total canvas size in a
        /// single pass; rectImg and rectTxt are relative to (0,0).
        /// </summary>
        static SizeF MeasureSignature(Signature signature, SignatureData data, SignatureOptions options, float boundWidth, float boundHeight, out RectangleF rectImg, out RectangleF rectTxt, Graphics g, float resolution)
        {
            using (Font font = GetFont(signature, options))
            {
                using (StringFormat stringFormat = GetStringFormat(signature, options))
                {
                    string text = GetSignatureText(signature, data, options == null ? null : options.FieldsOrder);
                    Bitmap bitmap = null;
                    // ownGraphics records that the Graphics and bitmap were made here and must be
                    // disposed here, never a caller's Graphics.
                    bool ownGraphics = false;
                    if (g == null)
                    {
                        bitmap = new Bitmap(1, 1);
                        bitmap.SetResolution(resolution, resolution);
                        g = Graphics.FromImage(bitmap);
                        ownGraphics = true;
                    }
                    SizeF imgSize;
                    SizeF textSize;
                    SignatureRenderingMode mode;
                    int space = 0;
                    // Without a signature there is no image, so only the text is measured, in
                    // Description mode.
                    if (signature == null)
                    {
                        mode = SignatureRenderingMode.Description;
                        imgSize = new SizeF(0, 0);
                        textSize = MeasureText(mode, text, boundWidth, imgSize.Width, font, stringFormat, IMG_TXT_SPACE, g);
                    }
                    else
                    {
                        mode = signature.RenderingMode;
                        // DescriptionAtBottom stacks image and text with a 20 unit gap;
                        // side-by-side modes use IMG_TXT_SPACE, which is 0.
                        space = mode == SignatureRenderingMode.DescriptionAtBottom ? IMG_TXT_SPACE_V : IMG_TXT_SPACE;
                        imgSize = MeasureImage(mode, signature.ImageWidth, signature.ImageHeight, boundWidth, boundHeight, space);
                        textSize = MeasureText(mode, text, boundWidth, imgSize.Width, font, stringFormat, space, g);
                    }
                    if (ownGraphics)
                    {
                        g.Dispose();
                        bitmap.Dispose();
                    }
                    // Vertical alignment comes from options first, then the signature, with Bottom
                    // when neither is given; GetStringFormat resolves it the same way.
                    VerticalAlign vAlign = options == null || options.VerticalAlign == null ? (signature == null ? VerticalAlign.Bottom : signature.VerticalAlign) : options.VerticalAlign.Value;
                    float hImg = 0, hTxt = 0, left = 0;
                    float canvasHeight;
                    if (mode == SignatureRenderingMode.DescriptionAtBottom)
                    {
                        // The gap is added only when there is an image; a 40 high image and 30
                        // high text give a canvas of 40 + 20 + 30 = 90 with the text starting at
                        // 60.
                        canvasHeight = imgSize.Height + (imgSize.Height > 0 ? space : 0) + textSize.Height;
                        hTxt = imgSize.Height + (imgSize.Height > 0 ? space : 0);
                    }
                    else
                    {
                        // Side-by-side modes share a height equal to the taller part; only
                        // DescriptionAtRight offsets anything, so other modes keep both rectangles
                        // at the top-left.
                        canvasHeight = Math.Max(imgSize.Height, textSize.Height);
                        if (mode == SignatureRenderingMode.DescriptionAtRight)
                        {
                            // IMG_TXT_SPACE is 0, so the text starts exactly at the
                            // image's right edge.
                            left = imgSize.Width + (imgSize.Width > 0 ? IMG_TXT_SPACE : 0);
                            // The shorter part is moved within the shared height; with a canvas of
                            // 50, a 50 high image and 20 high text, Middle gives hImg 0 and hTxt
                            // 15, and Bottom gives hTxt 30.
                            switch (vAlign)
                            {
                                case VerticalAlign.Bottom:
                                    hImg = canvasHeight - imgSize.Height;
                                    hTxt = canvasHeight - textSize.Height;
                                    break;
                                case VerticalAlign.Middle:
                                    hImg = (canvasHeight - imgSize.Height) / 2;
                                    hTxt = (canvasHeight - textSize.Height) / 2;
                                    break;
                                default:
                                    hImg = 0;
                                    hTxt = 0;
                                    break;
                            }
                        }
                    }
                    rectImg = new RectangleF(0, hImg, imgSize.Width, imgSize.Height);
                    rectTxt = new RectangleF(left, hTxt, textSize.Width, textSize.Height);
                    // The returned width follows the signature's own rendering mode, not the mode
                    // variable used above.
                    SignatureRenderingMode signatureMode = signature == null ? SignatureRenderingMode.Description : signature.RenderingMode;
                    switch (signatureMode)
                    {
                        case SignatureRenderingMode.DescriptionAtBottom:
                            // Stacked parts are both left-aligned, so the width is the wider of
                            // the two.
                            return new SizeF(Math.Max(textSize.Width, imgSize.Width), canvasHeight);
                        case SignatureRenderingMode.Graphics:
                            return new SizeF(imgSize.Width, canvasHeight);
                        default:
                            // Description and DescriptionAtRight both end at the text's right
                            // edge; in Description mode left is 0.
                            return new SizeF(left + textSize.Width, canvasHeight);
                    }
                }
            }
        }

        /// <summary>
        /// A size is usable only when it is at least MIN_W by MIN_H (6 by 8); smaller bounds make
        /// image and text sizing fall back to natural or default widths.
        /// </summary>
        public static bool IsValidSize(int width, int height)
        {
            return width >= MIN_W && height >= MIN_H;
        }

        public static bool IsValidSize(float width, float height)
        {
            return width >= MIN_W && height >= MIN_H;
        }

        public static string GetSignatureText(Signature signature, SignatureData data, SignatureOptions options)
        {
            return GetSignatureText(signature, data, options == null ? null : options.FieldsOrder);
        }

        /// <summary>
        /// Builds one line per shown field that has a value, expands templates, drops blank lines,
        /// sorts by order and optionally prepends leading lines.
        /// </summary>
        public static string GetSignatureText(Signature signature, SignatureData data, string[] order)
        {
            // Maps field keys such as signedBy, time or custom to their finished, captioned line
            // text.
            var fields = new Dictionary<string, string>();
            // templateKeys and templateValues run in parallel: a key's position is the
            // string.Format argument index its tag is rewritten to, and the value is the raw
            // uncaptioned data.
            var templateKeys = new List<string>();
            var templateValues = new List<object>();
            if (signature != null)
            {
                if (signature.ShowSignedBy)
                {
                    var signedBy = data == null ? null : data.SignedBy;
                    if (!string.IsNullOrEmpty(signedBy))
                    {
                        // A caption, when present, is joined to the value with a single space.
                        fields["signedBy"] = string.IsNullOrEmpty(signature.SignedByCaption) ? signedBy : signature.SignedByCaption + " " + signedBy;
                        templateKeys.Add("signedBy");
                        templateValues.Add(signedBy);
                    }
                }
                if (signature.ShowOrganization)
                {
                    // A non-empty custom organization overrides the one from data. Unlike the
                    // other fields, the organization tags are registered even when empty, but
                    // its line is not.
                    var orgnization = string.IsNullOrEmpty(signature.CustomOrganization) ? data == null ? null : data.Orgnization : signature.CustomOrganization;
                    if (!string.IsNullOrEmpty(orgnization))
                        fields["organization"] = string.IsNullOrEmpty(signature.OrganizationCaption) ? orgnization : signature.OrganizationCaption + " " + orgnization;
                    templateKeys.Add("organization");
                    templateValues.Add(orgnization);

                    // The same value is also registered as org, so templates may use either tag
                    // name.
                    templateKeys.Add("org");
                    templateValues.Add(orgnization);
                }
                if (signature.ShowEmail)
                {
                    var email = string.IsNullOrEmpty(signature.CustomEmail) ? data == null ? null : data.Email : signature.CustomEmail;
                    if (!string.IsNullOrEmpty(email))
                    {
                        fields["email"] = string.IsNullOrEmpty(signature.EmailCaption) ? email : signature.EmailCaption + " " + email;
                        templateKeys.Add("email");
                        templateValues.Add(email);
                    }
                }
                // A SignedTime equal to default(DateTime) counts as not set, so no time line and
                // no time tag are added.
                if (signature.ShowSignedTime && data != null && data.SignedTime != default(DateTime))
                {
                    string signTimeStr = null;
                    // A bad custom format throws a FormatException, which is swallowed, leaving
                    // signTimeStr null so the default format is used.
                    if (!string.IsNullOrEmpty(signature.SignedTimeFormat))
                    {
                        try
                        {
                            signTimeStr = data.SignedTime.ToString(signature.SignedTimeFormat);
                        }
                        catch { }
                    }
                    // Also covers a custom format that produced an empty string; DEF_DATE_FMT is
                    // the round-trip "o" format.
                    if (string.IsNullOrEmpty(signTimeStr))
                    {
                        signTimeStr = data.SignedTime.ToString(DEF_DATE_FMT);
                    }
                    fields["time"] = string.IsNullOrEmpty(signature.SignedTimeCaption) ? signTimeStr : signature.SignedTimeCaption + " " + signTimeStr;
                    templateKeys.Add("time");
                    // The raw DateTime, not the formatted string, is stored so templates can apply
                    // their own format, as in {time:yyyy-MM-dd}.
                    templateValues.Add(data.SignedTime);
                }
                if (signature.ShowReason && data != null && !string.IsNullOrEmpty(data.Reason))
                {
                    fields["reason"] = string.IsNullOrEmpty(signature.ReasonCaption) ? data.Reason : signature.ReasonCaption + " " + data.Reason;
                    templateKeys.Add("reason");
                    templateValues.Add(data.Reason);
                }
                if (signature.ShowLocation && data != null && !string.IsNullOrEmpty(data.Location))
                {
                    fields["location"] = string.IsNullOrEmpty(signature.LocationCaption) ? data.Location : signature.LocationCaption + " " + data.Location;
                    templateKeys.Add("location");
                    templateValues.Add(data.Location);
                }
                if (!string.IsNullOrEmpty(signature.CustomLines))
                {
                    // Tags not already known are appended to templateKeys by ResolveTagIndex, and
                    // the loop below pads templateValues with empty strings so every index has an
                    // argument.
                    var tmpl = ConvertTemplateFormat(signature.CustomLines, templateKeys);
                    for (var i = templateValues.Count; i < templateKeys.Count; i++)
                    {
                        templateValues.Add(string.Empty);
                    }
                    // Unlike AdditionalInfo below, a FormatException here is not caught and leaves
                    // this method.
                    fields["custom"] = string.Format(tmpl, templateValues.ToArray());
                }
            }
            // Additional info is expanded even without a signature; then every tag is unknown and
            // formats to an empty string, so "{signedBy}" becomes "{0}" and then "".
            if (data != null && !string.IsNullOrEmpty(data.AdditionalInfo))
            {
                var tmpl = ConvertTemplateFormat(data.AdditionalInfo, templateKeys);
                for (var i = templateValues.Count; i < templateKeys.Count; i++)
                {
                    templateValues.Add(string.Empty);
                }
                // A malformed template, such as a lone brace, shows the text as it was given.
                try
                {
                    fields["other"] = string.Format(tmpl, templateValues.ToArray());
                }
                catch (FormatException)
                {
                    fields["other"] = data.AdditionalInfo;
                }
            }
            // Lines that end up blank or whitespace-only, such as templates whose tags all
            // resolved to empty, are removed before sorting.
            var empties = fields.Where((pair) => string.IsNullOrWhiteSpace(pair.Value)).Select((pair) => pair.Key).ToList();
            foreach (var key in empties)
            {
                fields.Remove(key);
            }
            string text = GetSortedSignatureText(fields, order);
            if (signature != null && signature.InsertLeadingLines)
            {
                // An empty LeadingLines becomes a single space; tags are expanded as above, and
                // any new keys are padded below.
                string leadingLines = ConvertTemplateFormat(string.IsNullOrEmpty(signature.LeadingLines) ? " " : signature.LeadingLines, templateKeys);
                for (var i = templateValues.Count; i < templateKeys.Count; i++)
                {
                    templateValues.Add(string.Empty);
                }
                var strLeadingLine = string.Format(leadingLines, templateValues.ToArray());
                // Leading lines are added after sorting, so they always come first and are never
                // removed as blank.
                text = strLeadingLine + "\n" + text;
            }
            return text;
        }

        /// <summary>
        /// Rewrites named tags {name}, {name,width} and {name:format} into {index}, {index,width}
        /// and {index:format}, keeping the width and format parts. With keys [signedBy, time], "On
        /// {time:yyyy}" becomes "On {1:yyyy}". Text that does not match, such as "{0}", passes
        /// through unchanged, and null or empty input is returned as is.
        /// </summary>
        static string ConvertTemplateFormat(string tmpl, List<string> keys)
        {
            if (string.IsNullOrEmpty(tmpl)) return tmpl;
            // Tag names may use only letters, underscores and hyphens; the width is digits, and
            // the format may not contain braces.
            Regex r = new Regex(@"{([a-zA-Z_-]+)(,([0-9]+))?(:([^{}]+))?}", RegexOptions.IgnoreCase);
            return r.Replace(tmpl, m =>
            {
                Group group = m.Groups[1];
                StringBuilder resultBuilder = new StringBuilder();
                int substringStart = 0;
                // Group 1 has a single capture per match, so only the name is swapped and the
                // braces, width and format around it are copied through.
                foreach (Capture capture in group.Captures.Cast<Capture>())
                {
                    // Offsets are made relative to the match; substringLength is the text between
                    // the last copied position and the start of the capture.
                    int substringEnd = capture.Index + capture.Length - m.Index,
                        substringLength = capture.Index - m.Index - substringStart;
                    resultBuilder.Append(m.Value.Substring(substringStart, substringLength));
                    resultBuilder.Append(ResolveTagIndex(group.Value, keys));
                    substringStart = substringEnd;
                }
                resultBuilder.Append(m.Value.Substring(substringStart));
                return resultBuilder.ToString();
            });
        }

        /// <summary>
        /// Returns the tag's existing index or appends it, changing the shared list so later
        /// templates reuse the same indices. The lookup is case-sensitive even though the regex
        /// ignores case, so {SignedBy} becomes a new key whose value is empty.
        /// </summary>
        static int ResolveTagIndex(string tag, List<string> tags)
        {
            int index = tags.IndexOf(tag);
            if (index > -1) return index;
            index = tags.Count;
            tags.Add(tag);
            return index;
        }

        /// <summary>
        /// Keys listed in order come first, in that order, and a key listed twice is emitted twice;
        /// unlisted or unknown keys in order are skipped, and every remaining field follows in the
        /// dictionary's enumeration order.
        /// </summary>
        static string GetSortedSignatureText(Dictionary<string, string> fields, string[] order)
        {
            var lines = new List<string>();
            var used = new List<string>();
            if (order != null)
            {
                foreach (string key in order)
                {
                    if (fields.ContainsKey(key))
                    {
                        lines.Add(fields[key]);
                        used.Add(key);
                    }
                }
            }
            foreach (string key in fields.Keys)
            {
                if (!used.Contains(key))
                {
                    lines.Add(fields[key]);
                }
            }
            return string.Join("\n", lines);
        }

        /// <summary>
        /// Returns an empty size in Description mode or when the image has no dimensions, and the
        /// natural size when the bounds are below the minimum. Otherwise it fits width and then
        /// height while keeping the aspect ratio and rounding the derived side to a whole number: a
        /// 200x100 image in 100x40 bounds becomes 100x50 and then 80x40.
        /// </summary>
        static SizeF MeasureImage(SignatureRenderingMode mode, float imgWidth, float imgHeight, float boundWidth, float boundHeight, float space)
        {
            if (mode == SignatureRenderingMode.Description || imgWidth <= 0 || imgHeight <= 0) return new Size(0, 0);
            if (!IsValidSize(boundWidth, boundHeight)) return new SizeF(imgWidth, imgHeight);
            // In DescriptionAtRight the horizontal gap is reserved from the width the image may
            // use.
            if (mode == SignatureRenderingMode.DescriptionAtRight) boundWidth -= space;
            float width = imgWidth, height = imgHeight;
            double r = width / height;
            if (width > boundWidth)
            {
                width = boundWidth;
                height = (int)Math.Round(width * (1 / r));
            }
            if (height > boundHeight)
            {
                height = boundHeight;
                width = (int)Math.Round(height * r);
            }
            return new SizeF(width, height);
        }

        const int MIN_W = 6;
        const int MIN_H = 8;
        /// <summary>
        /// Wrap width added to the image width when the bounds are too small to use.
        /// </summary>
        const int DEF_TXT_WIDTH = 500;
        const string DEF_FONT = "Arial";
        const float DEF_FONT_SIZE = 8f;
        const string DEF_DATE_FMT = "o";

        /// <summary>
        /// Gap between image and text: IMG_TXT_SPACE beside the image, IMG_TXT_SPACE_V below it.
        /// </summary>
        const int IMG_TXT_SPACE = 0;
        const int IMG_TXT_SPACE_V = 20;

        /// <summary>
        /// Each setting is taken from options when set, then from the signature, then from the
        /// defaults (Arial, 8, Regular); a null signature FontFamily also falls back to Arial. The
        /// size is in pixels of the Graphics being used, and any size of zero or less becomes 8.
        /// </summary>
        public static Font GetFont(Signature signature, SignatureOptions options)
        {
            var fontName = options == null || options.FontFamily == null ? (signature == null ? DEF_FONT : signature.FontFamily ?? DEF_FONT) : options.FontFamily;
            float fontSize = options == null || options.FontSize == null ? (signature == null ? DEF_FONT_SIZE : signature.FontSize) : options.FontSize.Value;
            System.Drawing.FontStyle fontStyle = ConvertFontStyle(options == null || options.FontStyle == null ? (signature == null ? LibESign.FontStyle.Regular : signature.FontStyle) : options.FontStyle.Value);
            if (fontSize <= 0) fontSize = DEF_FONT_SIZE;
            return new Font(fontName, fontSize, fontStyle, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Copies the Bold, Italic and Underline flags one by one; any other flags are dropped.
        /// </summary>
        private static System.Drawing.FontStyle ConvertFontStyle(LibESign.FontStyle fromStyle)
        {
            System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular;
            if ((fromStyle & LibESign.FontStyle.Bold) == LibESign.FontStyle.Bold)
            {
                fontStyle |= System.Drawing.FontStyle.Bold;
            }
            if ((fromStyle & LibESign.FontStyle.Italic) == LibESign.FontStyle.Italic)
            {
                fontStyle |= System.Drawing.FontStyle.Italic;
            }
            if ((fromStyle & LibESign.FontStyle.Underline) == LibESign.FontStyle.Underline)
            {
                fontStyle |= System.Drawing.FontStyle.Underline;
            }
            return fontStyle;
        }

        /// <summary>
        /// The caller owns and disposes the returned StringFormat. Alignment uses the same options,
        /// then signature, then default priority as the font.
        /// </summary>
        static StringFormat GetStringFormat(Signature signature, SignatureOptions options)
        {
            StringFormat stringFormat = new StringFormat();
            var align = options == null || options.TextAlign == null ? (signature == null ? TextAlign.Left : signature.TextAlign) : options.TextAlign.Value;
            var valign = options == null || options.VerticalAlign == null ? (signature == null ? VerticalAlign.Bottom : signature.VerticalAlign) : options.VerticalAlign.Value;
            bool wrap = true;
            switch (align)
            {
                case TextAlign.Center:
                    stringFormat.Alignment = StringAlignment.Center;
                    break;
                case TextAlign.Right:
                    stringFormat.Alignment = StringAlignment.Far;
                    break;
                // GDI+ has no justify alignment, so Justify is drawn left-aligned with FitBlackBox
                // set.
                case TextAlign.Justify:
                    stringFormat.Alignment = StringAlignment.Near;
                    stringFormat.FormatFlags |= StringFormatFlags.FitBlackBox;
                    break;
                default:
                    stringFormat.Alignment = StringAlignment.Near;
                    break;
            }
            // Bottom, Middle and others map to Far, Center and Near line alignment, aligning the
            // text inside the rectangle it is drawn in.
            switch (valign)
            {
                case VerticalAlign.Bottom:
                    stringFormat.LineAlignment = StringAlignment.Far;
                    break;
                case VerticalAlign.Middle:
                    stringFormat.LineAlignment = StringAlignment.Center;
                    break;
                default:
                    stringFormat.LineAlignment = StringAlignment.Near;
                    break;
            }
            if (!wrap)
            {
                stringFormat.FormatFlags |= StringFormatFlags.NoWrap;
            }
            return stringFormat;
        }

        /// <summary>
        /// Returns an empty size for Graphics mode or empty text; otherwise it measures the wrapped
        /// text and rounds the result up to whole units.
        /// </summary>
        static Size MeasureText(SignatureRenderingMode mode, string text, float boundWidth, float imgWidth, Font font, StringFormat stringFormat, float space, Graphics g = null, float resolution = 72f)
        {
            if (mode == SignatureRenderingMode.Graphics || string.IsNullOrEmpty(text))
            {
                return new Size(0, 0);
            }
            // Bounds narrower than MIN_W wrap at the image width plus 500 instead.
            if (boundWidth < MIN_W)
            {
                boundWidth = imgWidth + DEF_TXT_WIDTH;
            }
            else if (mode == SignatureRenderingMode.DescriptionAtRight)
            {
                // Beside the image the text gets only the remaining width: bounds 300 with an 80
                // wide image give a wrap width of 220.
                float w = Math.Max(imgWidth + (imgWidth > 0 ? space : 0), 0);
                boundWidth -= w;
            }
            SizeF strSize;
            if (g == null)
            {
                using (Bitmap bitmap = new Bitmap(1, 1))
                {
                    bitmap.SetResolution(resolution, resolution);
                    using (Graphics g2 = Graphics.FromImage(bitmap))
                    {
                        strSize = g2.MeasureString(text, font, (int)Math.Round(boundWidth), stringFormat);
                    }
                }
            }
            else
            {
                strSize = g.MeasureString(text, font, (int)Math.Round(boundWidth), stringFormat);
            }
            // Narrow, tall results are capped at three times their width: width 40 and height 200
            // become height 120. A zero width with positive height gives an infinite ratio, so the
            // height becomes 0.
            if (strSize.Width < 50 && strSize.Height / strSize.Width > 3)
            {
                strSize.Height = strSize.Width * 3;
            }
            return new Size((int)Math.Ceiling(strSize.Width), (int)Math.Ceiling(strSize.Height));
        }

        /// <summary>
        /// Measures text with iTextSharp by laying it out in a column boundWidth wide and 1000
        /// units tall on the writer's direct content, with leading equal to fontSize. The height is
        /// lines written times leading, and the width is the filled width the column reports, so
        /// text beyond 1000 units of height is not counted.
        /// </summary>
        static SizeF MeasurePdfText(Signature signature, SignatureOptions options, PdfWriter writer, SignatureRenderingMode mode, string text, float boundWidth, float imgWidth, iTextSharp.text.Font font, float fontSize, StringFormat stringFormat, float space)
        {
            var rect = new iTextSharp.text.Rectangle(0, 0, boundWidth, 1000);
            ColumnText ct = new ColumnText(writer.DirectContent);
            ct.RunDirection = writer.RunDirection;
            ct.SetSimpleColumn(new iTextSharp.text.Phrase(text, font), 0, 0, boundWidth, 1000, fontSize, PdfTextAlign(signature, options));
            ct.Go();
            float calculatedHeight = ct.LinesWritten * ct.Leading;
            float calculatedWidth = ct.FilledWidth;
            return new SizeF(calculatedWidth, calculatedHeight);
        }

        /// <summary>
        /// Maps the text alignment, resolved as in GetStringFormat, to iTextSharp's alignment
        /// constants, with Left as the default.
        /// </summary>
        private static int PdfTextAlign(Signature signature, SignatureOptions options)
        {
            TextAlign align = options == null || options.TextAlign == null ? (signature == null ? TextAlign.Left : signature.TextAlign) : options.TextAlign.Value;
            switch (align)
            {
                case TextAlign.Center:
                    return PdfContentByte.ALIGN_CENTER;
                case TextAlign.Right:
                    return PdfContentByte.ALIGN_RIGHT;
                case TextAlign.Justify:
                    return iTextSharp.text.Element.ALIGN_JUSTIFIED;
                default:
                    return PdfContentByte.ALIGN_LEFT;
            }
        }
    }
}
