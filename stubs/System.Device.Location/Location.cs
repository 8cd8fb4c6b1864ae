// Stand-in for the .NET Framework's System.Device.Location (System.Device.dll, which Mono lacks):
// the members NewTweet uses. A location device stand-in: its fix comes from the environment
// variable LOCATION_FIX, "lat,long,city,state,country" with invariant-culture numbers. Without a
// fix the watcher reports Disabled. Events are raised on the creator's synchronization context
// (the UI thread when the watcher is built there).
using System.Globalization;
using System.Threading;

namespace System.Device.Location
{
    public enum GeoPositionStatus
    {
        Ready,
        Initializing,
        NoData,
        Disabled
    }

    public class GeoCoordinate
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate(double.NaN, double.NaN);

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }

        public bool IsUnknown
        {
            get { return double.IsNaN(Latitude) || double.IsNaN(Longitude); }
        }
    }

    public class GeoPosition<T>
    {
        public GeoPosition(T location)
        {
            Location = location;
        }

        public T Location { get; private set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position)
        {
            Position = position;
        }

        public GeoPosition<T> Position { get; private set; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status)
        {
            Status = status;
        }

        public GeoPositionStatus Status { get; private set; }
    }

    public class GeoCoordinateWatcher
    {
        private readonly SynchronizationContext context;
        // Counts Start and Stop calls, so that a report posted before a Stop is dropped.
        private int run;

        public GeoCoordinateWatcher()
        {
            context = SynchronizationContext.Current ?? new SynchronizationContext();
            Status = GeoPositionStatus.NoData;
            Position = new GeoPosition<GeoCoordinate>(GeoCoordinate.Unknown);
        }

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        public GeoPositionStatus Status { get; private set; }
        public GeoPosition<GeoCoordinate> Position { get; private set; }

        // The device reports afterwards, on the creator's context: Disabled without a fix,
        // otherwise Initializing, Ready and the position.
        public void Start()
        {
            int thisRun = Interlocked.Increment(ref run);
            context.Post(delegate
            {
                if (thisRun != run)
                    return;
                LocationFix fix = LocationFix.Read();
                if (fix == null)
                {
                    SetStatus(GeoPositionStatus.Disabled);
                    return;
                }
                SetStatus(GeoPositionStatus.Initializing);
                SetStatus(GeoPositionStatus.Ready);
                Position = new GeoPosition<GeoCoordinate>(new GeoCoordinate(fix.Latitude, fix.Longitude));
                if (PositionChanged != null)
                    PositionChanged(this, new GeoPositionChangedEventArgs<GeoCoordinate>(Position));
            }, null);
        }

        // Turns the device off without raising events; reports still on their way are dropped.
        public void Stop()
        {
            Interlocked.Increment(ref run);
            Status = GeoPositionStatus.NoData;
            Position = new GeoPosition<GeoCoordinate>(GeoCoordinate.Unknown);
        }

        private void SetStatus(GeoPositionStatus status)
        {
            if (Status == status)
                return;
            Status = status;
            if (StatusChanged != null)
                StatusChanged(this, new GeoPositionStatusChangedEventArgs(status));
        }
    }

    public class CivicAddress
    {
        public static readonly CivicAddress Unknown = new CivicAddress("", "", "");

        public CivicAddress(string city, string stateProvince, string countryRegion)
        {
            City = city;
            StateProvince = stateProvince;
            CountryRegion = countryRegion;
        }

        public string City { get; private set; }
        public string StateProvince { get; private set; }
        public string CountryRegion { get; private set; }

        public bool IsUnknown
        {
            get { return City == "" && StateProvince == "" && CountryRegion == ""; }
        }
    }

    public class CivicAddressResolver
    {
        // The address of the device's fix when asked about its coordinates; unknown otherwise.
        public CivicAddress ResolveAddress(GeoCoordinate coordinate)
        {
            LocationFix fix = LocationFix.Read();
            if (fix == null || coordinate.Latitude != fix.Latitude || coordinate.Longitude != fix.Longitude)
                return CivicAddress.Unknown;
            return new CivicAddress(fix.City, fix.State, fix.Country);
        }
    }

    // The fix in LOCATION_FIX; null when the variable is missing or its coordinates don't parse.
    internal class LocationFix
    {
        public double Latitude, Longitude;
        public string City, State, Country;

        public static LocationFix Read()
        {
            string value = Environment.GetEnvironmentVariable("LOCATION_FIX");
            if (string.IsNullOrEmpty(value))
                return null;
            string[] parts = value.Split(new[] { ',' }, 5);
            LocationFix fix = new LocationFix();
            if (parts.Length < 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out fix.Latitude)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out fix.Longitude))
                return null;
            fix.City = parts.Length > 2 ? parts[2].Trim() : "";
            fix.State = parts.Length > 3 ? parts[3].Trim() : "";
            fix.Country = parts.Length > 4 ? parts[4].Trim() : "";
            return fix;
        }
    }
}
