/*
 * Six floats of an affine 2D matrix in sequential layout; field order must match the native
 * struct.
 */
using System.Runtime.InteropServices;

namespace LibPDF
{
	[StructLayout(LayoutKind.Sequential)]
	internal struct FzMatrix
	{
		public float ScaleX;
		public float ShearY;
		public float ShearX;
		public float ScaleY;
		public float TranslateX;
		public float TranslateY;
	}
}
