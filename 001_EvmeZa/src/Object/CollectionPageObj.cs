/*
 * Describes one entry on a menu-style page: a localized title, an image and the page kind it
 * opens. The constructor binds Title to the ResourceLoader indexer with the given title as the
 * key, so the shown text follows the loader's current strings.
 */
using System.ComponentModel;

using EvmeZa.Constant;
using EvmeZa.SystemService;

using Xamarin.Forms;

namespace EvmeZa.Object
{
    public class CollectionPageObj : BindableObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler _PropertyChanged;
        public void RaiseEventChange(string propertyName)
        {
            _PropertyChanged?.Invoke(propertyName, new PropertyChangedEventArgs(propertyName));
        }

        public static readonly BindableProperty TitleProperty =
           BindableProperty.Create("Title", typeof(string), typeof(CollectionPageObj), null, defaultBindingMode: BindingMode.OneWay);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set
            {
                SetValue(TitleProperty, value);
                // Only this setter raises _PropertyChanged, passing the name as both sender and
                // argument. Updates that arrive through the binding call SetValue directly and do
                // not raise it.
                RaiseEventChange("TitleProperty");
            }
        }

        public string ImgSource { get; set; }

        public MorePageEnum MoreType { get; set; }

        public CollectionPageObj(string title, string imgSrc, MorePageEnum morePageEnum)
        {
            SetBinding(TitleProperty, new Binding { Path = $"[{title}]", Source = ResourceLoader.Instance });
            ImgSource = imgSrc;
            MoreType = morePageEnum;
        }

    }

}
