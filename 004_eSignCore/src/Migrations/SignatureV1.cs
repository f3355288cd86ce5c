/*
 * Holds the layout of a signature appearance, including captions, visibility flags, image, font
 * and alignment, and builds one from an XML file. The constructor sets defaults, and FromFile then
 * overwrites them element by element as it walks the root's children, ignoring unknown element
 * names. Image size is computed lazily. Assigning a new Image zeroes the stored width and height,
 * and the getters then derive them from the pixel size through Dpis.Convert until a positive value
 * is set. FromFile returns null on an IOException and otherwise returns the signature built so
 * far, even when parsing stops partway.
 */
using System;
using System.Drawing;
using System.IO;
using eSign.Core.Signatures;
using FontStyle = eSign.Core.Signatures.FontStyle;

namespace eSign.Core.Migrations
{
    internal class SignatureV1
    {
        /// <summary>
        /// Backing fields for the image metrics; a value of zero or below means not yet set or
        /// computed.
        /// </summary>
        private Image img;
        private int dpi;
        private float imgWidth;
        private float imgHeight;

        /// <summary>
        /// These defaults survive only for elements FromFile does not find; SignedTimeFormat "o" is
        /// the .NET round-trip date/time format string.
        /// </summary>
        public SignatureV1()
        {
            ShowSignedBy = true;
            SignedByCaption = "Ký bởi";
            ShowOrganization = true;
            ShowEmail = true;
            ShowSignedTime = true;
            SignedTimeFormat = "o";
            SignedTimeCaption = "Giờ ký: ";
            RenderingMode = SignatureRenderingMode.DescriptionAtRight;
            Image = null;
            Location = null;
            LocationCaption = "Địa điểm: ";
            ShowLocation = false;
            Reason = null;
            ReasonCaption = "Lý do: ";
            ShowReason = false;
            CustomLines = null;
            WrapText = true;
            VerticalAlign = VerticalAlign.Bottom;
        }

        public string Id { get; set; }
        public string Label { get; set; }

        public bool ShowSignedBy { get; set; }
        public string SignedByCaption { get; set; }

        public bool ShowOrganization { get; set; }
        public string OrganizationCaption { get; set; }
        public string CustomOrganization { get; set; }

        public bool ShowEmail { get; set; }
        public string EmailCaption { get; set; }
        public string CustomEmail { get; set; }

        public bool ShowSignedTime { get; set; }
        public string SignedTimeFormat { get; set; }
        public string SignedTimeCaption { get; set; }

        public SignatureRenderingMode RenderingMode { get; set; }

        public Image Image
        {
            get
            {
                return img;
            }
            set
            {
                // Only a different Image resets the cached size, so reassigning the same instance
                // keeps an explicitly set width or height; a new image makes the size getters
                // recompute.
                if (img != value)
                {
                    img = value;
                    imgWidth = 0;
                    imgHeight = 0;
                }
            }
        }

        public int ImageDpi
        {
            get
            {
                // Non-positive values, including the unset 0, are replaced with 300 and stored on
                // first read.
                if (dpi <= 0)
                {
                    dpi = 300;
                }
                return dpi;
            }
            set { dpi = value; }
        }

        public float ImageWidth
        {
            get
            {
                // Derived once from the pixel width converted from screen to document resolution,
                // then cached. An explicit positive value wins, and setting 0 or a negative value
                // re-enables the derivation; with no Image the stored value is returned unchanged.
                if (imgWidth <= 0 && Image != null)
                {
                    imgWidth = Dpis.Convert(Image.Width, Dpis.Screen, Dpis.Document);
                }
                return imgWidth;
            }
            set { imgWidth = value; }
        }

        public float ImageHeight
        {
            get
            {
                // Same lazy rule as ImageWidth, applied to the pixel height.
                if (imgHeight <= 0 && Image != null)
                {
                    imgHeight = Dpis.Convert(Image.Height, Dpis.Screen, Dpis.Document);
                }
                return imgHeight;
            }
            set { imgHeight = value; }
        }

        public string Location { get; set; }
        public string LocationCaption { get; set; }
        public bool ShowLocation { get; set; }

        public string Reason { get; set; }
        public string ReasonCaption { get; set; }
        public bool ShowReason { get; set; }

        public bool InsertLeadingLines { get; set; }
        public string LeadingLines { get; set; }

        public string CustomLines { get; set; }

        public string FontFamily { get; set; }
        public float FontSize { get; set; }
        public int TextColor { get; set; }
        public FontStyle FontStyle { get; set; }
        public TextAlign TextAlign { get; set; }
        public VerticalAlign VerticalAlign { get; set; }
        public bool WrapText { get; set; }

