/*
 * Shared numeric settings for a Deflate (zlib) codec: the method number 8, the three block types,
 * a 32 KB window with its index mask, and match lengths from 3 to 258. It also holds three
 * ten-entry integer tables and two mutable ten-entry arrays.
 */
using System;

namespace LibPDF
{
	/// <summary>
	/// 包含Zlib中一些需要用到的常量
	/// </summary>
	internal class DeflateConstants
	{
		internal const bool AllowZeroCopy=false;
		internal const int DeflateMethod=8;
		internal const int StaticBlock=1;
		internal const int DynamicBlock=2;
		internal const int StoredBlock=0;
		internal const int LiteralCodeLimit=2;
		internal const int MaxBits=15;
		/// <summary>
		/// WindowSize minus one, so ANDing a position with it wraps the index into the 32768-byte
		/// window.
		/// </summary>
		internal const int WindowMask=32767;
		internal const int DistanceCodeBits=5;
		internal const int WindowSize=32768;
		internal const int MaxStoredLength=32506;
		internal const int MaxMatchLength=258;
		internal const int MaxDistanceBits=15;
		/// <summary>
		/// Equals MaxMatchLength + MinMatchLength + 1 (258 + 3 + 1).
		/// </summary>
		internal const int MinLookahead=262;
		internal const int MinMatchLength=3;
		internal const int HashSize=65536;
		internal const int DistanceCodeCount=32;
		internal const int SingleFlag=1;
		internal const int NoFlag=0;
		internal const int WindowMaxIndex=32767;
		internal const int WindowLimit=32768;
		/// <summary>
		/// Static and writable, so every user of the class shares these ten slots, which start at
		/// zero.
		/// </summary>
		internal static int[] BitLengthCounts=new int[10];
		internal static int[] CodeLengths=new int[10];
		/// <summary>
		/// Evaluates to 65531.
		/// </summary>
		internal static int MaxStoredSize=Math.Min(65535,65531);
		/// <summary>
		/// The three tables each hold ten entries and reuse DistanceCodeCount and MaxMatchLength,
		/// so changing those constants changes these values too.
		/// </summary>
		internal static int[] LengthBaseSizes={
													 0,
													 4,
													 8,
													 DistanceCodeCount,
													 16,
													 DistanceCodeCount,
													 128,
													 256,
													 1024,
													 4096,
												 };
		internal static int[] TreeInitialSizes={
													 0,
													 4,
													 5,
													 6,
													 4,
													 16,
													 16,
													 DistanceCodeCount,
													 128,
													 MaxMatchLength,
												 };
		internal static int[] TreeMaxSizes={
													 0,
													 8,
													 16,
													 DistanceCodeCount,
													 16,
													 DistanceCodeCount,
													 128,
													 128,
													 MaxMatchLength,
													 MaxMatchLength,
												 };

	}
}
