/*
 * Shows the user's passes through the view model vm declared in the XAML. The constructor gives vm
 * callbacks for navigation and for the alert shown when a pass can't be edited, so vm decides what
 * a tap means and this view carries it out. Edit mode lives on vm and is mirrored in the
 * container's header right button. A message from EditMyPassPage reloads the list.
 */
using System;
using System.Linq;
using EvmeZa.Constant;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages.MyPass
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyPassPage : ContentView
    {
        SeasonPassContainerPage container;
        bool isFirst = true;

        public MyPassPage(SeasonPassContainerPage container)
        {
            this.container = container;
            // vm is created by the XAML binding context, so it can only be used after
            // InitializeComponent.
            InitializeComponent();

            vm.container = container;
            vm.navigateToPassDetail = navigateToPassDetail;
            vm.navigateToEditPass = navigateToEditPass;
            vm.showEditPassReasonDialog = showEditPassReasonDialog;

            // After an edit is saved, EditMyPassPage's message reloads the list.
            MessagingCenter.Subscribe<EditMyPassPage>(this, Constants.APP_UPDATE_MY_PASS_COMPLETE, (page) =>
            {
                vm.RefreshMyPass();
            });

            gridBtnMore.IsVisible = true;
        }

        public void OnAppearingFunc()
        {
            vm.RefreshMyPass();
            // The header has no right button on appearing; ToggleEditMode later sets it to Close
            // or Edit.
            container.HeaderBar.RightButtonType = HeaderButtonEnum.None;
        }

        public void OnDisappearingFunc() // exits edit mode when the user swipes back
        {
            if(vm.IsEditMode)
            {
                vm.ToggleEditMode();
            }
        }

        async void navigateToPassDetail(MyPassData data)
        {
            // Skips the push if a detail page is already on the stack, e.g. after two quick taps.
            if (!container.Navigation.NavigationStack.Any(x => x is MyPassDetailPage))
            {
                await container.Navigation.PushAsync(new MyPassDetailPage(data));
            }
        }

        async void navigateToEditPass(MyPassData data)
        {
            // Flips edit mode through the header-aware toggle before pushing the editor.
            ToggleEditMode();
            if (!container.Navigation.NavigationStack.Any(x => x is EditMyPassPage))
            {
                await container.Navigation.PushAsync(new EditMyPassPage(data));
            }
        }

        void showEditPassReasonDialog(MyPassData data)
        {
            TTAlertBox_Dialog.ShowMsgDialog(ResourceLoader.Instance.GetString("alert"), data.getEditProhibitionReasonString(), TTAlertType.Alert);
        }

        public void OnRightHeaderBtnTapped()
        {
            ToggleEditMode();
        }

        public void ToggleEditMode()
        {
            vm.ToggleEditMode();

            if (vm.IsEditMode)
            {
                container.HeaderBar.RightButtonType = HeaderButtonEnum.CloseIcon;
            }
            else
            {
                container.HeaderBar.RightButtonType = HeaderButtonEnum.EditIcon;
            }
        }

        void CustomListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is MyPassData data)
            {
                vm.PassTapped(data);
            }
        }

        void MyPassList_Refreshing(object sender, EventArgs e)
        {
            // Clears the list's spinner at once, then reloads through vm.
            MyPassListView.IsRefreshing = false;
            vm.RefreshMyPass();
        }

        async void More_Clicked(object sender, EventArgs e)
        {
            await container.Navigation.PushAsync(new MoreOptionPage());
        }

    }
}
