/*
 * Internal PDF option selector with three values counting up from zero.
 */
namespace LibPDF
{
	internal enum PdfOptionFlag
	{
		Default		= 0,
		Alternate	= 1,
		Extended	= 2
	}
}
