/*
 * Collects GPS fixes from the Android location manager and keeps the latest latitude, longitude,
 * altitude and speed in per-instance fields and in static fields shared by all instances. Open
 * registers a nested listener for GPS-provider updates. The listener drops fixes while the
 * connection is not connected or when latitude or longitude is exactly zero. Otherwise it stores
 * the values through the zero-skipping setters and raises the location-changed event with the raw
 * Android location. Connect only marks the connection connected, so both Connect and Open are
 * needed for fixes to be stored; Disconnect unregisters the listener and then closes devices.
 */
using System;
using System.Threading.Tasks;

using Plugin.Permissions;
using Plugin.Geolocator;
using Plugin.Permissions.Abstractions;

using Android.Locations;
using Android.Runtime;

using GALRALIX.Lib.Ctrl;
using Android.Content;

namespace GALRALIX.DT.Lib2.Collect
{
    public class DTHWGPSConnect : DTHWConnect
    {
        /// <summary>
        /// Most recent non-zero values for this instance; a zero reading leaves the previous value
        /// in place, and each starts at 0 before any accepted fix.
        /// </summary>
        public double lastLatitude;
        public double lastLongitude;
        public double lastAltitude;
        public double lastSpeed;
        public double lastCourse;

        /// <summary>
        /// Static copies written alongside the instance fields, so any code can read the last fix
        /// from whichever instance received it.
        /// </summary>
        public static double LastGlobalLatitude;
        public static double LastGlobalLongitude;
        public static double LastGlobalAltitude;
        public static double LastGlobalSpeed;
        public static double LastGlobalCourse;

        /// <summary>
        /// Backing delegate for OnDTLocationChanged; the nested listener invokes it directly, and
        /// UnInitialize clears it.
        /// </summary>
        protected EventHandler onDTLocationChanged;
        public event EventHandler OnDTLocationChanged
        {
            add { onDTLocationChanged += value; }
            remove { onDTLocationChanged -= value; }
        }

        public LocationManager locationManager;
        public DTHWGPSLocationListener gpsLocationListener;

        public DTHWGPSConnect() : base()
        {

        }

        public override async Task<int> Initialize()
        {
            return await base.Initialize();
        }

        public override async Task<int> UnInitialize()
        {
            onDTLocationChanged = null;
            return await base.UnInitialize();
        }

        /// <summary>
        /// Set when a permission request is issued; later calls that find permission not granted
        /// return -1 without asking again.
        /// </summary>
        public static bool IsLocationPermissionRequest;
        /// <summary>
        /// Returns 1 when location permission is already granted or is granted by the request, and
        /// -1 otherwise or on any exception; a null context returns 1 without checking.
        /// </summary>
        public static async Task<int> EnableLocationRequest(IDSUIContext context)
        {
            if (context == null)
            {
                return 1;
            }
            try
            {
                var ps = Plugin.Permissions.PermissionsImplementation.Current;
                if(ps == null)
                {
                    return -1;
                }

                if (((await ps.CheckPermissionStatusAsync(Permission.Location)) == PermissionStatus.Granted))
                {
                    return 1;
                }

                // Only the first call reaches the request; the flag is set before awaiting, so a
                // second call made while the first is pending also gets -1.
                if (ps != null && !IsLocationPermissionRequest)
                {
                    IsLocationPermissionRequest = true;
                    var results = await ps.RequestPermissionsAsync(new[] { Permission.Location });

                    // Anything other than Granted for location, or a null result, gives -1.
                    if(results == null || results[Permission.Location] != PermissionStatus.Granted)
                    {
                        return -1;
                    }
                    return 1;
                }
            }
            catch
            {
                return -1;
            }
            return -1;
        }

        /// <summary>
        /// Leaves the location manager untouched; updates begin only after Open registers the
        /// listener.
        /// </summary>
        public override async Task<int> Connect()
        {
            ConnectionStatus = DTHWConnectionStatus.Connected;                               
            return 1;
        }

