// Stand-in for the Xamarin.Forms.GoogleMaps package (not served here): the Map view. It keeps its
// pins and camera in memory; camera moves raise CameraMoveStarted then CameraIdled, as a map does
// once the move ends. Once shown (given a parent) the map loads and its camera idles, as the real
// map does on first layout. The device plays the user through SendPinClicked and SendCameraMove.
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    public class Map : View
    {
        bool loaded;
        Pin selectedPin;

        public MapType MapType { get; set; }
        public bool MyLocationEnabled { get; set; }
        public UiSettings UiSettings { get; } = new UiSettings();
        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        /// <summary>Where the camera looks now.</summary>
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new Position(0, 0), 0);

        public Pin SelectedPin
        {
            get => selectedPin;
            set
            {
                selectedPin = value;
                OnPropertyChanged();
            }
        }

        public event EventHandler<CameraIdledEventArgs> CameraIdled;
        public event EventHandler<CameraMoveStartedEventArgs> CameraMoveStarted;
        public event EventHandler<PinClickedEventArgs> PinClicked;

        public Task<AnimationStatus> MoveCamera(CameraUpdate cameraUpdate)
        {
            Move(cameraUpdate.Target, cameraUpdate.Zoom ?? CameraPosition.Zoom, false);
            return Task.FromResult(AnimationStatus.Finished);
        }

        public Task<AnimationStatus> AnimateCamera(CameraUpdate cameraUpdate, TimeSpan? duration = null)
        {
            return MoveCamera(cameraUpdate);
        }

        /// <summary>Centres the camera on the span, zoomed so its larger side fills the view.</summary>
        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            double degrees = Math.Max(Math.Max(mapSpan.LatitudeDegrees, mapSpan.LongitudeDegrees), 1e-6);
            double zoom = Math.Max(0, Math.Log(360 / degrees, 2));
            Move(mapSpan.Center, zoom, false);
        }

        /// <summary>The user taps one of the map's pins.</summary>
        public void SendPinClicked(Pin pin)
        {
            if (!Pins.Contains(pin))
            {
                throw new ArgumentException("The pin is not on this map.", nameof(pin));
            }
            PinClicked?.Invoke(this, new PinClickedEventArgs(pin));
            SelectedPin = pin;
        }

        /// <summary>The camera moves to the target (by the user's gesture or not) and comes to rest.</summary>
        public void SendCameraMove(Position target, bool isGesture)
        {
            Move(target, CameraPosition.Zoom, isGesture);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null || loaded)
            {
                return;
            }
            loaded = true;
            try
            {
                // Queued, so handlers attached right after the page's InitializeComponent see it.
                Device.BeginInvokeOnMainThread(() => CameraIdled?.Invoke(this, new CameraIdledEventArgs()));
            }
            catch (InvalidOperationException)
            {
                // No platform (Forms.Init not called): nothing to load on.
            }
        }

        void Move(Position target, double zoom, bool isGesture)
        {
            CameraMoveStarted?.Invoke(this, new CameraMoveStartedEventArgs(isGesture));
            CameraPosition = new CameraPosition(target, zoom);
            OnPropertyChanged(nameof(CameraPosition));
            CameraIdled?.Invoke(this, new CameraIdledEventArgs());
        }
    }

    public class UiSettings
    {
        public bool ZoomGesturesEnabled { get; set; } = true;
    }

    public enum MapType
    {
        Street
    }

    public enum AnimationStatus
    {
        Finished
    }

    public class CameraIdledEventArgs : EventArgs
    {
    }

    public class CameraMoveStartedEventArgs : EventArgs
    {
        public CameraMoveStartedEventArgs(bool isGesture)
        {
            IsGesture = isGesture;
        }

        public bool IsGesture { get; }
    }

    public class PinClickedEventArgs : EventArgs
    {
        public PinClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
    }
}
