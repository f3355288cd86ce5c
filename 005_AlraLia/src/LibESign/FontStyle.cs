/*
 * Bit flags for text style; Bold plus Italic combine to 3, and Regular has no bits set.
 */
using System;

namespace LibESign
{
	[Flags]
	public enum FontStyle
	{
		Regular = 0,
		Bold = 0x1,
		Italic = 0x2,
		Underline = 0x4
	}
}
