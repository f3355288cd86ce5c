/*
 * Base view model for a signature box on a PDF page. X, Y, Width and Height are kept in document
 * units, and Margin, DisplayWidth and DisplayHeight convert them to screen units scaled by the
 * page zoom. Paging and bounds methods are virtual no-ops for subclasses to override.
 */
using eSign.Core.Signatures;
using System;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace eSign.Components.Vms
{
	public class SignatureVM : ViewModelBase
	{
		private float x;
		private float y;
		private float width;
		private float height;
		private Signature _signature;
		/// <summary>
		/// The setter raises only Width; NotifyWidthChanged also announces DisplayWidth for code
		/// that needs both.
		/// </summary>
		public virtual float Width
		{
			get	{ return width; }
			set
			{
				if (value != width)
				{
					width = value;
					NotifyPropertyChanged("Width");
				}
			}
		}

		public virtual float Height
		{
			get	{ return height; }
			set
			{
				if (value != height)
				{
					height = value;
					NotifyPropertyChanged("Height");
				}
			}
		}

		public virtual float X
		{
			get	{ return x; }
			set
			{
				if (value != x)
				{
					x = value;
					NotifyXChanged();
				}
			}
		}

		public virtual float Y
		{
			get	{ return y; }
			set
			{
				if (value != y)
				{
					y = value;
					NotifyYChanged();
				}
			}
		}

		/// <summary>
		/// No equality check: every assignment clears ImageSource and notifies it, even when the
		/// same signature is set again.
		/// </summary>
		public virtual Signature Signature
		{
			get	{ return _signature; }
			set
			{
				_signature = value;
				// The image drawn for the previous signature is dropped.
				ImageSource = null;
				NotifyPropertyChanged("ImageSource");
			}
		}

		public virtual PdfPageVM Page { get; set; }

		public virtual int PageIndex { get; set; }

		/// <summary>
		/// Only left and top are set, placing the box by its offset from the page origin. With no
		/// page the zoom is 1, and a zoom of 2 doubles both converted offsets.
		/// </summary>
		public virtual Thickness Margin
		{
			get
			{
				double zoom = ((Page == null) ? 1.0 : Page.Zoom);
				return new Thickness(Dpis.Convert(X, Dpis.Document, Dpis.Screen) * zoom, Dpis.Convert(Y, Dpis.Document, Dpis.Screen) * zoom, 0.0, 0.0);
			}
		}

		public virtual double DisplayWidth
		{
			get
			{
				double zoom = ((Page == null) ? 1.0 : Page.Zoom);
				return Dpis.Convert(Width, Dpis.Document, Dpis.Screen) * zoom;
			}
		}

		public virtual double DisplayHeight
		{
			get
			{
				double zoom = ((Page == null) ? 1.0 : Page.Zoom);
				return Dpis.Convert(Height, Dpis.Document, Dpis.Screen) * zoom;
			}
		}

		public virtual ImageSource ImageSource { get; set; }

		public virtual void SetBound(float width, float height)
		{
		}

		public virtual void SetPage(int page, bool ascending = true)
		{
		}

		/// <summary>
		/// The base implementation ignores numberOfPage and returns 0.
		/// </summary>
		public virtual int GetActualPage(int numberOfPage)
		{
			return 0;
		}

		/// <summary>
		/// Margin is derived from X and Y, so it is re-announced alongside them.
		/// </summary>
		protected void NotifyXChanged()
		{
			NotifyPropertyChanged("X");
			NotifyPropertyChanged("Margin");
		}

		protected void NotifyYChanged()
		{
			NotifyPropertyChanged("Y");
			NotifyPropertyChanged("Margin");
		}

		protected void NotifyWidthChanged()
		{
			NotifyPropertyChanged("Width");
			NotifyPropertyChanged("DisplayWidth");
		}

		protected void NotifyHeightChanged()
		{
			NotifyPropertyChanged("Height");
			NotifyPropertyChanged("DisplayHeight");
		}
	}
}
