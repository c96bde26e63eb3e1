/*
 * Subclass of the Forms map control with only an empty constructor, so it shows and behaves as the
 * base Map.
 */
using Android.Graphics;
using GALRALIX.Lib.Model;
using GALRALIX.Lib.Reporting;
using GALRALIX.Lib.Script;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using static System.Net.Mime.MediaTypeNames;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Drawing;
using GALRALIX.Lib.Ctrl;
using GALRALIX.Lib.Ctrl.Graphic;
using GALRALIX.Lib.Ctrl.Graphic.Data;
using GALRALIX.Lib.Ctrl.Graphic.Drawing;
using GALRALIX.Lib.Ctrl.Graphic.Coord;


namespace GALRALIX.DT.Lib2.Ctrl
{
	public class DTMapView : Xamarin.Forms.Maps.Map
	{
		public DTMapView()
		{
		}
	}
}
