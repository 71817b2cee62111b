/*
 * Shows the welcome screen with login and sign-up entry points. On its first appearance in each
 * app run, it refreshes the language and starts an update check that retries until
 * CommonService.appVC is set. If the persisted "firstLaunch" key is absent, it also saves that key
 * and requests permissions. The buttons push a page only when connectivity is available.
 */
using System;
using EvmeZa.Constant;
using EvmeZa.SystemService;
using Xamarin.Forms;

namespace EvmeZa.Pages
{
    public partial class WelcomePage : ContentPage
    {
        protected override void OnAppearing()
        {
            CommonService.ChangeStatusItemColor(false);

            base.OnAppearing();
            // App.IsFirstLaunch is cleared at the end of this block, so later appearances skip
            // this setup.
            if (App.IsFirstLaunch)
            {

                LanguageHelper.UpdateLanguage();
                CheckForUpdate();
                if (!Application.Current.Properties.ContainsKey("firstLaunch"))
                {
                    // Saving runs on an unawaited background task, so the permission request below
                    // does not wait for it.
                    _ = System.Threading.Tasks.Task.Run(async () =>
                    {
                        Application.Current.Properties["firstLaunch"] = true;
                        await Application.Current.SavePropertiesAsync();
                    });

                    CommonService.RequestPermission_FirstLaunch();
                }

                App.IsFirstLaunch = false;
            }
        }

        public WelcomePage()
        {
            InitializeComponent();
            lblWelcome.Margin = new Thickness(0, 130, 0, 0);
        }

        private async void CheckForUpdate()
        {
            if (CommonService.appVC == null)
            {
                // Polls every two seconds, with no limit, until appVC exists; because of
                // ConfigureAwait(false), the retry may run off the UI thread.
                await System.Threading.Tasks.Task.Delay(2000).ConfigureAwait(false);
                CheckForUpdate();
            }
            else
            {
                CommonService.CheckForUpdate();
            }

        }
        private async void BtnLogin_Clicked(object sender, EventArgs e)
        {
            // Pushes only while this page is alone on the stack, so repeated taps cannot stack a
            // second page.
            if (Navigation.NavigationStack.Count <= 1)
            {
                if (CommonService.CheckConnectivity())
                {
                    await Navigation.PushAsync(new LoginPage());
                }
            }
        }
        private async void SignUp_Tapped(object sender, EventArgs e)
        {
            if (Navigation.NavigationStack.Count <= 1)
            {
                if (CommonService.CheckConnectivity())
                {
                    await Navigation.PushAsync(new SignUpPage());
                }
            }
        }
    }
}
