// Stand-in for .NET Framework's System.Device (location API), which Mono lacks. This machine has no
// location device, so the watcher never gets a fix and always reports an unknown position.
namespace System.Device.Location
{
    public class GeoCoordinate
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate(double.NaN, double.NaN);

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public bool IsUnknown
        {
            get { return double.IsNaN(Latitude) || double.IsNaN(Longitude); }
        }

        public static bool operator ==(GeoCoordinate left, GeoCoordinate right)
        {
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && !ReferenceEquals(right, null)
                && left.Latitude.Equals(right.Latitude) && left.Longitude.Equals(right.Longitude));
        }

        public static bool operator !=(GeoCoordinate left, GeoCoordinate right)
        {
            return !(left == right);
        }
    }

    public class GeoPosition<T>
    {
        public GeoPosition(T location)
        {
            Location = location;
        }

        public T Location { get; }
    }

    public class GeoCoordinateWatcher
    {
        private GeoPosition<GeoCoordinate> mPosition = new GeoPosition<GeoCoordinate>(GeoCoordinate.Unknown);

        /// <summary>
        /// Does nothing here, unlike .NET, which starts acquiring location data. Position stays
        /// unknown.
        /// </summary>
        public void Start(bool suppressPermissionPrompt)
        {
        }

        public GeoPosition<GeoCoordinate> Position
        {
            get { return mPosition; }
        }
    }
}
