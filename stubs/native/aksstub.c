/*
 * Stand-in for the native engine library (akssutil.dll) and for the parts of Windows' kernel32,
 * user32 and gdi32 that the keymap editor calls; App.config maps those DLL names to this library.
 * Under Mono an HBITMAP or HICON is a libgdiplus GpBitmap and an HDC a GpGraphics, so pictures are
 * drawn with libgdiplus; glyph indices come from fontconfig and FreeType.
 * The transliteration engine and the host program whose icons the export dialog lists are not
 * rebuilt: AksTranslitExW copies its input, and the host gives blank icons 3000 and 3001.
 * The licence check always answers "not activated".
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <fontconfig/fontconfig.h>
#include <ft2build.h>
#include FT_FREETYPE_H

typedef uint16_t WCHAR;
typedef struct { float X, Y, Width, Height; } RectF;

/* libgdiplus's flat API */
extern int GdipCreateFontFamilyFromName(const WCHAR *name, void *collection, void **family);
extern int GdipCreateFont(void *family, float emSize, int style, int unit, void **font);
extern int GdipDeleteFont(void *font);
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
extern int GdipGetImageGraphicsContext(void *image, void **graphics);
extern int GdipGraphicsClear(void *graphics, uint32_t color);
extern int GdipCreateSolidFill(uint32_t color, void **brush);
extern int GdipCreateStringFormat(int attributes, int language, void **format);
extern int GdipSetStringFormatAlign(void *format, int align);
extern int GdipSetStringFormatLineAlign(void *format, int align);
extern int GdipDrawString(void *graphics, const WCHAR *str, int length, void *font, const RectF *rect, void *format, void *brush);
extern int GdipDeleteStringFormat(void *format);
extern int GdipDeleteBrush(void *brush);
extern int GdipDeleteGraphics(void *graphics);
extern int GdipDisposeImage(void *image);

#define UnitPixel 2
#define PixelFormat32bppARGB 0x26200A
#define StringAlignmentCenter 1

static FT_Library ftLibrary;
static FT_Face selectedFace;
static void *selectedHdc;
static int hostModule;

/* The fonts that AksSelectFont made and DeleteObject has not freed; any other object is a picture. */
struct font { void *font; struct font *next; };
static struct font *fonts;

/* A font of that family and size for the pictures; the same family becomes the font whose glyph
   indices AksGlyphIndex gives on hdc. */
void *AksSelectFont(void *hdc, const char *fontName, int fontSize)
{
	WCHAR name[256];
	const char *p = fontName;
	int n = 0, len = strlen(fontName), used;
	FcChar32 c;
	while (len > 0 && n < 255 && (used = FcUtf8ToUcs4((const FcChar8 *) p, &c, len)) > 0) {
		name[n++] = (WCHAR) c;
		p += used;
		len -= used;
	}
	name[n] = 0;

	FcPattern *pattern = FcPatternCreate(), *match;
	FcResult result;
	FcChar8 *file;
	int index = 0;
	FcPatternAddString(pattern, FC_FAMILY, (const FcChar8 *) fontName);
	FcConfigSubstitute(NULL, pattern, FcMatchPattern);
	FcDefaultSubstitute(pattern);
	match = FcFontMatch(NULL, pattern, &result);
	if (selectedFace) {
		FT_Done_Face(selectedFace);
		selectedFace = NULL;
	}
	if (!ftLibrary)
		FT_Init_FreeType(&ftLibrary);
	if (match && FcPatternGetString(match, FC_FILE, 0, &file) == FcResultMatch) {
		FcPatternGetInteger(match, FC_INDEX, 0, &index);
		if (FT_New_Face(ftLibrary, (const char *) file, index, &selectedFace))
			selectedFace = NULL;
	}
	selectedHdc = hdc;
	if (match)
		FcPatternDestroy(match);
	FcPatternDestroy(pattern);

	void *family, *font = NULL;
	if (GdipCreateFontFamilyFromName(name, NULL, &family) == 0)
		GdipCreateFont(family, (float) fontSize, 0, UnitPixel, &font);
	if (font) {
		struct font *f = malloc(sizeof *f);
		f->font = font;
		f->next = fonts;
		fonts = f;
	}
	return font;
}

int16_t AksGlyphIndex(void *hdc, uint32_t ch)
{
	if (hdc != selectedHdc || !selectedFace)
		return 0;
	return (int16_t) FT_Get_Char_Index(selectedFace, ch);
}

/* The text, centred on a white picture of nWidth x nHeight, in black. */
void *AksTextBitmap(void *hdc, void *hFont, const WCHAR *sz, int nCount, int nWidth, int nHeight)
{
	void *bitmap = NULL, *graphics, *brush, *format;
	RectF rect = { 0, 0, (float) nWidth, (float) nHeight };
	if (!hFont || GdipCreateBitmapFromScan0(nWidth, nHeight, 0, PixelFormat32bppARGB, NULL, &bitmap) != 0)
		return NULL;
	GdipGetImageGraphicsContext(bitmap, &graphics);
	GdipGraphicsClear(graphics, 0xFFFFFFFF);
	GdipCreateSolidFill(0xFF000000, &brush);
	GdipCreateStringFormat(0, 0, &format);
	GdipSetStringFormatAlign(format, StringAlignmentCenter);
	GdipSetStringFormatLineAlign(format, StringAlignmentCenter);
	GdipDrawString(graphics, sz, nCount, hFont, &rect, format, brush);
	GdipDeleteStringFormat(format);
	GdipDeleteBrush(brush);
	GdipDeleteGraphics(graphics);
	return bitmap;
}

void *AksGlyphBitmap(void *hDCWnd, void *hFont, uint32_t ch)
{
	WCHAR str[1] = { (WCHAR) ch };
	return AksTextBitmap(hDCWnd, hFont, str, 1, 64, 64);
}

/* Stand-in for the transliteration engine: strOut, the caller's 255-character buffer, gets strIn. */
int AksTranslitExW(const WCHAR *strKMap, const WCHAR *strIn, WCHAR *strOut)
{
	int i;
	for (i = 0; i < 254 && strIn[i]; i++)
		strOut[i] = strIn[i];
	strOut[i] = 0;
	return 1;
}

int AksIsActivatedLicense(void)
{
	return 0;
}

int DeleteObject(void *hObject)
{
	struct font **f, *dead;
	for (f = &fonts; *f; f = &(*f)->next)
		if ((*f)->font == hObject) {
			dead = *f;
			*f = dead->next;
			free(dead);
			return GdipDeleteFont(hObject) == 0;
		}
	return GdipDisposeImage(hObject) == 0;
}

/* Stand-in for the host program: the first name the export dialog tries. */
void *LoadLibrary(const char *fileName)
{
	return strcmp(fileName, "Akshar.exe") == 0 ? &hostModule : NULL;
}

int FreeLibrary(void *instHandle)
{
	return instHandle == &hostModule;
}

void *LoadImage(void *instHandle, const char *imageName, unsigned int imageType, int desiredWidth, int desiredHeight, unsigned int options)
{
	void *bitmap = NULL, *graphics;
	if (instHandle != &hostModule || imageType != 1 || (strcmp(imageName, "#3000") && strcmp(imageName, "#3001")))
		return NULL;
	if (GdipCreateBitmapFromScan0(desiredWidth, desiredHeight, 0, PixelFormat32bppARGB, NULL, &bitmap) != 0)
		return NULL;
	GdipGetImageGraphicsContext(bitmap, &graphics);
	GdipGraphicsClear(graphics, 0xFFFFFFFF);
	GdipDeleteGraphics(graphics);
	return bitmap;
}
