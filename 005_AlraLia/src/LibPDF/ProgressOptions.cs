/*
 * Native interop types for PDF rendering. The sequential structs must keep the native pixmap and
 * storable field order, PartProgressCallback reports a part out of a total, and the status codes
 * rise with severity.
 */
using System;
using System.Runtime.InteropServices;

namespace LibPDF
{
	internal delegate void PartProgressCallback(int part, int total);

	[StructLayout(LayoutKind.Sequential)]
	public struct fz_pixmap
	{
		public fz_storable storable;
		public int x;
		public int y;
		public int w;
		public int h;
		public int n;
		public int interpolate;
		public int xres;
		public int yres;
		public IntPtr colorspace;
		public IntPtr samples;
		public int free_samples;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct fz_storable
	{
		int refs;
		IntPtr drop;
	}

	internal enum PdfStatusCode
	{
		Ok			= 0,
		Warning		= 1,
		Error		= 2,
		Fatal		= 3
	}
}
