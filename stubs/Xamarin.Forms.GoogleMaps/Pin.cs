// Stand-in for the Xamarin.Forms.GoogleMaps package (not served here): pins and their icons.
namespace Xamarin.Forms.GoogleMaps
{
    public class Pin : BindableObject
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), default(string));
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));
        public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), default(string));

        PinType type;
        BitmapDescriptor icon;

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public PinType Type
        {
            get => type;
            // Raises PropertyChanged on every set, even when the value is unchanged, unlike
            // Xamarin.Forms.GoogleMaps, where Type is a bindable property and only a change raises
            // it.
            set
            {
                type = value;
                OnPropertyChanged();
            }
        }

        public BitmapDescriptor Icon
        {
            get => icon;
            // Icon is set the same way here, where the library uses a bindable property.
            set
            {
                icon = value;
                OnPropertyChanged();
            }
        }
    }

    public enum PinType
    {
        Place,
        SavedPin
    }

    /// <summary>A pin image; a bundled one is known by its resource name.</summary>
    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBundle(string bundleName)
        {
            return new BitmapDescriptor(bundleName);
        }
    }
}
