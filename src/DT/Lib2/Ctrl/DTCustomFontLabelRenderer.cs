/*
 * Android label renderer that swaps the native TextView typeface for one loaded from the app's
 * bundled assets, picked from the label's FontFamily. Three family names map to fixed font files,
 * and any other name is used as a file name with ".ttf" appended.
 */
using Android.Content;
using Android.Graphics;
using GALRALIX.Lib.Drawing;
using System;
using Xamarin.Forms.Platform.Android;

namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTCustomFontLabelRenderer : LabelRenderer
	{
		public DTCustomFontLabelRenderer(Context context) : base(context)
		{
		}
		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
		{
			base.OnElementChanged(e);
			// Runs only when a new label is attached and it names a family, so unset labels keep
			// the platform default font.
			if (!string.IsNullOrEmpty(e.NewElement?.FontFamily))
			{
				// If the asset is missing or cannot be read, the exception is caught and the
				// control keeps its current typeface.
				try
				{
					if (e.NewElement.FontFamily == "FontAwesome")
					{
						Typeface typeface = Typeface.CreateFromAsset(Context.ApplicationContext.Assets, "fontawesome-webfont.ttf");
						Control.Typeface = typeface;
					}
					else if (e.NewElement.FontFamily == "GrialShapes")
					{
						Typeface typeface = Typeface.CreateFromAsset(Context.ApplicationContext.Assets, "grialshapes.ttf");
						Control.Typeface = typeface;
					}
					else if ((e.NewElement.FontFamily == "IonIcons") || (e.NewElement.FontFamily == "Ionicons"))
					{
						Typeface typeface = Typeface.CreateFromAsset(Context.ApplicationContext.Assets, "ionicons.ttf");
						Control.Typeface = typeface;
					}
					else
					{
						// Example: FontFamily "Roboto" loads the asset "Roboto.ttf".
						Typeface typeface = Typeface.CreateFromAsset(Context.ApplicationContext.Assets, e.NewElement.FontFamily + ".ttf");
						Control.Typeface = typeface;
					}
				}
				catch (Exception ex)
				{
				}
			}
		}
	}
}
