// Stand-in for Android.Graphics and Android.Text of Mono.Android: bitmaps, canvas, paints, paths,
// rectangles, typefaces and text layout. There is no screen here: a bitmap keeps its size and fill
// colour, drawing calls draw nothing, and text is measured with fixed average glyph widths.
using System;

namespace Android.Graphics
{
	public struct Color
	{
		public Color(int r, int g, int b, int a)
		{
			R = (byte)r;
			G = (byte)g;
			B = (byte)b;
			A = (byte)a;
		}

		public Color(int argb) : this((argb >> 16) & 0xff, (argb >> 8) & 0xff, argb & 0xff, (argb >> 24) & 0xff) { }

		public byte A { get; set; }
		public byte R { get; set; }
		public byte G { get; set; }
		public byte B { get; set; }

		public int ToArgb() { return (A << 24) | (R << 16) | (G << 8) | B; }

		public static readonly Color Black = new Color(0, 0, 0, 255);
	}

	public sealed class Bitmap : Java.Lang.Object
	{
		public sealed class Config : Java.Lang.Object
		{
			Config() { }

			public static readonly Config Argb8888 = new Config();
			public static readonly Config Rgb565 = new Config();
		}

		Bitmap(int w, int h)
		{
			Width = w;
			Height = h;
		}

		public int Width { get; }

		public int Height { get; }

		public bool IsRecycled { get; private set; }

		public int FillColor { get; private set; }

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			if (width <= 0 || height <= 0) throw new Java.Lang.Throwable("width and height must be > 0");
			return new Bitmap(width, height);
		}

		/// <summary>
		/// Only records the colour here; Android's fills every pixel of the bitmap with it.
		/// </summary>
		public void EraseColor(int c) { FillColor = c; }

		public void Recycle() { IsRecycled = true; }

		/// <summary>
		/// Ignores config and isMutable and keeps only size and fill colour; Android's converts the
		/// pixels to the config given.
		/// </summary>
		public Bitmap Copy(Config config, bool isMutable) { return new Bitmap(Width, Height) { FillColor = FillColor }; }
	}

	public class Rect : Java.Lang.Object
	{
		public Rect() { }

		public Rect(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }

		public int Width() { return Right - Left; }

		public int Height() { return Bottom - Top; }
	}

	public class RectF : Java.Lang.Object
	{
		public RectF() { }

		public RectF(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public float Left { get; set; }
		public float Top { get; set; }
		public float Right { get; set; }
		public float Bottom { get; set; }

		public float Width() { return Right - Left; }

		public float Height() { return Bottom - Top; }
	}

	public class Path : Java.Lang.Object
	{
		public void MoveTo(float x, float y) { }

		public void LineTo(float x, float y) { }

		public void Close() { }
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3,
	}

	public class Typeface : Java.Lang.Object
	{
		Typeface(string family, TypefaceStyle style)
		{
			Family = family;
			Style = style;
		}

		public string Family { get; }

		public TypefaceStyle Style { get; }

		public static Typeface Create(string familyName, TypefaceStyle style) { return new Typeface(familyName, style); }

		public static Typeface DefaultFromStyle(TypefaceStyle style) { return new Typeface(null, style); }

		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path) { return new Typeface(path, TypefaceStyle.Normal); }
	}

	public class Paint : Java.Lang.Object
	{
		public sealed class Style : Java.Lang.Object
		{
			Style() { }

			public static readonly Style Fill = new Style();
			public static readonly Style Stroke = new Style();
			public static readonly Style FillAndStroke = new Style();
		}

		public sealed class Align : Java.Lang.Object
		{
			Align() { }

			public static readonly Align Left = new Align();
			public static readonly Align Center = new Align();
			public static readonly Align Right = new Align();
		}

		public Paint() { }

		public Paint(Paint paint)
		{
			if (paint == null) return;
			Color = paint.Color;
			TextSize = paint.TextSize;
			TextAlign = paint.TextAlign;
			typeface = paint.typeface;
			style = paint.style;
		}

		Style style = Style.Fill;
		Typeface typeface;

		public Color Color { get; set; } = Color.Black;

		public float TextSize { get; set; } = 12;

		public Align TextAlign { get; set; } = Align.Left;

		/// <summary>
		/// A fixed 1.17 em here; Android's takes it from the font's metrics.
		/// </summary>
		public float FontSpacing => TextSize * 1.17f;

		public void SetStyle(Style s) { style = s; }

		public Typeface SetTypeface(Typeface t)
		{
			typeface = t;
			return t;
		}

		/// <summary>Width of the text, at an average glyph width of 0.55 em.</summary>
		public float MeasureText(string text) { return (text?.Length ?? 0) * TextSize * 0.55f; }
	}

	public class Canvas : Java.Lang.Object
	{
		public Canvas() { }

		public Canvas(Bitmap bitmap) { Bitmap = bitmap; }

		public Bitmap Bitmap { get; }

		public void Translate(float dx, float dy) { }

		/// <summary>
		/// Always 1 here; Android's Save returns the save count, which grows with each unmatched
		/// Save.
		/// </summary>
		public int Save() { return 1; }

		public void Restore() { }

		/// <summary>
		/// Clips nothing and always returns true; Android's returns whether the clip left is
		/// non-empty.
		/// </summary>
		public bool ClipPath(Path path) { return true; }

		/// <summary>
		/// Each draw call here draws nothing; Android's paints onto the canvas.
		/// </summary>
		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { }

		public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint) { }

		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }

		public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint) { }

		public void DrawOval(RectF oval, Paint paint) { }

		public void DrawRect(Rect r, Paint paint) { }

		public void DrawRect(RectF r, Paint paint) { }

		public void DrawPath(Path path, Paint paint) { }

		public void DrawText(string text, float x, float y, Paint paint) { }
	}
}

namespace Android.Graphics.Pdf
{
	// Named only in usings; a namespace is known to other assemblies only through a type in it.
	static class NamespaceMarker { }
}

namespace Android.Text
{
	public class TextPaint : Android.Graphics.Paint
	{
		public TextPaint() { }

		public TextPaint(Android.Graphics.Paint p) : base(p) { }
	}

	public abstract class Layout : Java.Lang.Object
	{
		public enum Alignment
		{
			AlignNormal = 0,
			AlignOpposite = 1,
			AlignCenter = 2,
		}

		public virtual void Draw(Android.Graphics.Canvas canvas) { }
	}

	public class StaticLayout : Layout
	{
		/// <summary>
		/// Ignores every argument and lays nothing out; Android's breaks source into lines of the
		/// width given.
		/// </summary>
		public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
		{
		}
	}
}
