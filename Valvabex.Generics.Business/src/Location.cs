/*
 * Reads the device position once with a temporary GeoCoordinateWatcher. It starts the watcher,
 * waits until the status is Ready or Disabled, and then returns the location. A start, wait or
 * position failure throws LocationException. The watcher and the wait handle are always stopped
 * and disposed.
 */
using System;
using System.Device.Location;

namespace Valvabex.Generics.Business
{
    public static class Location
    {
        private const int DefaultTimeoutInMs = 5000;

        public static GeoCoordinate GetCoordinates(int timeoutInMs = DefaultTimeoutInMs)
        {
            var autoEvent = new System.Threading.AutoResetEvent(false);

            var geoCoordinateWatcher = new GeoCoordinateWatcher(GeoPositionAccuracy.Default);
            try
            {
            // Subscribed before starting, so a status change raised during TryStart is not missed.
            // Disabled also ends the wait early.
            geoCoordinateWatcher.StatusChanged += (sender, args) =>
            {
                if (args.Status == GeoPositionStatus.Ready || args.Status == GeoPositionStatus.Disabled) //disabled = problem with loc
                {
                    autoEvent.Set();
                }
            };
            // True suppresses the permission prompt; startup may take up to one second.
            if (!geoCoordinateWatcher.TryStart(true, TimeSpan.FromMilliseconds(1000)))
            {
                throw new LocationException("Failed to start watcher");
            }
            if (geoCoordinateWatcher.Status == GeoPositionStatus.Disabled)
            {
                throw new LocationException("Watcher disabled");
            }

            if (!autoEvent.WaitOne(timeoutInMs))
            {
                throw new LocationException("Timeout error");
            }

            if (geoCoordinateWatcher.Position.Location == GeoCoordinate.Unknown)
            {
                throw new LocationException("Unknown coordinates");
            }

            return geoCoordinateWatcher.Position.Location;
            }
            finally
            {
                geoCoordinateWatcher.Stop();
                geoCoordinateWatcher.Dispose();
                autoEvent.Dispose();
            }
        }
    }

    public class LocationException : Exception
    {
        public LocationException(string message)
            : base(message)
        { }
    }
}
