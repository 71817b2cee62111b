/*
 * Where the phone is, from Xamarin.Essentials Geolocation. While updates run, the position is read
 * every two seconds: a change of position raises OnLocationUpdate, and the fix coming or going
 * (the phone's location turned on or off) raises OnGPSToggled. The events come on a background
 * thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace EvmeZa.General
{
    public class TTLocationService
    {
        public static TTLocationService Instance { get; } = new TTLocationService();

        static readonly TimeSpan UpdateInterval = TimeSpan.FromSeconds(2);

        public event EventHandler<bool> OnGPSToggled;
        public event EventHandler<Location> OnLocationUpdate;

        /// <summary>
        /// The last position read, null before the first fix.
        /// </summary>
        public Location CurrentLocation { get; private set; }

        bool isGPSEnable;
        /// <summary>
        /// True while the phone gives a position.
        /// </summary>
        public bool IsGPSEnable
        {
            get
            {
                if (updates == null)
                {
                    Task<Location> reading = Geolocation.GetLastKnownLocationAsync();
                    if (reading.IsCompleted && !reading.IsFaulted)
                    {
                        Update(reading.Result);
                    }
                }
                return isGPSEnable;
            }
        }

        CancellationTokenSource updates;

        TTLocationService()
        {
        }

        public void StartLocationUpdate()
        {
            if (updates != null)
                return;

            var cancel = new CancellationTokenSource();
            updates = cancel;
            Task.Run(async () =>
            {
                while (!cancel.IsCancellationRequested)
                {
                    try
                    {
                        Update(await Geolocation.GetLastKnownLocationAsync().ConfigureAwait(false));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("TTLocationService: " + ex.Message);
                    }

                    try
                    {
                        await Task.Delay(UpdateInterval, cancel.Token).ConfigureAwait(false);
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }
            });
        }

        public void StopLocationUpdate()
        {
            updates?.Cancel();
            updates = null;
        }

        void Update(Location location)
        {
            bool enabled = location != null;
            if (enabled != isGPSEnable)
            {
                isGPSEnable = enabled;
                OnGPSToggled?.Invoke(this, enabled);
            }

            if (location != null && (CurrentLocation == null
                || CurrentLocation.Latitude != location.Latitude || CurrentLocation.Longitude != location.Longitude))
            {
                CurrentLocation = location;
                OnLocationUpdate?.Invoke(this, location);
            }
        }

        /// <summary>
        /// Metres between two points on the earth's surface (haversine).
        /// </summary>
        public static double DistanceInMeters(double lat1, double lng1, double lat2, double lng2)
        {
            const double EarthRadius = 6371000;
            double dLat = ToRadians(lat2 - lat1);
            double dLng = ToRadians(lng2 - lng1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return EarthRadius * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        static double ToRadians(double degrees) => degrees * Math.PI / 180;
    }
}
