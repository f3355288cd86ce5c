/*
 * Loads a PDF from a file path or a byte array through PdfReader and keeps only its page count,
 * forwarding the reader's progress callbacks to its own ProgressEvent. The Pages property turns
 * the user-facing PageRange text into zero-based page indices, or all pages if no range is set.
 * PageComparer orders PageEntry objects by their offset.
 */
using System;

using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Collections;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace LibPDF
{
	internal class PageComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			PageEntry x1 = x as PageEntry;
			PageEntry y1 = y as PageEntry;
			// Sorts ascending by offset; both arguments must be PageEntry instances.
			return x1.offset.CompareTo(y1.offset);
		}
	}
	internal class PdfDocument
	{
		internal event ProgressHandler ProgressEvent;
		internal string FilePath;
		internal string PageRange;
		internal int PageCount;

		internal PdfDocument()
		{
			// A no-op default means ProgressEvent is never null when PDFSplit_ProgressEvent
			// invokes it.
			ProgressEvent = new ProgressHandler(IgnoreProgress);
		}

		internal int[] Pages
		{
			get
			{
				ArrayList pageNumbers = new ArrayList();
				// Empty range with PageCount 3 yields 0, 1, 2.
				if (PageRange == null || PageRange.Length == 0)// no page range means all pages
				{
					for (int i = 0; i < PageCount; i++)
					{
						pageNumbers.Add(i);
					}
				}
				else
				{
					// Example: "1-3, 7" yields indices 0, 1, 2, 6.
					string[] pages = PageRange.Split(new char[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string p in pages)
					{
						if (Regex.IsMatch(p, @"\d+-\d+"))
						{
							int start = int.Parse(p.Split('-')[0]);
							int end = int.Parse(p.Split('-')[1]);

							if (start > end)
							{
								// A reversed range such as "5-2" abandons all entries and returns
								// this one-element array.
								return new int[1];
							}
							for (; start <= end; start++)
							{
								// Stored numbers are one less than the typed page numbers.
								pageNumbers.Add(start - 1);
							}
						}
						else
						{
							pageNumbers.Add(int.Parse(p) - 1);
						}
					}
				}
				return pageNumbers.ToArray(typeof(int)) as int[];
			}
		}

		private void IgnoreProgress(int iCurPage, int iTotalPage)
		{
		}

		private void PDFSplit_ProgressEvent(int iCurPage, int iTotalPage)
		{
			ProgressEvent(iCurPage, iTotalPage);
		}

		internal void LoadFromFile(string filePath)
		{
			this.FilePath = filePath;
			System.IO.Stream fs = File.OpenRead(filePath);
			PdfReader pdf = new PdfReader(fs);
			pdf.ProgressEvent += new ProgressHandler(PDFSplit_ProgressEvent);
			pdf.InitPDF();
			PageCount = pdf.PageCount;
			// PageCount is read before the stream is closed.
			fs.Close();
		}

		internal void LoadFromBytes(byte[] content)
		{
			System.IO.Stream fs = new MemoryStream(content);
			PdfReader pdf = new PdfReader(fs);
			pdf.ProgressEvent += new ProgressHandler(PDFSplit_ProgressEvent);
			pdf.InitPDF();
			PageCount = pdf.PageCount;
			fs.Close();
		}
	}
}
