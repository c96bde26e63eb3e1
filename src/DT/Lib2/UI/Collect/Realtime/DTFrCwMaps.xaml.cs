/*
 * Plots GPS-tracked devices from a live data collection as pins on a map. SetDevices scans each
 * device's signal channels for latitude, longitude, altitude and speed, and builds one map item
 * per device that has any of them. The collect and collect1 handlers rebuild these items when
 * status or devices change, and run DoDataChanged on new data: collect is used in multi-device
 * mode, collect1 otherwise. DoDataChanged reads only the samples added since its last pass, keeps
 * each item's latest nonzero fix, creates or moves its pin, and centres the map once. Tapping a
 * pin makes that device active, and the location button centres the map on the phone.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Xamarin.Forms;
using GALRALIX.DT.Lib1.DO.Signal;
using Plugin.Geolocator;
using Xamarin.Forms.Maps;
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib2.Collect;
using GALRALIX.Lib.Utils;
using GALRALIX.Lib.Ctrl;

namespace GALRALIX.DT.Lib2.UI.Collect.Realtime
{
    public partial class DTFrCwMaps : DTFrCwBase
    {
        //Content items
        protected DTFrCwMapsItem ActiveMapItem = null;
        /// <summary>
        /// One DTFrCwMapsItem per device; the list is non-generic, so every read casts and null
        /// entries are skipped.
        /// </summary>
        protected ArrayList mapItems = new ArrayList();
        /// <summary>
        /// Set once the map has been centred on the first pin; nothing in this class sets it back
        /// to false, so later pins never recentre the map.
        /// </summary>
        protected bool IsMapPositionSet = false;
        protected Map map = null;
        //temp variables
        protected long collect_DataChanged_Last2 = 0;
        /// <summary>
        /// Set to 0 or 1 so repeated taps cannot start overlapping location requests; `new` hides
        /// the base member of the same name.
        /// </summary>
        protected new int bMyLocationInProgress = 0;

        public DTFrCwMaps(IDSContext context) : base(context)
        {
            // InitializeMap adds the map to the XAML grid, so the components must exist before
            // AfterInitializeComponent runs.
            this.InitializeComponent();
            this.AfterInitializeComponent();
        }
        public DTFrCwMaps() : base()
        {
            this.InitializeComponent();
            this.AfterInitializeComponent();
        }

        /*Activities*/
        public void AfterInitializeComponent()
        {
            this.InitializeMap();
        }

        /*Organize view*/
        public void InitializeMap()
        {
            // Guards against a second call adding another map to the grid.
            if (map != null)
                return;

            this.map = new Map
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            this.grid.Children.Add(map);

            if (map != null)
            {
                map?.Pins?.Clear();
                map.IsShowingUser = true; //set this to true to display user`s location on the map
            }
        }

        /*************/

        public virtual async Task SetDevices(DTHWCollectDeviceArrayList devices, int mode)
        {
            if (mapItems == null)
                mapItems = new ArrayList();

            // A null or empty list returns early and keeps the existing items.
            if (devices == null || devices.Count <= 0)
                return;

            //if using master collect, add all collect.devices into map items
            for (int i = 0; i < devices.Count; i++)
            {
                // Devices without a signal or with no channels cannot supply positions.
                if (devices[i] == null || devices[i].S == null || devices[i].S.Size <= 0)
                    continue;

                // Matching is by reference, so calling this again only adds devices not already in
                // the list.
                int found = 0;
                for (int j = 0; j < mapItems.Count; j++)
                    if (mapItems[j] != null && ((DTFrCwMapsItem)mapItems[j]).Device == devices[i])
                    {
                        found = 1;
                        break;
                    }

                if (found != 1)
                {
                    int ch_cnt = 0;
                    DTFrCwMapsItem mapitem = new DTFrCwMapsItem();
                    DTSignal devicesS = devices[i].S;
                    for (int j = 0; j < devicesS.Size; j++)
                    {
                        if (devicesS.GetChannel(j) == null)
                            continue;

                        // ch_type1 1 marks latitude and 2 marks longitude; if several channels
                        // match, the last one scanned wins.
                        if (devicesS.GetChannel(j).ch_cattype == DTChCatType.GPSLocation && devicesS.GetChannel(j).ch_type1 == 1)
                        {
                            ch_cnt++;
                            mapitem.chLatitude = devicesS.GetChannel(j);
                        }
                        if (devicesS.GetChannel(j).ch_cattype == DTChCatType.GPSLocation && devicesS.GetChannel(j).ch_type1 == 2)
                        {
                            ch_cnt++;
                            mapitem.chLongitude = devicesS.GetChannel(j);
                        }
                        if (devicesS.GetChannel(j).ch_cattype == DTChCatType.Altitude)
                        {
                            ch_cnt++;
                            mapitem.chAltitude = devicesS.GetChannel(j);
                        }
                        if (devicesS.GetChannel(j).ch_cattype == DTChCatType.Speed)
                        {
                            ch_cnt++;
                            mapitem.chSpeed = devicesS.GetChannel(j);
                        }
                    }
                    // An item with only altitude or speed is still added, but DoDataChanged skips
                    // it because it has no latitude or longitude.
                    if (ch_cnt > 0)
                    {
                        mapitem.Device = (DTHWCollectDevice)devices[i];
                        // Starting at zero makes the first DoDataChanged pass read from sample 0.
                        mapitem.chDataSize = 0;
                        mapItems.Add(mapitem);
                    }
                }
            }
        }

        public async Task DoDataChanged(DTCollectBase2 collect)
        {
            if (ToCloseInProcess == 1)
                return;

            if (mapItems == null || collect == null || collect.Devices == null || collect.Devices.Count <= 0 || collect.CollectOptions == null)
                return;

            if (Visible == false || Enabled == false || GetAppContext().BackgroundTaskStatus == true)
                return;

            // Skips the pass when the helper reports one second or less since the previous one.
            if (collect_DataChanged_Last2 > 0)
            {
                if (DSDateTime.GetTimeSpanSeconds(DSDateTime.NowTicks() - collect_DataChanged_Last2) <= 1)
                    return;
            }
            // The timestamp is stored before any work, so a pass that finds nothing new still
            // resets the throttle.
            collect_DataChanged_Last2 = DSDateTime.NowTicks();

            double datasize = collect.DataSize;

            if (mapItems == null)
                return;

            for (int ii = 0; ii < mapItems.Count; ii++)
            {
                if (mapItems[ii] == null)
                    continue;

                DTFrCwMapsItem mapItem = (DTFrCwMapsItem)mapItems[ii];

                if (mapItem.chLongitude == null || mapItem.chLatitude == null || mapItem.Device == null || mapItem.Device.S == null || mapItem.Device.Code == null)
                    continue;

                // The last two samples are left unread. For example, SizeC 12 gives total 10; with
                // chDataSize 6, samples 6 to 9 are read.
                double total = mapItem.chLongitude.SizeC - 2;
                double index = mapItem.chDataSize;
                // The channel holds fewer samples than were already read, so reading restarts from
                // zero with a fresh point list.
                if (total < index || mapItem.chPointsList == null)
                {
                    index = 0;
                    mapItem.chPointsList = new ArrayList();
                    mapItem.chDataSize = 0;
                }
                // Nothing new to read, or too few samples.
                if (total == index || total <= 0)
                    continue;

                DTLocPoint lastLoc = null;
                int tt = 0;

                // Records the item of the device the collection marks active.
                if (collect.IsActiveDevice(mapItem.Device))
                {
                    ActiveMapItem = mapItem;
                }


                for (long j = (long)index; j < total; j++)
                {
                    DTLocPoint nLoc = new DTLocPoint();

                    if (mapItem.chLatitude != null)
                        nLoc.Latitude = mapItem.chLatitude.VStart + mapItem.chLatitude.GetValue(j, double.NaN) * mapItem.chLatitude.VStep;

                    if (mapItem.chLongitude != null)
                        nLoc.Longitude = mapItem.chLongitude.VStart + mapItem.chLongitude.GetValue(j, double.NaN) * mapItem.chLongitude.VStep;

                    if (mapItem.chAltitude != null)
                        nLoc.Altitude = mapItem.chAltitude.VStart + mapItem.chAltitude.GetValue(j, double.NaN) * mapItem.chAltitude.VStep;

                    if (mapItem.chSpeed != null)
                        nLoc.Speed = mapItem.chSpeed.VStart + mapItem.chSpeed.GetValue(j, double.NaN) * mapItem.chSpeed.VStep;

                    // A zero latitude or longitude counts as no fix and is not kept.
                    if (nLoc.Latitude != 0 && nLoc.Longitude != 0)
                    {
                        lastLoc = nLoc;
                        mapItem.LastPoint = lastLoc;

                        //for performance reason, do not add each location in chPoints unless it is multiple of 5
                        if (j % 5 == 0)
                            mapItem.chPointsList.Add(lastLoc);

                        tt++;
                    }
                }
                if (lastLoc != null && map != null && tt > 0 && lastLoc.Latitude != 0 && lastLoc.Longitude != 0)
                {
                    // A pin is created at the first fix and only moved on later passes.
                    if (mapItem.mapPin == null && mapItem.Device.S != null)
                    {
                        // The label becomes "first middle last", with empty parts dropped; fname
                        // "F", mname empty and lname "L" give "F L".
                        string name=mapItem.Device?.S?.patientinfo?.lname;
                        if (mapItem.Device?.S?.patientinfo?.mname != null && mapItem.Device.S.patientinfo.mname != "")
							name = mapItem.Device.S.patientinfo.mname + " " + name;
                        if (mapItem.Device?.S?.patientinfo?.fname != null && mapItem.Device.S.patientinfo.fname != "")
							name = mapItem.Device.S.patientinfo.fname + " " + name;
						if (name == null || name == "")
						{
							// In multi-device mode the item index is appended with no space, so
							// item 2 is labelled with the Patient text followed by 2.
							if (collect != null && collect.CollectOptions?.IsMultiDeviceMode == 1)
								name = GetText("Patient") + ii;
							else
								name = GetText("Patient");
						}
                        mapItem.mapPin = new Pin
                        {
                            Position = new Position(lastLoc.Latitude, lastLoc.Longitude),
                            Label = name,
                            Type = PinType.Generic
                        };
                        // MapPinClicked finds this item again by comparing pin references.
                        mapItem.mapPin.MarkerClicked += MapPinClicked;
                        if (map != null)
                            map.Pins.Add(mapItem.mapPin);
                    }
                    else
					{
                        mapItem.mapPin.Position = new Position(lastLoc.Latitude, lastLoc.Longitude);
                    }

                    // Only the first item with a fix centres the map, using a 10-mile radius.
                    if (IsMapPositionSet == false && mapItem != null && mapItem.mapPin?.Position != null)
                        if (mapItem.mapPin.Position.Latitude != 0)
                        {
                            IsMapPositionSet = true;
                            map.MoveToRegion(
                                MapSpan.FromCenterAndRadius(
                                new Position(mapItem.mapPin.Position.Latitude, mapItem.mapPin.Position.Longitude),
                                Distance.FromMiles(10.0)));
                        }
                }
                // Stored even when no valid fix was found, so the same samples are not read again.
                mapItem.chDataSize = total;
            }
            // DataSize is taken from the collection before the loop, not recomputed from the
            // items.
            DataSize = datasize;
        }

        public override async ValueTask collect_DataChanged(object sender, EventArgs e)
        {
            // The base handler runs first, then this view only reacts to a multi-device
            // collection.
            await base.collect_DataChanged(sender, e);

            if (collect == null || collect.Devices == null || collect.Devices.Count <= 0 || collect.CollectOptions == null)
                return;

            if (Visible == false || Enabled == false || GetAppContext().BackgroundTaskStatus == true)
                return;

            if (collect != null && collect.CollectOptions?.IsMultiDeviceMode == 1)
                await DoDataChanged(collect);
        }

        public override async Task collect_DevicesChanged(object sender, EventArgs e)
        {
            // Adds devices not yet mapped; existing items, pins and read positions are kept.
            await base.collect_DevicesChanged(sender, e);
            if (ToCloseInProcess == 1)
                return;

            if (collect != null && collect.CollectOptions != null && collect.CollectOptions.IsMultiDeviceMode == 1)
                await SetDevices(collect.Devices, 1);
        }

        public override async Task collect_StatusChanged(object sender, EventArgs e)
        {
            // A status change in multi-device mode clears all items and pins, then rebuilds them,
            // so every device is read again from sample 0.
            await base.collect_StatusChanged(sender, e);

            if (collect != null && collect.CollectOptions != null && collect.CollectOptions.IsMultiDeviceMode == 1)
            {
                DataSize = 0;
                ActiveMapItem = null;
                if (mapItems != null)
                    mapItems.Clear();
                if (map != null)
                    map?.Pins?.Clear();
                await SetDevices(collect.Devices, 1);
            }
        }

        public override async ValueTask collect1_DataChanged(object sender, EventArgs e)
        {
            await base.collect1_DataChanged(sender, e);

            if (collect1 == null || collect1.Devices == null || collect1.Devices.Count <= 0 || collect1.CollectOptions == null)
                return;

            if (Visible == false || Enabled == false || GetAppContext().BackgroundTaskStatus == true)
                return;

            // When collect is in multi-device mode it drives the map, and collect1 data is
            // ignored.
            if (collect != null && collect.CollectOptions != null && collect.CollectOptions.IsMultiDeviceMode == 1)
                return;
            
            // CollectOptions was already checked for null above.
            if (collect1 != null && collect1.CollectOptions.IsMultiDeviceMode != 1)
                await DoDataChanged(collect1);
        }

        public override async Task collect1_DeviceChanged(object sender, EventArgs e)
        {
            await base.collect1_DeviceChanged(sender, e);

            if (ToCloseInProcess == 1)
                return;

            // Same precedence as above: in multi-device mode collect owns the map.
            if (collect != null && collect.CollectOptions != null && collect.CollectOptions.IsMultiDeviceMode == 1)
                return;

            // Clears items and pins before rebuilding from collect1 devices, like the status
            // handler does for collect.
            if (collect1 != null && collect1.CollectOptions != null && collect1.CollectOptions.IsMultiDeviceMode != 1)
            {
                DataSize = 0;
                ActiveMapItem = null;
                if (mapItems != null)
                    mapItems.Clear();
                if (map != null)
                    map?.Pins?.Clear();

                if (collect1 != null)
                    await SetDevices(collect1.Devices, 1);
            }
        }

        /// <summary>
        /// Looks up the tapped pin's item by reference with a linear scan.
        /// </summary>
        async void MapPinClicked(object sender, EventArgs e)
        {
            if (sender == null || sender is Pin == false)
                return;

            if (mapItems == null)
                return;

            DTFrCwMapsItem mapItem1 = null;
            for (int i = 0; i < mapItems.Count; i++)
            {
                if (mapItems[i] == null)
                    continue;

                DTFrCwMapsItem mapItem = (DTFrCwMapsItem)mapItems[i];
                if (mapItem.mapPin == (Pin)sender)
                {
                    mapItem1 = mapItem;
                    break;
                }
            }
            if (mapItem1 == null)
                return;

            DTHWCollectDevice device = mapItem1.Device;
            // Switches only when the device is not already active and its Code is present in
            // collect.Devices.
            if (collect != null && device != null && collect.IsActiveDevice(device) == false && collect.Devices.GetIndex(device.Code) >= 0)
            {
                collect.SetActiveDevice(device.Code);
                // collect.Device is read after SetActiveDevice has run.
                collect.SetDevice(collect.Device);
                // A no-op in this class unless a subclass overrides it.
                await OpenCentralPanel();
            }
        }

        private async void bMyLocation_Click(object sender, EventArgs e)
        {
            // Ignores taps while a request is still running.
            if (bMyLocationInProgress != 0)
                return;

            bMyLocationInProgress = 1;

            try
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 50;
                // Waits up to 10 seconds, with no cancellation token and no heading requested.
                var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(10), null, false);
                // A zero latitude is treated as no usable position.
                if (position != null && map != null && position.Latitude != 0)
                {
                    map.IsShowingUser = true;
                    map.MoveToRegion(
                        MapSpan.FromCenterAndRadius(
                        new Position(position.Latitude, position.Longitude),
                        Distance.FromMiles(10.0)));
                }
            }
            catch (Exception)
            {

            }
            // The catch block swallows any exception, so the flag is always cleared here and the
            // button works again.
            bMyLocationInProgress = 0;
        }

        /// <summary>
        /// Empty here; subclasses override it to show the selected device.
        /// </summary>
        protected virtual async Task OpenCentralPanel()
        {
        }
    }


    /// <summary>
    /// Per-device map state: its position channels, how far they have been read, and its pin.
    /// </summary>
    public class DTFrCwMapsItem
    {

        /// <summary>
        /// Index of the next sample to read; DoDataChanged sets it to that pass's total.
        /// </summary>
        public double chDataSize = 0;
        /// <summary>
        /// Fixes kept at sample indexes that are multiples of 5; replaced when reading restarts.
        /// </summary>
        public ArrayList chPointsList = new ArrayList();
        public DTChannel chLatitude = null;
        public DTChannel chLongitude = null;
        public DTChannel chAltitude = null;
        public DTChannel chSpeed = null;
        public DTHWCollectDevice Device = null;
        /// <summary>
        /// Latest valid fix found by DoDataChanged.
        /// </summary>
        public DTLocPoint LastPoint;
        public Pin mapPin = null;
        public long LastRrouteRefresh = 0;

        public DTFrCwMapsItem()
        {
        }
    }
}
