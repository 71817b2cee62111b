/*
 * Binding context of MyPassDetailPage (created by its XAML): the pass shown.
 */
using EvmeZa.Object;
using Xamarin.CommunityToolkit.ObjectModel;

namespace EvmeZa.Pages.MyPass
{
    public class MyPassDetailVM : ObservableObject
    {
        MyPassData _passData;
        public MyPassData passData
        {
            get => _passData;
            set => SetProperty(ref _passData, value);
        }
    }
}