        /// <summary>
        /// Registers for GPS-provider updates with a minimum time of 1000 ms and a minimum distance
        /// of 1 metre, the units Android uses for these arguments. Returns -1 for a null context or
        /// any exception, and 1 otherwise.
        /// </summary>
        public async Task<int> Open(IDSUIContext context)
        {
            if (context == null)
            {
                return -1;
            }

            Android.Content.Context c = GALRALIX.Lib.Ctrl.DSUIContextHelper.GetAndroidContext(context);

            try
            {
                // The listener holds a back-reference so it can store fixes on this connection and
                // raise its event.
                gpsLocationListener = new DTHWGPSLocationListener(this);
                locationManager = (LocationManager)c.GetSystemService(Context.LocationService);
                locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 1000, 1, gpsLocationListener);
            }
            catch(Exception ex)
            {
                return -1;
            }
            return 1;
        }
        /// <summary>
        /// Unregisters the listener only when both references are set, then drops both, so a later
        /// Open starts from a clean state.
        /// </summary>
        public async Task<int> Close()
        {
            try
            {
                if (locationManager != null && gpsLocationListener != null)
                {
                    locationManager.RemoveUpdates(gpsLocationListener);
                }
                locationManager = null;
                gpsLocationListener = null;
            }
            catch (Exception ex)
            {
                return -1;
            }
            return 1;
        }

        public async override Task<int> Disconnect()
        {
            // Location updates stop before devices are closed and the status changes.
            await Close();
            await base.DisconnectAllDevices();
            this.ConnectionStatus = DTHWConnectionStatus.Disconnected;
            return await base.Disconnect();
        }

        /// <summary>
        /// Android callback object; it derives from Java.Lang.Object so it can be passed to the
        /// location manager.
        /// </summary>
        public class DTHWGPSLocationListener : Java.Lang.Object, ILocationListener
        {
            public DTHWGPSConnect gpsConnect;

            public DTHWGPSLocationListener(DTHWGPSConnect c)
            {
                gpsConnect = c;
            }

            public void OnLocationChanged(Android.Locations.Location location)
            {
                // A fix is used only when gpsConnect.IsConnected() is true, and exact zero
                // latitude or longitude counts as no fix.
                if (gpsConnect == null || !gpsConnect.IsConnected() || location == null || location.Latitude == 0 || location.Longitude == 0)
                {
                    return;
                }
                gpsConnect.SetLatitude(location.Latitude);
                gpsConnect.SetLongitude(location.Longitude);
                gpsConnect.SetAltitude(location.Altitude);
                // Altitude and speed pass through setters that skip zero, so speed 5 followed by
                // speed 0 leaves GetSpeed at 5.
                gpsConnect.SetSpeed(location.Speed);

                if (gpsConnect.onDTLocationChanged != null)
                {
                    // The event args carry the Android Location in field o, and the sender is the
                    // listener, not the connection.
                    var args = new DSEventArgs();
                    args.o = location;
                    gpsConnect.onDTLocationChanged.Invoke(this, args);
                }
            }

            /// <summary>
            /// Provider and status changes are ignored; only location fixes are handled.
            /// </summary>
            public void OnProviderDisabled(string provider)
            {
            }

            public void OnProviderEnabled(string provider)
            {
            }

            public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Android.OS.Bundle extras)
            {
            }

        }

        /// <summary>
        /// Returns 1 and does nothing else.
        /// </summary>
        public int GetData()
        {
            return 1;
        }

        /// <summary>
        /// The getters return the stored last value, which is 0 before the first accepted fix.
        /// </summary>
        public double GetLatitude()
        {
            return lastLatitude;
        }
        public double GetLongitude()
        {
            return lastLongitude;
        }
        public double GetAltitude()
        {
            return lastAltitude;
        }
        public double GetSpeed()
        {
            return lastSpeed;
        }
        public double GetCourse()
        {
            return lastCourse;
        }

        /// <summary>
        /// Zero is treated as no reading: SetLatitude(45.1) then SetLatitude(0) leaves 45.1 in both
        /// the instance and the static field, so a real value of exactly 0 is dropped too.
        /// </summary>
        public void SetLatitude(double d)
        {
            if (d == 0)
            {
                return;
            }
            this.lastLatitude = d;
            LastGlobalLatitude = d;
        }
        public void SetLongitude(double d)
        {
            if(d == 0)
            {
                return;
            }
            this.lastLongitude = d;
            LastGlobalLongitude = d;
        }
        public void SetAltitude(double d)
        {
            if (d == 0)
            {
                return;
            }
            this.lastAltitude = d;
            LastGlobalAltitude = d;
        }
        public void SetSpeed(double d)
        {
            if (d == 0)
            {
                return;
            }
            this.lastSpeed = d;
            LastGlobalSpeed = d;
        }
        /// <summary>
        /// The listener does not call this setter, so course changes only through direct calls.
        /// </summary>
        public void SetCourse(double d)
        {
            if (d == 0)
            {
                return;
            }
            this.lastCourse = d;
            LastGlobalCourse = d;
        }
    }
}
