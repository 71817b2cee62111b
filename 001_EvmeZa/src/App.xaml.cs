/*
 * The application. It opens on the page the stored login calls for: the welcome page when nobody
 * is signed in, the current-parking page when a parking record is held, the tabs otherwise. A
 * stored login is renewed in the background, and APP_DONELOGIN_MSG tells the pages that waited for
 * a token; then a push notification tapped to start the app opens the notifications. It also holds
 * the app-wide flags and the root pages the other pages switch between, and announces going to
 * sleep and resuming.
 */
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Model;
using EvmeZa.Pages;
using EvmeZa.SystemService;
using Xamarin.Forms;

// Every page's XAML is compiled: loaded at run time, CustomListView's bool scroll-bar properties would be
// ambiguous with ListView's own.
[assembly: Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
namespace EvmeZa
{
    public partial class App : Application
    {
        public static App Instance { get; private set; }
        public static App CurrentApp => Instance;

        public static bool IsOfflineMode { get; set; }
        public static bool IsFirstLaunch { get; set; } = true;
        public static bool IsInBackground { get; private set; }

        /// <summary>
        /// The tab page in use, whichever platform's it is; androidTabbedPage or iOSTabbedPage is
        /// the same page typed as its own class.
        /// </summary>
        public CustomTabbedPage mainTabbedPage { get; private set; }
        public MainTabbedPage androidTabbedPage { get; private set; }
        public MainTabbedPageIOS iOSTabbedPage { get; private set; }
        public NavigationPage parkingDetailNavigationPage { get; private set; }
        public bool IsWaitingParkingPayment { get; set; }

        public App()
        {
            Instance = this;
            InitializeComponent();

            CommonService.UpdateAppVC();

            if (!SettingInfo.DoCredentialsExist() || !SettingInfo.IsLoggedIn)
            {
                SetWelcomeNavigationPage();
                return;
            }

            // The stored token may have ended since the last run: the pages wait for the
            // background login instead of using it.
            SettingInfo.token = null;

            if (TransactionHelper.Instance.CurrentParkingDetail != null)
            {
                SetParkingDetailNavigationPage();
            }
            else
            {
                SetMainTabbedPage(true);
            }

            LoginInBackground();
        }

        /// <summary>
        /// keepCurrent shows the tab page again as it was left (for instance on the history tab
        /// the user came from); otherwise, or when there is none, a new one is made.
        /// </summary>
        public void SetMainTabbedPage(bool keepCurrent)
        {
            if (!keepCurrent || mainTabbedPage == null)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    iOSTabbedPage = new MainTabbedPageIOS();
                    androidTabbedPage = null;
                    mainTabbedPage = iOSTabbedPage;
                }
                else
                {
                    androidTabbedPage = new MainTabbedPage();
                    iOSTabbedPage = null;
                    mainTabbedPage = androidTabbedPage;
                }
            }

            parkingDetailNavigationPage = null;
            MainPage = mainTabbedPage;
        }

        /// <summary>
        /// The parking page starts loading while the tabs are still the main page, so its loader
        /// blocks the tabs and ends after they are left: they take touches again for when they return.
        /// </summary>
        public void SetParkingDetailNavigationPage()
        {
            parkingDetailNavigationPage = new NavigationPage(new CurrentParkingInfoPage());
            MainPage = parkingDetailNavigationPage;
            if (mainTabbedPage != null)
                mainTabbedPage.IsInputTransparent = false;
        }

        /// <summary>
        /// After a logout: the signed-in pages are dropped with it.
        /// </summary>
        public void SetWelcomeNavigationPage()
        {
            mainTabbedPage = null;
            androidTabbedPage = null;
            iOSTabbedPage = null;
            parkingDetailNavigationPage = null;
            MainPage = new NavigationPage(new WelcomePage());
        }

        protected override void OnSleep()
        {
            IsInBackground = true;
            MessagingCenter.Send(this, Constants.APP_SLEEP_MSG);
        }

        protected override void OnResume()
        {
            IsInBackground = false;
            MessagingCenter.Send(this, Constants.APP_RESUME_MSG);
        }

        async void LoginInBackground()
        {
            bool isLoggedIn = await TTAuthentication.Instance.LoginAuth(SettingInfo.UserName, SettingInfo.Password);
            if (isLoggedIn)
                LanguageHelper.UpdateLanguage();
            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send(this, Constants.APP_DONELOGIN_MSG, isLoggedIn);
                // A tapped push notification started the app: its page opens over the tabs.
                if (isLoggedIn && NotificationModel.Instance.IsNotificationTapped && MainPage == mainTabbedPage)
                    NotificationPage.ShowNotificationPage();
            });
        }
    }
}
