/*
 * Renders a list cell whose checkbox image follows a bindable boolean. The IsSelected setter
 * writes through the bindable property, and the change callback is the only place that updates the
 * backing field and swaps the image, so bindings and direct assignments behave the same.
 */
using EvmeZa.Constant;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckboxViewCell : ViewCell
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The field is not set here; the callback sets it, and only when the new value
                // differs from the current one.
                SetValue(IsSelectedProperty, value);
            }
        }

        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(
                propertyName: "IsSelected",
                returnType: typeof(bool),
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var cell = (CheckboxViewCell)bindable;
                    cell._isSelected = (bool)newValue;
                    cell.CheckboxImg.Source = cell._isSelected ? cell.selectedImg : cell.deSelectImg;
                },
                defaultValue: false,
                defaultBindingMode: BindingMode.OneWay,
                declaringType: typeof(CheckboxViewCell));

        public ImageSource selectedImg = ImageExt.Icon_Select;
        public ImageSource deSelectImg = ImageExt.Icon_Deselect;

        public CheckboxViewCell()
        {
            InitializeComponent();
            CheckboxImg.Source = deSelectImg;
        }
    }
}
