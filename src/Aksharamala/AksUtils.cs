/*
 * Declares P/Invoke entry points into akssutil.dll for keymap transliteration, font selection and
 * creation, glyph and text bitmap rendering, keymap name and ID lookup, a license check and
 * alternates lookup. Functions that return text write it into a caller-supplied StringBuilder.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Aksharamala
{
    /// Declaration of external functions for akssutil.dll
	public class AksUtils
	{
		/// <summary>
		/// strOut receives the result; unlike the other W functions, no buffer size is passed with
		/// it.
		/// </summary>
		[DllImport("akssutil.dll", CharSet = CharSet.Unicode)]
		public static extern bool AksTranslitExW(string strKMap, string strIn, StringBuilder strOut);

		/// <summary>
		/// Without a CharSet setting, szFontName and szScript are marshalled as ANSI strings,
		/// unlike the Unicode-marked declarations around them.
		/// </summary>
		[DllImport("akssutil.dll")]
		public static extern IntPtr AksSelectFont(IntPtr hdc, string szFontName, int nFontSize);
		
		[DllImport("akssutil.dll")]
		public static extern IntPtr AksCreateFont(IntPtr hdc, string szScript, string szFontName, int nFontSize);
				
		[DllImport("akssutil.dll")]
		public static extern Int16 AksGlyphIndex(IntPtr hDC, uint ch);
				
		[DllImport("akssutil.dll")]
		public static extern IntPtr AksGlyphBitmap(IntPtr hDCWnd, IntPtr hFont, uint ch);

		[DllImport("akssutil.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr AksTextBitmap(IntPtr hDCWnd, IntPtr hFont, string sz, int nCount, int nWidth, int nHeight);

		[DllImport("akssutil.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr AksGetKMapNameW(uint uiKMapID, StringBuilder sz, int nSize);

		[DllImport("akssutil.dll", CharSet = CharSet.Unicode)]
		public static extern bool AksGetKMapStringIDW(uint uiKMapID, StringBuilder szID, int nSize);
				
		[DllImport("akssutil.dll")]
		public static extern bool AksIsActivatedLicense();

		[DllImport("akssutil.dll", CharSet = CharSet.Unicode)]
		public static extern int AksGetAlternatesW(string szKMapID, string sz, StringBuilder szAlternates, int nSize);
	}
}
