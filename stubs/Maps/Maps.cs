// Stand-in for Xamarin.Forms.Maps: a map view that keeps its pins and the region it was moved to,
// and the position, span and distance types. Nothing is drawn.
using System;
using System.Collections.ObjectModel;

namespace Xamarin
{
	public static class FormsMaps
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle) { IsInitialized = true; }
	}
}

namespace Xamarin.Forms.Maps
{
	public struct Position
	{
		public Position(double latitude, double longitude)
		{
			Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
			Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
		}

		public double Latitude { get; }

		public double Longitude { get; }

		public override string ToString() { return Latitude + ", " + Longitude; }
	}

	public struct Distance
	{
		const double MetersPerMile = 1609.344;

		public Distance(double meters) { Meters = meters; }

		public double Meters { get; }

		public double Kilometers => Meters / 1000.0;

		public static Distance FromMiles(double miles) { return new Distance(miles * MetersPerMile); }
	}

	public sealed class MapSpan
	{
		const double EarthRadiusKm = 6371.0;

		public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
		{
			Center = center;
			LatitudeDegrees = latitudeDegrees;
			LongitudeDegrees = longitudeDegrees;
		}

		public Position Center { get; }

		public double LatitudeDegrees { get; }

		public double LongitudeDegrees { get; }

		/// <summary>The span that reaches the radius from the centre in every direction.</summary>
		public static MapSpan FromCenterAndRadius(Position center, Distance radius)
		{
			double lat = 2 * radius.Kilometers / EarthRadiusKm * 180.0 / Math.PI;
			double cos = Math.Cos(center.Latitude * Math.PI / 180.0);
			double lon = cos > 1e-9 ? lat / cos : 360.0;
			return new MapSpan(center, Math.Min(lat, 180.0), Math.Min(lon, 360.0));
		}
	}

	public enum PinType
	{
		Generic,
		Place,
	}

	public class PinClickedEventArgs : EventArgs
	{
		public bool HideInfoWindow { get; set; }
	}

	public class Pin : Element
	{
		public Position Position { get; set; }

		public string Label { get; set; }

		public PinType Type { get; set; }

		public event EventHandler<PinClickedEventArgs> MarkerClicked;
	}

	public class Map : View
	{
		public bool IsShowingUser { get; set; }

		public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

		public MapSpan VisibleRegion { get; private set; }

		public void MoveToRegion(MapSpan mapSpan)
		{
			VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
		}
	}
}

namespace Xamarin.Forms.Maps.Android
{
	// Named only in usings; a namespace is known to other assemblies only through a type in it.
	static class NamespaceMarker { }
}
