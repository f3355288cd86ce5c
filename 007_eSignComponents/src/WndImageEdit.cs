/*
 * A dialog for resizing a signature image and choosing its DPI, which edits the Signature object
 * directly. Sizes are stored on the signature in Dpis.Document units. The Edit properties show
 * them in the unit picked from ImageSizeUnitSource, and the Prev properties convert them to
 * Dpis.Screen for the preview. Width and height edits keep the image's aspect ratio, and each
 * change announces all three views of that dimension. The window is its own DataContext, and OK or
 * Cancel sets DialogResult for the caller.
 */
using eSign.Core.Signatures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace eSign.Components {
    /// <summary>
    /// Interaction logic for WndImageEdit.xaml
    /// </summary>
    public partial class WndImageEdit :Window, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The signature is modified in place, so Cancel does not undo edits made while the window
        /// was open.
        /// </summary>
        Signature _signature;
        public WndImageEdit(Signature signature)
        {
            _signature = signature;
            // Choices for the DPI list. The Dpi property shows 300 when no positive value is
            // stored.
            DpiSource = new List<int>() {
                 300,200,102,96,72
            };
            ImageSizeUnitSource = new List<ImageSizeUnitVM>() {
                new ImageSizeUnitVM(){Value=ImageSizeunit.Pixel,Title="Pixel"},
                new ImageSizeUnitVM(){Value=ImageSizeunit.Point,Title="Point"},
                new ImageSizeUnitVM(){Value=ImageSizeunit.Millimeter,Title="mm"},
                new ImageSizeUnitVM(){Value=ImageSizeunit.Centimeter,Title="cm"},
                new ImageSizeUnitVM(){Value=ImageSizeunit.Inch,Title="in"}
            };
            // DataContext is set before InitializeComponent so the XAML bindings find this window
            // and its filled lists from the start.
            this.DataContext = this;
            InitializeComponent();
        }


        ImageSource _imgSrc;
        public ImageSource ImageSource {
            get {
                // The image is converted once and kept, so later changes to the signature's Image
                // are not picked up.
                if (_imgSrc == null) {
                    _imgSrc = Imaging.ImageToImageSource(_signature.Image);
                }
                return _imgSrc;
            }
        }
        public float EditWidth {
            get {
                float unit = UnitPerInch(SizeUnit);
                return Dpis.Convert(_signature.ImageWidth, Dpis.Document, unit);
            }
            set {
                float unit = UnitPerInch(SizeUnit);
                // The typed value is converted from the chosen unit to document units, and the
                // height follows the current ratio. Example: a 200 by 100 image set to width 300
                // gets height 300 * (100 / 200) = 150.
                float wdValue = Dpis.Convert(value, unit, Dpis.Document);
                float htValue = wdValue * (_signature.ImageHeight / _signature.ImageWidth);
                _signature.ImageWidth = wdValue;
                _signature.ImageHeight = htValue;
                NotifyImgWidthChanged();
                NotifyImgHeightChanged();
            }
        }
        public float EditHeight {
            get {
                float unit = UnitPerInch(SizeUnit);
                return Dpis.Convert(_signature.ImageHeight, Dpis.Document, unit);
            }
            set {
                float unit = UnitPerInch(SizeUnit);
                float htValue = Dpis.Convert(value, unit, Dpis.Document);
                // The same ratio rule applies from the other side: height 50 on a 200 by 100 image
                // gives width 100.
                float wdValue = htValue * (_signature.ImageWidth / _signature.ImageHeight);
                _signature.ImageWidth = wdValue;
                _signature.ImageHeight = htValue;
                NotifyImgWidthChanged();
                NotifyImgHeightChanged();
            }
        }
        public float ImageWidth {
            get { return _signature.ImageWidth; }
        }
        public float ImageHeight {
            get { return _signature.ImageHeight; }
        }

        public double PrevImgWidth {
            get {
                return Dpis.Convert(_signature.ImageWidth, Dpis.Document, Dpis.Screen);
            }
        }
        public double PrevImgHeight {
            get {
                return Dpis.Convert(_signature.ImageHeight, Dpis.Document, Dpis.Screen);
            }
        }
        public int Dpi {
            get {
                // A zero or negative stored DPI is shown as 300 without being written back.
                return _signature.ImageDpi <= 0 ? 300 : _signature.ImageDpi;
            }
            set {
                _signature.ImageDpi = value;
                NotifyPropertyChanged("Dpi");
            }
        }
        public ImageSizeunit SizeUnit { get; set; }
        public List<int> DpiSource { get; set; }
        public List<ImageSizeUnitVM> ImageSizeUnitSource { get; set; }
        public ImageSizeUnitVM SelectedImageSizeUnit {
            get {
                // Returns null when SizeUnit matches no entry in the list.
                return ImageSizeUnitSource.Where(i => i.Value == SizeUnit).FirstOrDefault();
            }
            set {
                float oldUnit = UnitPerInch(SizeUnit);
                float unit = UnitPerInch(value.Value);
                SizeUnit = value.Value;
                // Writing EditWidth round-trips the current width through the new unit. This
                // recomputes the height from the ratio and raises notifications, so every Edit
                // value redraws in the new unit.
                EditWidth = Dpis.Convert(_signature.ImageWidth, Dpis.Document, unit);
            }
        }
        /// <summary>
        /// Maps a unit to its per-inch count, where Pixel uses the screen value and Point the
        /// document value. Any other value falls back to inches.
        /// </summary>
        private float UnitPerInch(ImageSizeunit unit) {
            switch (unit) {
                case ImageSizeunit.Centimeter:
                    return Core.Signatures.Dpis.Cm;
                case ImageSizeunit.Inch:
                    return Core.Signatures.Dpis.Inch;
                case ImageSizeunit.Millimeter:
                    return Core.Signatures.Dpis.Mm;
                case ImageSizeunit.Pixel:
                    return Core.Signatures.Dpis.Screen;
                case ImageSizeunit.Point:
                    return Core.Signatures.Dpis.Document;
            }
            return Core.Signatures.Dpis.Inch;
        }

        /// <summary>
        /// Each dimension has three bound forms, so all three are announced together.
        /// </summary>
        private void NotifyImgWidthChanged() {
            NotifyPropertyChanged("ImageWidth");
            NotifyPropertyChanged("EditWidth");
            NotifyPropertyChanged("PrevImgWidth");
        }
        private void NotifyImgHeightChanged() {
            NotifyPropertyChanged("ImageHeight");
            NotifyPropertyChanged("EditHeight");
            NotifyPropertyChanged("PrevImgHeight");
        }
        private void NotifyPropertyChanged(string propName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
        private void btnOk_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
            this.Close();
        }

        private void btn100_Click(object sender, RoutedEventArgs e) {
            // Restores the image's natural size: its pixel dimensions are read at screen DPI,
            // converted to document units, and the DPI is set to 96.
            _signature.ImageWidth = Dpis.Convert(_signature.Image.Width, Dpis.Screen, Dpis.Document);
            _signature.ImageHeight = Dpis.Convert(_signature.Image.Height, Dpis.Screen, Dpis.Document);
            this.Dpi = 96;
            NotifyImgWidthChanged();
            NotifyImgHeightChanged();
        }
    }

    /// <summary>
    /// Pairs a size unit with the short label shown in the unit picker.
    /// </summary>
    public class ImageSizeUnitVM {
        public ImageSizeunit Value { get; set; }
        public string Title { get; set; }
    }
}