        public static SignatureV1 FromFile(string filename)
        {
            SignatureV1 s = new SignatureV1();
            // Id comes from the file name alone, e.g. a path ending in "abc.xml" gives "abc", and
            // it is set even if loading then fails.
            s.Id = Path.GetFileNameWithoutExtension(filename);
            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(filename);

                // Walks only the direct children of the root; names are lowercased first, so "IMG"
                // and "img" both match, and unknown names fall through the switch.
                foreach (var item in doc.DocumentElement.ChildNodes)
                {
                    // A non-element child, such as a comment or text node, makes this cast throw;
                    // the general catch below then returns the signature as filled so far.
                    System.Xml.XmlElement el = (System.Xml.XmlElement)item;
                    switch (el.Name.ToLower())
                    {
                        case "label":
                            s.Label = el.GetAttribute("value");
                            break;
                        case "img":
                            // The image is assigned before width and height because assigning a
                            // new image zeroes both. Explicit attributes then override the size,
                            // and when they are absent or unparsable the size is derived from the
                            // pixels on first read.
                            Image im = Imaging.ConvertBase64ToImage(el.GetAttribute("src"));
                            if (im != null)
                            {
                                s.Image = im;
                            }
                            if (Helper.TryParseDataFloat(el.GetAttribute("width"), out float w))
                            {
                                s.ImageWidth = w;
                            }
                            if (Helper.TryParseDataFloat(el.GetAttribute("height"), out float h))
                            {
                                s.ImageHeight = h;
                            }
                            if (int.TryParse(el.GetAttribute("dpi"), out int d))
                            {
                                s.ImageDpi = d;
                            }
                            break;
                        case "valign":
                            try
                            {
                                // Parses the element's text case-insensitively; a missing text
                                // child or an unknown name throws and is swallowed, keeping the
                                // Bottom default.
                                s.VerticalAlign = (VerticalAlign)Enum.Parse(typeof(VerticalAlign), el.FirstChild.Value, true);
                            }
                            catch { }
                            break;
                        case "loc":
                            // GetAttribute yields an empty string for a missing attribute, so
                            // visibility is on unless the value is exactly lowercase "false".
                            // Likewise a missing caption replaces the constructor's caption with
                            // an empty string.
                            s.ShowLocation = el.GetAttribute("visible") != "false";
                            s.LocationCaption = el.GetAttribute("caption");
                            if (el.FirstChild != null)
                            {
                                s.Location = el.FirstChild.Value;
                            }
                            break;
                        case "reason":
                            s.ShowReason = el.GetAttribute("visible") != "false";
                            s.ReasonCaption = el.GetAttribute("caption");
                            if (el.FirstChild != null)
                            {
                                s.Reason = el.FirstChild.Value;
                            }
                            break;
                        case "renmode":
                            string renderMode = el.GetAttribute("value");
                            try
                            {
                                // Expects the enum's integer value; non-numeric text falls back to
                                // DescriptionAtRight.
                                s.RenderingMode = (SignatureRenderingMode)int.Parse(renderMode);
                            }
                            catch
                            {
                                s.RenderingMode = SignatureRenderingMode.DescriptionAtRight;
                            }
                            break;
                        case "owner":
                            s.SignedByCaption = el.GetAttribute("caption");
                            s.ShowSignedBy = el.GetAttribute("visible") != "false";
                            break;
                        case "org":
                            s.OrganizationCaption = el.GetAttribute("caption");
                            s.ShowOrganization = el.GetAttribute("visible") != "false";
                            s.CustomOrganization = el.GetAttribute("value");
                            break;
                        case "email":
                            s.EmailCaption = el.GetAttribute("caption");
                            s.ShowEmail = el.GetAttribute("visible") != "false";
                            s.CustomEmail = el.GetAttribute("value");
                            break;
                        case "time":
                            s.SignedTimeCaption = el.GetAttribute("caption");
                            s.ShowSignedTime = el.GetAttribute("visible") != "false";
                            s.SignedTimeFormat = el.GetAttribute("format");
                            break;
                        case "leading":
                            s.LeadingLines = el.GetAttribute("value");
                            // Unlike the other flags, leading lines are inserted only when visible
                            // equals "true" in any letter case, so a missing attribute means off.
                            s.InsertLeadingLines = string.Compare(el.GetAttribute("visible"), "true", true) == 0;
                            break;
                        case "custom":
                            s.CustomLines = el.GetAttribute("value");
                            break;
                        case "font":
                            // Family changes only when the attribute exists. Size, style and color
                            // change only when their text parses or, for color, is non-empty.
                            // Style parsing is case-sensitive and also accepts a number.
                            if (el.HasAttribute("family"))
                            {
                                s.FontFamily = el.GetAttribute("family");
                            }
                            if (Helper.TryParseDataFloat(el.GetAttribute("size"), out float size))
                            {
                                s.FontSize = size;
                            }
                            if (Enum.TryParse(el.GetAttribute("style"), out FontStyle style))
                            {
                                s.FontStyle = style;
                            }
                            string color = el.GetAttribute("color");
                            if (!string.IsNullOrEmpty(color))
                            {
                                // ColorFromCode turns the color code into the int stored in
                                // TextColor.
                                s.TextColor = Signatures.Helpers.ColorFromCode(color);
                            }
                            break;
                    }
                }
            }
            catch (System.IO.IOException)
            {
                // A file that is missing or cannot be read raises an IOException
                // (FileNotFoundException derives from it) and gives null. Any other failure, such
                // as malformed XML, falls to the general catch.
                return null;
            }
            catch { }

            // Reached after success or after a non-IO failure, so callers get an object, possibly
            // holding only defaults, whenever no IOException occurred.
            return s;
        }
    }
}
