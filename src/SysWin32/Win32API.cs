/*
 * Declares Win32 GDI, kernel32 and user32 functions for platform invoke, with the structs and
 * constants they take, and adds three managed helpers that turn System.Drawing colors, rectangles
 * and sizes into native forms before calling them. The helpers need a device context handle from
 * the caller; opening and releasing it happens outside these methods.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices; 

namespace SysWin32 {
	public class Win32API
		{
			/// <summary>
			/// Fixed-point number with an integer part in Value and a fraction in 1/65536 steps in
			/// fract; fract must stay first, since the struct's sequential layout is its native
			/// layout.
			/// </summary>
			public struct FIXED
			{
				public ushort fract;
				public short Value;
			}

			public struct GLYPHMETRICS
			{
				public uint gmBlackBoxX;
				public uint gmBlackBoxY;
				public POINTAPI gmptGlyphOrigin;
				public short gmCellIncX;
				public short gmCellIncY;
			}

			/// <summary>
			/// Transform matrix for GetGlyphOutline; for identity, eM11.Value and eM22.Value are 1
			/// and all other fields are zero.
			/// </summary>
			public struct MAT2
			{
				public FIXED eM11;
				public FIXED eM12;
				public FIXED eM21;
				public FIXED eM22;
			}

			public struct POINTAPI
			{
				public int x;
				public int y;
			}

			public struct RECT
			{
				public int left;
				public int top;
				public int right;
				public int bottom;
			}

			public struct SIZE
			{
				public Int32 cx;
				public Int32 cy;
			}

			/// <summary>
			/// Values for the glyphFormat argument of GetGlyphOutline.
			/// </summary>
			public const int GGO_METRICS = 0;
			public const int GGO_BITMAP = 1;
			public const int GGO_NATIVE = 2;
			public const int TT_POLYGON_TYPE = 24;
			public const int TT_PRIM_LINE = 1;
			public const int TT_PRIM_QSPLINE = 2;

			/// <summary>
			/// Bit flags for the options argument of ExtTextOut; they may be combined with bitwise
			/// OR.
			/// </summary>
			public const Int32 ETO_OPAQUE = 0x0002;
			public const Int32 ETO_CLIPPED = 0x0004;
			public const Int32 ETO_GLYPH_INDEX = 0x0010;
			public const Int32 ETO_RTLREADING = 0x0080;
			public const Int32 ETO_NUMERICSLOCAL = 0x0400;
			public const Int32 ETO_NUMERICSLATIN = 0x0800;
			public const Int32 ETO_IGNORELANGUAGE = 0x1000;
			public const Int32 ETO_PDY = 0x2000;

			/// <summary>
			/// Modes for SetBkMode; TRANSPARENT leaves the background behind drawn text unpainted.
			/// </summary>
			public const Int32 TRANSPARENT = 1;
			public const Int32 OPAQUE = 2;
			/// <summary>
			/// Resource types in the "#number" string form that FindResource accepts for integer
			/// identifiers.
			/// </summary>
			public const string RT_CURSOR = "#1";
			public const string RT_BITMAP = "#2";
			public const string RT_ICON = "#3";
			public const string RT_MENU = "#4";
			public const string RT_DIALOG = "#5";
			public const string RT_STRING = "#6";
			public const string RT_FONTDIR = "#7";
			public const string RT_FONT = "#8";
			public const string RT_ACCELERATOR = "#9";
			public const string RT_RCDATA = "#10";
			public const string RT_MESSAGETABLE = "#11";
			public const string RT_GROUP_CURSOR = "#12";
			public const string RT_GROUP_ICON = "#14";
			public const string RT_VERSION = "#16";
			public const string RT_DLGINCLUDE = "#17";
			public const string RT_PLUGPLAY = "#19";
			public const string RT_VXD = "#20";
			public const string RT_ANICURSOR = "#21";
			public const string RT_ANIICON = "#22";
			public const string RT_HTML = "#23";

			/// <summary>
			/// Values for the imageType argument of LoadImage.
			/// </summary>
			public const int IMAGE_BITMAP = 0;
			public const int IMAGE_ICON = 1;
			public const int IMAGE_CURSOR = 2;
			public const int IMAGE_ENHMETAFILE = 3;


			[DllImport("kernel32.dll", CharSet=CharSet.Auto ) ]
			public extern static Int64 GetLastError ();

			[DllImport("gdi32.dll", CharSet=CharSet.Auto ) ]
			public extern static UInt32 GetGlyphOutline ( IntPtr hdc,		// handle to DC
				uint charToQuery,	// character to query
				uint glyphFormat,	// see GGO_ defines
				out GLYPHMETRICS lpgm,	// receives the glyph's metrics
				UInt32 bufferSize,			// send 0 if not needed
				IntPtr lpBuffer,	// send NULL if not needed
				ref MAT2 lpmat2 );	// has to be identity matrix

			[DllImport("gdi32.dll", CharSet=CharSet.Auto ) ]
			public extern static bool DeleteObject ( IntPtr hObject ); // handle to the graphics object being deleted

			[DllImport("gdi32.dll") ]
			public extern static Int32 SetBkMode ( IntPtr hdc, Int32 mode );

			[DllImport("gdi32.dll") ]
			public extern static Int32 SelectObject ( IntPtr hdc, IntPtr hgdiObj );

			[DllImport("gdi32.dll") ]
			public extern static Int32 SetTextColor ( IntPtr hdc, Int32 color );

			/// <summary>
			/// Unicode marshaling makes len a count of UTF-16 code units, so string.Length fits it
			/// directly.
			/// </summary>
			[DllImport("gdi32.dll", CharSet=CharSet.Unicode ) ]
			public extern static Int32 GetTextExtentPoint32 ( IntPtr hdc, String str, Int32 len, ref SIZE size );

			[DllImport("gdi32.dll", CharSet=CharSet.Unicode ) ]
			public extern static Int32 ExtTextOut ( IntPtr hdc, Int32 x, Int32 y, Int32 options, ref RECT clip, String str, Int32 len, IntPtr spacings );

			[DllImport("kernel32.dll", CharSet=CharSet.Auto ) ]
			public extern static  IntPtr LoadLibrary ( String fileName );

			[DllImport("kernel32.dll", CharSet=CharSet.Auto ) ]
			public extern static  bool FreeLibrary ( IntPtr instHandle );

			[DllImport("kernel32.dll", CharSet=CharSet.Auto ) ]
			public extern static  IntPtr FindResource ( IntPtr instHandle, String resName, String resType );

			[DllImport("user32.dll", CharSet=CharSet.Auto ) ]
			public extern static  IntPtr LoadIcon ( 	IntPtr instHandle, // handle to the application instance
				String iconName);  // name of the icon resource to load 

			[DllImport("user32.dll", CharSet=CharSet.Auto ) ]
			public extern static  IntPtr LoadImage ( IntPtr instHandle, // handle to the instance that contains the image
				String imageName, // name or identifier of image
				UInt32 imageType, // type of image
				Int32 desiredWidth, // desired width 
				Int32 desiredHeight, // desired height 
				UInt32 options);  // load options

			/// <summary>
			/// Packs the color as a COLORREF, 0x00BBGGRR, dropping alpha; for example R=255, G=128,
			/// B=0 gives 0x0080FF.
			/// </summary>
			public static void SetTextColor ( IntPtr hdc, Color color ) {
				int c = (color.B & 255) << 16 | (color.G & 255) << 8 | color.R;
				SetTextColor ( hdc, c );	
			}

			/// <summary>
			/// size starts at zero and the call's return value is not checked, so a failed
			/// measurement returns whatever the call left in size.
			/// </summary>
			public static System.Drawing.Size GetTextExtent ( IntPtr hdc, String str ) {
				SIZE size;
				size.cx = 0;
				size.cy = 0;

				GetTextExtentPoint32 ( hdc, str, str.Length, ref size );
				return new System.Drawing.Size ( size.cx, size.cy );
			}

			/// <summary>
			/// Rectangle.Right and Bottom are Left+Width and Top+Height, the exclusive edges RECT
			/// also uses, so they copy across unchanged.
			/// </summary>
			public static void ExtTextOut  ( IntPtr hdc, int x, int y, Rectangle clip, string str ) {
				RECT rect;
				rect.top = clip.Top;
				rect.left = clip.Left;
				rect.bottom = clip.Bottom;
				rect.right = clip.Right;
				// ETO_CLIPPED clips the text to rect; IntPtr.Zero for spacings leaves character
				// advances at the font's defaults.
				ExtTextOut ( hdc, x, y, ETO_CLIPPED, ref rect, str, str.Length, IntPtr.Zero );
			}
	}
}
